/*
 * Pulses a speaker on a sine of 1.5 cycles per second, whose positive half, square-rooted, lifts
 * it by up to y and scales it toward sMax.
 */
using UnityEngine;

public class SpeakerProcAnim : MonoBehaviour {
    public float y;
    public Vector3 sMin, sMax;
    public float r, b;
    Vector3 T = Vector3.zero;

    void Update() {
        float sign = Mathf.Sin(Time.time * 1.5f * 6.28f + 3.1415f);
        float sign2 = Mathf.Clamp01(sign);
        sign2 = Mathf.Sqrt(sign2);
        T.y = y*sign2;
        // The tilt is ±r near zero crossings and fades to none once |sine| reaches 1/b.
        float rz = Mathf.Clamp01(1f - Mathf.Abs(sign)*b) * Mathf.Sign(sign) * r;
        transform.localRotation = Quaternion.AngleAxis(rz, Vector3.forward);
        transform.localPosition = T;
        transform.localScale = Vector3.Lerp(sMin, sMax, sign2);
    }

}
