using UnityEngine;
using UnityEngine.UI;

public class Lichtkrant : MonoBehaviour
{

    public Text text;

    public string message = "Where we're going, we don't need roads.";

    public float scrollSpeed = 50;

    private int startPos = 0;
    private int endPos = 0;

    // Start is called before the first frame update
    void Start()
    {
        text.text = message;
        // The scroll end is estimated from the message length in 15-character steps. For example,
        // 38 characters gives 38/15 = 2, so endPos = −(1700 + 1700) = −3400.
        endPos -= 850 * (text.text.Length / 15) + 1700;
    }

    // Update is called once per frame
    void Update()
    {
        text.rectTransform.anchoredPosition -= new Vector2(scrollSpeed * Time.deltaTime, 0);

        // Once past endPos, the text jumps back to the start and loops.
        if(text.rectTransform.anchoredPosition.x <= endPos) 
        {
            text.rectTransform.anchoredPosition = new Vector2(startPos, 0);
        }

    }
}
