/*
 * Offers QuitApplication, which calls Application.Quit.
 */
using UnityEngine;
using UnityEngine.UI;

public class Quit : MonoBehaviour
{
    public void QuitApplication()
    {
        Application.Quit();
    }
}
