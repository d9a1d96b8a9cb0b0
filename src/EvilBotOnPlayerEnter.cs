/*
 * Drives an effect material from the local player's presence in this box trigger. While the player
 * is inside, fade grows at fadeInSpeed per second; outside, it shrinks at fadeOutSpeed. _Fade
 * follows the player's distance from the box surface, and _EvilBot follows fade clamped to 0..1.
 * The player is restored once the time spent inside nears resetPlayerAfter.
 */
using UnityEngine;

public class EvilBotOnPlayerEnter : MonoBehaviour
{
    float fade;
    public Material m;
    public float resetPlayerAfter;
    bool active;
    Vector3 extents;
    public float fadeInSpeed = 0.2f;
    public float fadeOutSpeed = 0.2f;
    public float fadeTreshold = 3f;
    public float fadeDistance = 4f;

    void OnTriggerEnter(Collider c)
    {
        if (c.gameObject == TTStayinAlive.LocalPlayerInstance)
        {
            active = true;
            // Entering restarts fade from zero. Outside the box the stored value keeps falling
            // below zero and is only clamped when sent to the material.
            fade = 0f;
        }
    }

    void OnTriggerExit(Collider c)
    {
        if (c.gameObject == TTStayinAlive.LocalPlayerInstance)
        {
            active = false;
        }
    }

    void Start()
    {
        // Half-size of the collider scaled by the local scale only; the material receives the full
        // width and height.
        extents = GetComponent<BoxCollider>().size * 0.5f;
        extents.x *= transform.localScale.x;
        extents.y *= transform.localScale.y;
        extents.z *= transform.localScale.z;
        m.SetFloat("_Width", extents.x * 2);
        m.SetFloat("_Height", extents.y * 2);
    }

    void Update()
    {
        if (active) fade += Time.deltaTime * fadeInSpeed;
        else fade -= Time.deltaTime * fadeOutSpeed;

        if (!TTStayinAlive.LocalPlayerInstance)
            return;

        Vector3 vec = this.transform.position - TTStayinAlive.LocalPlayerInstance.transform.position;
        vec.x = Mathf.Abs(vec.x) - extents.x;
        vec.y = Mathf.Abs(vec.y) - extents.y;
        vec.z = Mathf.Abs(vec.z) - extents.z;
        float dist = Mathf.Max(Mathf.Max(vec.x, vec.y), vec.z);
        // Example with the defaults fadeTreshold 3 and fadeDistance 4: a distance of 3 gives 1, a
        // distance of 7 gives 0, which is then raised to the 0.05 floor.
        m.SetFloat("_Fade", Mathf.Clamp(1f - (dist - fadeTreshold) / fadeDistance, 0.05f, 1f));

        // Because fade starts at zero on entry, fade / fadeInSpeed is the seconds spent inside.
        // With resetPlayerAfter 5, Restore fires after about 4 seconds.
        if (resetPlayerAfter > 0f && (fade / fadeInSpeed) > resetPlayerAfter - 1f)
            TTStayinAlive.LocalPlayerInstance.GetComponent<TTRespawn>().Restore();

        m.SetFloat("_EvilBot", Mathf.Clamp01(fade));
    }
}
