/*
 * Tracks the local player's drunkenness in 0..1 and shows it through bloom. SpawnBeer attaches one
 * bottle with a swig count and a per-swig strength, and R drinks from it when the chat is closed.
 * Each swig raises drunkenness, restarts the saturation timer and plays the drink animation. The
 * last swig throws the bottle away as a physics object. Update lowers drunkenness while vomiting
 * and once the timer runs out, then maps the value onto bloom threshold and intensity.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;
using TMPro;

public class TTDrunk : MonoBehaviour
{
    public float drunkenness;
    public ParticleSystem vomit;
    public PostProcessVolume post;
    Bloom bloomLayer;
    public float saturationTime;
    public float soberRate;
    private float saturationTimer;
    public float vomitEfficiency = 1f;
    public float beerThrowStrengthMin = 1f;
    public float beerThrowStrengthMax = 2f;
    public Transform beerBottleParent;
    private GameObject currentBeer;
    private float beerSwigStrength;
    private int swigs;
    
    public Transform cameraTransform;
    public AudioClip[] slurpSounds;
    public Animator animator;
    private float aniT;
    private Coroutine drinkAnimation;

    public static float HowDrunk()
    {
        // Reads the local player's component, so the local player instance must exist when this is
        // called.
        return TTStayinAlive.LocalPlayerInstance.GetComponent<TTDrunk>().drunkenness;
    }

    void Start()
    {
        post.profile.TryGetSettings(out bloomLayer);
    }

    public void SpawnBeer(GameObject prefab)
    {
        // Only one bottle can be held at a time; further calls are ignored until it is thrown.
        if (currentBeer != null) return;

        currentBeer = Instantiate(prefab, beerBottleParent);
        swigs = currentBeer.GetComponent<DrinkInfo>().numSwigs;
        beerSwigStrength = currentBeer.GetComponent<DrinkInfo>().drunkenPerSwig;
    }

    IEnumerator DrinkAnimation()
    {
        aniT = 0f;
        while(aniT < 2.0835f)
        {
            aniT += Time.deltaTime;
            // The layer weight ramps up over the first half second and down over the last half
            // second. For example, at aniT 0.25 the weight is 0.5, and at 1.0 it is 1.
            animator.SetLayerWeight(3, Mathf.Min(Mathf.Clamp01((2.0835f - aniT) * 2f), Mathf.Clamp01(aniT * 2)));
            yield return null;
        }
        animator.SetLayerWeight(3, 0f);
        yield break;
    }

    public void Drink()
    {
        AudioSource s = GetComponent<AudioSource>();
        if (!s.isPlaying)
        {
            // The slurp sound is skipped while the source is already playing, so rapid swigs do
            // not stack sounds.
            s.PlayOneShot(slurpSounds[UnityEngine.Random.Range(0, slurpSounds.Length)]);
        }
        drunkenness += beerSwigStrength;
        drunkenness = Mathf.Clamp01(drunkenness);
        // Each swig postpones sobering by saturationTime seconds.
        saturationTimer = saturationTime;
        // A new swig restarts the animation rather than running a second one on the same timer.
        if (drinkAnimation != null) StopCoroutine(drinkAnimation);
        drinkAnimation = StartCoroutine(DrinkAnimation());
        swigs--;
        if (swigs == 0)
        {
            // On the last swig the bottle is handed to BarManager, its collider is enabled and it
            // gets physics. It is then detached and thrown along the direction halfway between up
            // and the camera's forward.
            BarManager.myBeerBottle = currentBeer;
            currentBeer.GetComponent<Collider>().enabled = true;
            currentBeer.AddComponent<BeerBottleManager>();
            Rigidbody rb = currentBeer.AddComponent<Rigidbody>();
            rb.drag = 0.8f;
            rb.angularDrag = 0.8f;

            currentBeer.transform.parent = null;
            float strength = Random.Range(beerThrowStrengthMin, beerThrowStrengthMax);
            // Example: with a level camera facing (0,0,1), the direction is (0, 0.707, 0.707),
            // scaled by a random strength between the min and max.
            rb.velocity = (Vector3.up + cameraTransform.forward).normalized * strength;
            currentBeer = null;
        }
    }
    void Update()
    {
        bool isChatPanelActive = TTCameraLogic.IsChatPanelActive();
        if (swigs > 0 && !isChatPanelActive && Input.GetKeyDown(KeyCode.R))
        {
            Drink();
        }
        // Vomiting lowers drunkenness by vomitEfficiency per second, independent of the saturation
        // timer.
        if (vomit.isEmitting) drunkenness -= Time.deltaTime * vomitEfficiency;
        drunkenness = Mathf.Clamp01(drunkenness);
        saturationTimer -= Time.deltaTime;
        // Once the timer runs out, drunkenness drops 1/soberRate per second; with soberRate 60,
        // going from full to sober takes 60 seconds.
        if (saturationTimer < 0) drunkenness -= Time.deltaTime / soberRate;
        bloomLayer.threshold.value = Mathf.Lerp(0.9f,0f,drunkenness);
        // When sober, the threshold is 0.9 and the intensity is 2 times the SettingsBloom
        // preference (default 1). When fully drunk, they are 0 and 15.
        bloomLayer.intensity.value = Mathf.Lerp(2f * PlayerPrefs.GetFloat("SettingsBloom", 1), 15f, drunkenness);
    }
}
