/*
 * Controls a set of particle effects, each held down with its own input button. On the local
 * player each one is ticked from button state, with optional burst limits and looping audio. On
 * other copies, only the isActive flags arrive through Photon serialization, and particles are
 * started or stopped to match without audio.
 */
using Photon.Pun;
using UnityEngine;

public class TTBodilyFunction : MonoBehaviourPunCallbacks, IPunObservable
{

    [SerializeField] private Function[] functions;

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // One bool per function is written or read in array order, so sender and receiver need the
        // same array length and order.
        for (int i = 0; i < functions.Length; i++)
        {
            if (stream.IsWriting)
            {
                stream.SendNext(functions[i].isActive);
            }
            else
            {
                functions[i].isActive = (bool)stream.ReceiveNext();
            }
        }
    }

    void Awake()
    {
        for (int i = 0; i < functions.Length; i++)
        {
            functions[i].fluid.Stop();
            // Starting the cooldown timer at timeout means the first press is allowed immediately.
            functions[i].inactiveTimer = functions[i].timeout;
            // All functions share this object's single AudioSource, so starting one function's
            // sound replaces another's.
            functions[i].audioSource = GetComponent<AudioSource>();
        }
    }

    void Update()
    {
        // The component sits on a child of the player object, so ownership is checked through the
        // parent.
        if (transform.parent.gameObject != TTStayinAlive.LocalPlayerInstance)
        {
            for (int i = 0; i < functions.Length; i++)
            {
                functions[i].TickNetworked();
            }
            return;
        }

        for (int i = 0; i < functions.Length; i++)
        {
            functions[i].Tick(Input.GetButton(functions[i].inputName));
        }
    }

    [System.Serializable]
    private struct Function
    {
        [Tooltip("The particles to control")]
        public ParticleSystem fluid;

        [Tooltip("The button to hold to emit particles")]
        public string inputName;

        [Tooltip("For how long you can keep going without releasing thre button")]
        public float maxDuration;

        [Tooltip("How long it takes to be allowed to re-press the button")]
        public float timeout;

        [HideInInspector]
        public bool isActive;

        [HideInInspector]
        public float activeTimer;

        [HideInInspector]
        public float inactiveTimer;

        public AudioClip sfxLoop;

        public AudioSource audioSource;

        public void Tick(bool wantsActive)
        {
            // A positive maxDuration limits each burst; zero or less simply mirrors the button.
            if (maxDuration > 0)
            {
                if (!wantsActive)
                {
                    isActive = false;
                }

                if (isActive)
                {
                    activeTimer += Time.deltaTime;
                    // Exceeding the limit ends the burst even while the button is still held.
                    if (activeTimer > maxDuration)
                    {
                        isActive = false;
                    }
                }
                else
                {
                    if (!wantsActive)
                    {
                        // The cooldown only accumulates while the button is released.
                        inactiveTimer += Time.deltaTime;
                    }
                    if (inactiveTimer > timeout)
                    {
                        // After a release longer than timeout, the full burst budget returns.
                        activeTimer = 0f;
                    }
                    // Pressing again before the cooldown ends resumes the remaining budget. For
                    // example, with maxDuration 3 and timeout 2: hold 1 s, release 0.5 s, press
                    // again; activeTimer is still 1, so 2 more seconds are allowed.
                    if (wantsActive && activeTimer < maxDuration)
                    {
                        isActive = true;
                        inactiveTimer = 0f;
                    }
                }
            }
            else
            {
                isActive = wantsActive;
            }

            // Acting only when the state changes keeps particles and audio from restarting every
            // frame.
            if (isActive != fluid.isEmitting)
            {
                if (isActive)
                {
                    fluid.Play();
                    audioSource.clip = sfxLoop;
                    // Sound loops only for unlimited functions; limited bursts play the clip once
                    // from its start.
                    audioSource.loop = maxDuration == 0f;
                    audioSource.time = 0f;
                    audioSource.Play();
                }
                else
                {
                    fluid.Stop();
                    audioSource.Stop();
                }
            }
        }

        public void TickNetworked()
        {
            if (isActive != fluid.isEmitting)
            {
                if (isActive)
                {
                    fluid.Play();
                }
                else
                {
                    fluid.Stop();
                }
            }
        }
    }
}
