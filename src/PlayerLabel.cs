using UnityEngine;
using TMPro;

namespace Second.Poo
{
    /// <summary>
    /// The name shown on a text above the player; the local player's own label is left empty.
    /// </summary>
    public class PlayerLabel : MonoBehaviour
    {
        public TextMeshProUGUI label;

        public void SetName(string playerName)
        {
            label.text = playerName;
        }
    }
}
