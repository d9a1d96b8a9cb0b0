/*
 * Sets up and syncs each player's appearance. Awake registers the owned instance as
 * LocalPlayerInstance, picks its gender at random, and loads settings at the end of the frame.
 * Every instance rolls its hair colour locally. OnPhotonSerializeView exchanges the snorren flag
 * and gender as ints. Update applies them: remote copies mirror the snorren, and any instance
 * swaps its paired models and animator controller when the shown model does not match bMale.
 */
using System.Collections;
using UnityEngine;
using Photon.Pun;

public class TTStayinAlive : MonoBehaviourPunCallbacks, IPunObservable
{
    [Tooltip("The local player instance. Use this to know if the local player is represented in the Scene")]
    public static GameObject LocalPlayerInstance;
    public PhotonView photonView;
    public GameObject[] snorren;
    bool snorActive = false;
    public MeshRenderer[] hairMaterials;
    public bool bMale = false;
    public bool randomHair = false;
    public Animator animator;
    public RuntimeAnimatorController maleAnimator;
    public RuntimeAnimatorController femaleAnimator;

    public void ActivateSnor()
    {
        snorActive = true;
        foreach (GameObject snor in snorren)
        {
            snor.SetActive(true);
        }
    }

    /// <summary>
    /// The write order and the read order must match: snorActive first, then bMale.
    /// </summary>
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.IsWriting)
        {
            stream.SendNext(snorActive ? 1 : 0);
            stream.SendNext(bMale ? 1 : 0);
        }
        else
        {
            snorActive = ((int)stream.ReceiveNext() == 1);
            bMale = ((int)stream.ReceiveNext() == 1);
        }
    }

    void Update()
    {
        // Setting randomHair to true rerolls the hair once, on the next Update.
        if (randomHair)
        {
            RandomHairColor();
            randomHair = false;
            return;
        }

        if (!photonView.IsMine)
        {
            foreach (GameObject snor in snorren)
            {
                snor.SetActive(snorActive);
            }
        }
        // modelTransforms is used in pairs, with female models at even indices and male models at
        // odd ones. The swap runs only when model 0's active state equals bMale, which signals a
        // mismatch, so it stays idle until the gender changes.
        if (bMale == GetComponent<TTCameraLogic>().modelTransforms[0].gameObject.activeSelf)
        {
            Transform[] models = GetComponent<TTCameraLogic>().modelTransforms;
            for (int i = 0; i < models.Length - 1; i += 2)
            {
                models[i].gameObject.SetActive(!bMale);
                models[i + 1].gameObject.SetActive(bMale);
            }
            if (bMale)
                animator.runtimeAnimatorController = maleAnimator;
            else
                animator.runtimeAnimatorController = femaleAnimator;
        }
    }

    void RandomHairColor()
    {
        // The bald chance is 20% for male and 5% otherwise. A bald roll disables all renderers
        // except the last two and skips recolouring.
        float chanceToBeBald = (bMale ? 0.2f : 0.05f);
        if (Random.Range(0f, 1f) < chanceToBeBald)
        {
            for (int i = 0; i < hairMaterials.Length - 2; i++)
            {
                hairMaterials[i].enabled = false;
            }
            return;
        }
        else
        {
            for (int i = 0; i < hairMaterials.Length; i++)
            {
                hairMaterials[i].enabled = true;
            }
        }

        float hue = Random.Range(0f, 1f);
        // Raising the distance from 0.05 to the fourth power pulls the hue toward 0.05: a roll of
        // 0.55 gives 0.05 + 0.5^4 = 0.1125.
        hue = 0.05f + Mathf.Sign(hue - 0.05f) * Mathf.Pow(Mathf.Abs(hue - 0.05f), 4.0f);

        // Saturation falls in 0.4 to 0.9. Value then runs from 0.3 to 0.3 + sat, skewed dark by
        // squaring.
        float sat = Mathf.Sqrt(Random.Range(0f, 1f)) * 0.5f + 0.4f;

        float val = Random.Range(0f, 1f);
        val *= val;
        val *= sat;
        val += 0.3f;

        Color c = Color.HSVToRGB(hue, sat, val);

        for (int i = 0; i < hairMaterials.Length; i++)
        {
            foreach (Material mat in hairMaterials[i].materials)
                mat.color = c;
        }
    }

    void Awake()
    {
        // We keep track of the localPlayer instance
        if (photonView.IsMine)
        {
            // The owned player is male with a 60% chance, while remote copies receive bMale from
            // the stream.
            if (Random.Range(0f, 1f) < 0.6f)
                bMale = true;
            else
                bMale = false;
            TTStayinAlive.LocalPlayerInstance = this.gameObject;
            StartCoroutine(Delay1F());
        }
        this.RandomHairColor();
    }

    IEnumerator Delay1F()
    {
        // Wait until the end of the frame to allow settingsManager to come to life
        yield return new WaitForEndOfFrame();
        SettingsManager settingsManager = Resources.FindObjectsOfTypeAll(typeof(SettingsManager))[0] as SettingsManager;
        settingsManager.LoadFromPlayerPrefs();
    }
}
