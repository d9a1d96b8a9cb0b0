/*
 * Shows frames per second averaged over windows just over 1/updateRate seconds; with updateRate
 * 10, the number is recomputed about every 0.1 seconds.
 */
using UnityEngine;
using TMPro;
public class fpsCounter : MonoBehaviour {

    public float updateRate = 10.0f;
    public TextMeshProUGUI _fpsText;

    private int frameCount;
    private float dt;
    private float fps;
    
    // Update is called once per frame
    void Update() {
        frameCount++;
        dt += Time.deltaTime;
        if(dt > 1.0 / updateRate) {
            fps = frameCount / dt;
            frameCount = 0;
            dt = 0;
        }

        _fpsText.text = (int)fps + " FPS";
    }
}
