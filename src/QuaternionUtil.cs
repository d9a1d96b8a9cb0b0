/*
 * Damps one rotation toward a target by running Mathf.SmoothDamp on each quaternion component and
 * then renormalising, which follows a normalized-lerp path.
 */
using UnityEngine;

public static class QuaternionUtil
{
    public static Quaternion SmoothDamp(Quaternion rot, Quaternion target, 
        ref Quaternion deriv, float time)
    {
        // account for double-cover
        float Dot = Quaternion.Dot(rot, target);
        // Quaternions q and -q are the same rotation, so the target is flipped into the same
        // hemisphere as rot when the dot product is not positive; damping then takes the shorter
        // arc.
        float Multi = Dot > 0f ? 1f : -1f;
        target.x *= Multi;
        target.y *= Multi;
        target.z *= Multi;
        target.w *= Multi;
        // smooth damp (nlerp approx)
        var result = new Vector4(
            Mathf.SmoothDamp(rot.x, target.x, ref deriv.x, time),
            Mathf.SmoothDamp(rot.y, target.y, ref deriv.y, time),
            Mathf.SmoothDamp(rot.z, target.z, ref deriv.z, time),
            Mathf.SmoothDamp(rot.w, target.w, ref deriv.w, time)
        ).normalized;
        
        // compute deriv
        float dtInv = 1f / Time.deltaTime;
        // The derivative is overwritten with the change that actually happened after normalising,
        // so the next call continues from the real motion.
        deriv.x = (result.x - rot.x) * dtInv;
        deriv.y = (result.y - rot.y) * dtInv;
        deriv.z = (result.z - rot.z) * dtInv;
        deriv.w = (result.w - rot.w) * dtInv;
        return new Quaternion(result.x, result.y, result.z, result.w);
    }
}
