using UnityEngine;
using TMPro;
public class ShowVersion : MonoBehaviour
{

    // Start is called before the first frame update
    void Start()
    {
        // Prefixes the project's application version with "v".
        GetComponent<TextMeshProUGUI>().text = "v" + Application.version;
    }
}
