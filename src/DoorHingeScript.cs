/*
 * Places a two-segment hinge arm between a frame attachment and a door attachment every frame, in
 * edit mode too. The frame segment keeps length elbowFrame. The door segment's length runs between
 * elbowDoorMin and elbowDoorMax, driven by the y component of this object's rotation quaternion.
 * Each attachment is then turned to face along its segment.
 */
using UnityEngine;

[ExecuteInEditMode]
public class DoorHingeScript : MonoBehaviour
{
    [SerializeField] private Transform frameAttachment, doorAttachment, elbow;
    [SerializeField] private float elbowFrame, elbowDoorMin, elbowDoorMax;
    [SerializeField] private bool flipPoleVector;

    private void Update()
    {
        float elbowDoor = Mathf.Lerp(elbowDoorMax, elbowDoorMin, transform.rotation.y * 3f);
        Vector3 doorVector = doorAttachment.position - frameAttachment.position;
        float totalLength = Vector3.Magnitude(doorVector); Vector3 doorVecNorm = doorVector / totalLength;
        // Splits the frame-to-door distance in proportion to the two segment lengths. For example,
        // elbowFrame 1, elbowDoor 1 and distance 1.2 give alpha 0.6 and a sideways offset of
        // sqrt(1 - 0.36) = 0.8.
        float alpha = elbowFrame * totalLength / (elbowDoor + elbowFrame);
        Vector3 poleVec = Vector3.Cross(doorVecNorm, Vector3.up); if(flipPoleVector) poleVec = -poleVec;
        // Max(0, ...) keeps the square root real; when alpha reaches elbowFrame, the elbow lies on
        // the straight line.
        Vector3 elbowPosition = doorVecNorm * alpha + poleVec * Mathf.Sqrt(Mathf.Max(0f, elbowFrame * elbowFrame - alpha * alpha));
        elbow.position = frameAttachment.position + elbowPosition;
        frameAttachment.rotation = Quaternion.Euler(0f, Mathf.Atan2(elbowPosition.x, elbowPosition.z) * Mathf.Rad2Deg, 0f) * Quaternion.Euler(-90f, 0f, 0f);
        Vector3 elbowToDoor = elbow.position - doorAttachment.position;
        elbow.rotation = Quaternion.Euler(0f, Mathf.Atan2(elbowToDoor.x, elbowToDoor.z) * Mathf.Rad2Deg, 0f);
        doorAttachment.rotation = elbow.rotation;
    }
}
