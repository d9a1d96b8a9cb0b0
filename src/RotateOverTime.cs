using UnityEngine;

// Very simple script used to make meshes rotate over time.
public class RotateOverTime : MonoBehaviour
{
    // The axis around which the mesh rotates over time
    public Vector3 axis;
    // How fast the mesh rotates
    public float speed;
    // Update is called once per frame
    void Update() 
    {
       // Set up the rotation to be applied, using a time-sensitive angle calculation.
       Quaternion rotation = Quaternion.AngleAxis(Time.time * speed, axis);
       
       // Set the new transform rotation to that calculated rotation.
       transform.rotation = rotation;
    }
}
