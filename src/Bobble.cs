/*
 * Each frame sets the local rotation about X from SecretOkkieSniper.bobble_a times rotateX, and
 * the local position to P raised by bobble_t times translateY.
 */
using UnityEngine;

public class Bobble : MonoBehaviour
{
    public Vector3 P; // Position
    public float rotateX = 0;
    public float translateY = 0;

    void Update()
    {
        transform.localRotation = Quaternion.AngleAxis(SecretOkkieSniper.bobble_a * rotateX, Vector3.right);
        transform.localPosition = P + Vector3.up * SecretOkkieSniper.bobble_t * translateY;
    }
}
