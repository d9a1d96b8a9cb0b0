/*
 * Lets the local player collect hidden objects by aiming the camera at them and pressing E,
 * recording each find in PlayerPrefs under "okkie" plus its array index. Each frame,
 * SecretOkkieSniper raycasts from the player's camera and marks an aimed-at Okkie after `time`
 * seconds of steady aim. An Okkie shows its interactable child while its mark countdown runs.
 * Pressing E hides the object, plays a random clip and announces the count. Once found equals
 * okkies.Length, Snor turns on the local player's snorren through TTStayinAlive.
 */
using System.Collections;
using UnityEngine;

public class Okkie : MonoBehaviour
{
    [HideInInspector] public int ID;

    float markTime = 0;
    public GameObject interactable;
    public void Mark(float time)
    {
        markTime = time;
    }
    void Update()
    {
        // Mark(t) restarts the countdown, so Mark(1.5) keeps the interactable visible for about
        // 1.5 seconds unless it is marked again.
        if (markTime > 0)
        {
            interactable.SetActive(true);
            markTime -= Time.deltaTime;
        }
        else
        {
            interactable.SetActive(false);
        }
    }
}

public class SecretOkkieSniper : MonoBehaviour
{
    public float distance = 50f;
    public float time = 1.5f;
    public bool okkiesFromPlayerPrefs = false;
    public AudioClip[] okkieSounds;
    public static float bobble_a;
    public static float bobble_t;
    public float rotateSpeed = 12f;
    public float translateSpeed = 4f;
    public float rotateFase;
    public float translateFase;

    public GameObject[] okkies;

    int layerMask;
    int layerHit;
    int okkiesFound = 0;
    float targetTime = 0;

    private Transform mainCameraT;

    void Snor()
    {
        if (okkiesFound == okkies.Length)
            TTStayinAlive.LocalPlayerInstance.GetComponent<TTStayinAlive>().ActivateSnor();
    }

    IEnumerator LateSnor()
    {
        // Wait until the end of the frame to allow TTStayinAlive.LocalPlayerInstance to come to life
        yield return new WaitForEndOfFrame();
        this.Snor();
    }

    // Start is called before the first frame update
    void Start()
    {
        targetTime = time;

        // The ray skips the Player layer so the player's own collider does not block it. Only hits
        // on the SecretOkkie layer count as finds.
        layerMask = ~LayerMask.GetMask("Player");
        layerHit = LayerMask.NameToLayer("SecretOkkie");

        for (int i = 0; i < okkies.Length; i++)
        {
            // ID is the array index and serves as the PlayerPrefs key, so reordering okkies
            // changes which saved finds belong to which object.
            okkies[i].GetComponent<Okkie>().ID = i;
            okkiesFromPlayerPrefs = true;
            if (okkiesFromPlayerPrefs)
            {
                if(PlayerPrefs.GetInt("okkie" + i,0) == 1)
                {
                    okkies[i].gameObject.SetActive(false);
                    okkiesFound++;
                }
            }
        }

        // Snor waits until the end of the frame through LateSnor, so finds loaded from PlayerPrefs
        // can trigger it once the local player exists.
        this.StartCoroutine(this.LateSnor());
    }



    void Update()
    {
        bobble_a = Mathf.Sin(Time.time * rotateSpeed + rotateFase);
        bobble_t = Mathf.Sin(Time.time * translateSpeed + translateFase);

        if (TTStayinAlive.LocalPlayerInstance != null)
        {
            mainCameraT = TTStayinAlive.LocalPlayerInstance.GetComponent<TTCameraLogic>().cameraTransform;
        }

        if (mainCameraT == null)
        {
            Debug.LogWarning("Secret Okkie sniper can't find main camera transform.");
            return;
        }

        RaycastHit hit;
        if (!TTCameraLogic.IsChatPanelActive() && Physics.Raycast(mainCameraT.position, mainCameraT.TransformDirection(Vector3.forward), out hit, distance, layerMask))
        {
            if (hit.transform.gameObject.layer == layerHit)
            {
                Debug.DrawRay(Camera.main.transform.position, Camera.main.transform.forward * hit.distance, Color.magenta);

                Okkie okkie = hit.collider.gameObject.GetComponent<Okkie>();

                // The countdown only advances while consecutive frames hit an okkie, and a hit on
                // another layer resets it. With time 1.5, the object is marked after 1.5 seconds
                // of aiming and is re-marked every 1.5 seconds after that.
                targetTime -= Time.deltaTime;
                if (targetTime <= 0)
                {
                    okkie.Mark(time);
                    targetTime = time;
                }
                if (Input.GetKeyDown(KeyCode.E))
                {
                    // The count rises before Snor runs, so the last find makes okkiesFound equal
                    // okkies.Length.
                    okkiesFound += 1;
                    Snor();
                    Announcement.announcement = "You found Secret Okkie " + okkiesFound + " of " + okkies.Length + "!";

                    // get sound from AudioSource
                    // set playOnAwake and loop to false
                    // assign a clip
                    // call Play()
                    if (okkieSounds != null && okkieSounds.Length > 0)
                    {
                        GetComponent<AudioSource>().loop = false;
                        GetComponent<AudioSource>().playOnAwake = false;
                        GetComponent<AudioSource>().clip = okkieSounds[UnityEngine.Random.Range(0,okkieSounds.Length)];
                        GetComponent<AudioSource>().Play();
                    }
                    hit.collider.gameObject.SetActive(false);
                    PlayerPrefs.SetInt("okkie" + okkie.ID, 1);
                    PlayerPrefs.Save();
                }
            }
            else
            {
                targetTime = time;
            }
        }
    }
}
