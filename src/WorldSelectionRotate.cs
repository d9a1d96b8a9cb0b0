using UnityEngine;

public class WorldSelectionRotate : MonoBehaviour
{
    public float rotateSpeed = 100.0f;
    // Start is called before the first frame update
    void Start() {
    }

    // Update is called once per frame
    void Update() {
        // Rotates about local Z at rotateSpeed degrees per second, independent of frame rate.
        transform.Rotate(Vector3.forward * Time.deltaTime * rotateSpeed);
    }
}
