/*
 * Drives the local player's character. It reads move, run, jump and emote input, moves a
 * CharacterController under gravity, and turns the visible model toward the camera yaw with damped
 * rotation and head-turn animator layers. Start caches the controller and animator, then
 * InitMultiplayer sets remote copies to networked mode. Update returns early for anything but
 * TTStayinAlive.LocalPlayerInstance. verticalSpeed is public so TTRespawn can zero it after a
 * teleport.
 */
using UnityEngine;
using UnityEngine.Rendering;
using Photon.Pun;

public class TTPlayerLogic : MonoBehaviour
{
    public Transform cameraYaw;
    public Transform modelTransform;
    public PhotonView photonView;
    public AudioListener audioListener;
    private bool modelRotating = false;
    private CharacterController cc;
    private Animator ani;
    /// <summary>
    /// Carries the derivative between QuaternionUtil.SmoothDamp calls, so it must persist across
    /// frames for the turn to stay continuous.
    /// </summary>
    private Quaternion modelAngularVelocity;
    public Collider networkCollider;

    public float walkSpeed = 1.5f;
    public float runSpeed = 4.5f;
    public float jumpForce = 4;
    public float modelSmoothTime = 0.01f;
    public float headThreshold = 45f;
    [HideInInspector] public Vector3 verticalSpeed = Vector3.zero;
    private enum MoveMode
    {
        Stand,
        Walk,
        Run,
    }

    void Start()
    {
        cc = GetComponent<CharacterController>();
        ani = modelTransform.gameObject.GetComponent<Animator>();
        InitMultiplayer();
    }

    private void InitMultiplayer()
    {
        TTCameraLogic ttCameraLogic = GetComponent<TTCameraLogic>();

        // Remote copies swap the CharacterController for networkCollider and disable the listener,
        // camera, drunk and respawn components. Only the owner's input and view stay active.
        if (!photonView.IsMine && PhotonNetwork.IsConnected)
        {
            cc.enabled = false;
            networkCollider.enabled = true;
            audioListener.enabled = false;
            GetComponent<TTCameraLogic>().enabled = false;
            GetComponent<TTDrunk>().enabled = false;
            GetComponent<TTRespawn>().enabled = false;
            ttCameraLogic.cameraTransform.gameObject.SetActive(false);
            if (photonView.Owner == null)
            {
                Debug.LogError("Player's photonView.Owner returned null!");
            }
            else
            {
                GetComponent<Second.Poo.PlayerLabel>().SetName(photonView.Owner.NickName);
            }
        }

        if (photonView.IsMine && PhotonNetwork.IsConnected)
        {
	        GetComponent<Second.Poo.PlayerLabel>().SetName("");
            ttCameraLogic.UpdatePlayerModelLayer();
        }
    }

    /// <summary>
    /// Returns 1-9 for the keys 1-9 and 10 for 0, on the keypad or the top row. The b == 0 guards
    /// let the lowest-numbered pressed key win, and 0 means no key was pressed.
    /// </summary>
    int ParseEmoteButton()
    {
        int b = 0;
        if (b == 0 && (Input.GetKeyDown(KeyCode.Keypad1) || Input.GetKeyDown(KeyCode.Alpha1))) b = 1;
        if (b == 0 && (Input.GetKeyDown(KeyCode.Keypad2) || Input.GetKeyDown(KeyCode.Alpha2))) b = 2;
        if (b == 0 && (Input.GetKeyDown(KeyCode.Keypad3) || Input.GetKeyDown(KeyCode.Alpha3))) b = 3;
        if (b == 0 && (Input.GetKeyDown(KeyCode.Keypad4) || Input.GetKeyDown(KeyCode.Alpha4))) b = 4;
        if (b == 0 && (Input.GetKeyDown(KeyCode.Keypad5) || Input.GetKeyDown(KeyCode.Alpha5))) b = 5;
        if (b == 0 && (Input.GetKeyDown(KeyCode.Keypad6) || Input.GetKeyDown(KeyCode.Alpha6))) b = 6;
        if (b == 0 && (Input.GetKeyDown(KeyCode.Keypad7) || Input.GetKeyDown(KeyCode.Alpha7))) b = 7;
        if (b == 0 && (Input.GetKeyDown(KeyCode.Keypad8) || Input.GetKeyDown(KeyCode.Alpha8))) b = 8;
        if (b == 0 && (Input.GetKeyDown(KeyCode.Keypad9) || Input.GetKeyDown(KeyCode.Alpha9))) b = 9;
        if (b == 0 && (Input.GetKeyDown(KeyCode.Keypad0) || Input.GetKeyDown(KeyCode.Alpha0))) b = 10;
        return b;
    }

    bool IsEmoting()
    {
        return ani.GetCurrentAnimatorStateInfo(0).IsName("Emotes");
    }

    bool IsDancing()
    {
        return ani.GetCurrentAnimatorStateInfo(0).IsName("Dances");
    }
    void DoEmotes()
    {
        int b = ParseEmoteButton();
        if (b == 0)
            return;
        // Holding Run turns the number into a dance, and the other parameter is zeroed so the
        // animator sees only one choice. Dancing also stops the model turning.
        if (Input.GetButton("Run"))
        {
            ani.SetFloat("Dance", b);
            ani.SetFloat("Emote", 0);
            ani.SetTrigger("StartDance");
            modelRotating = false;
        }
        else
        {
            ani.SetFloat("Emote", b);
            ani.SetFloat("Dance", 0);
            ani.SetTrigger("StartEmote");
        }
    }
    void OnControllerColliderHit(ControllerColliderHit hit)
    {
        if (this.gameObject != TTStayinAlive.LocalPlayerInstance)
            return;

        Rigidbody body = hit.collider.attachedRigidbody;
        if (body != null && !body.isKinematic)
        {
            body.velocity += hit.controller.velocity;
        }
    }

    bool bRunDefaultToggle = false;

    void Update()
    {
        if (this.gameObject != TTStayinAlive.LocalPlayerInstance)
            return;

        if (Input.GetKeyDown(KeyCode.CapsLock))
        {
            // CapsLock inverts Run: with the toggle on, moving runs by default and holding Run
            // walks.
            bRunDefaultToggle = !bRunDefaultToggle;
        }

        bool IsEmotingOrChatting = TTCameraLogic.IsChatPanelActive();

        if (!IsEmotingOrChatting)
            DoEmotes();

        // Chat blocks emote input, while being in the Emotes state also blocks movement and
        // jumping.
        IsEmotingOrChatting |= IsEmoting();

        MoveMode moveMode = MoveMode.Stand;
        Vector3 cdir = Vector3.zero;
        float speed = 0;
        if (!IsEmotingOrChatting)
        {
            cdir = new Vector3(Input.GetAxis("Horizontal"), 0, Input.GetAxis("Vertical"));
            // Input with magnitude below 0.5 (squared 0.25) counts as standing, which gives a dead
            // zone.
            if (cdir.sqrMagnitude > 0.25f)
            {
                if (bRunDefaultToggle)
                    moveMode = Input.GetButton("Run") ? MoveMode.Walk : MoveMode.Run;
                else
                    moveMode = Input.GetButton("Run") ? MoveMode.Run : MoveMode.Walk;

                speed = (moveMode == MoveMode.Run) ? runSpeed : walkSpeed;
                // Converts input from the yaw pivot's local space to world space, so forward
                // follows the camera heading.
                cdir = cameraYaw.TransformDirection(cdir);
                modelRotating = true;
            }
        }

        Vector3 pos = cdir * speed;

        // Gravity accumulates every frame. When grounded, the speed resets to zero, or becomes
        // jumpForce against gravity: jumpForce 4 gives 4 units per second upward.
        verticalSpeed += Physics.gravity * Time.deltaTime;
        pos += verticalSpeed;

        cc.Move(pos * Time.deltaTime);
        if (cc.isGrounded)
        {
            if (!IsEmotingOrChatting && Input.GetButton("Jump")) // Jump only if not in chat
            {
                verticalSpeed = Physics.gravity.normalized * -jumpForce;
            }
            else
            {
                verticalSpeed = Vector3.zero;
            }
        }

        // Vector3.Angle is unsigned, so the sign of the cross product's y makes the angle positive
        // when the camera faces to the model's right.
        float angle = MathUtil.ModAngle(Vector3.Angle(modelTransform.forward, cameraYaw.forward));
        if (angle != 0)
        {
            angle *= Mathf.Sign(Vector3.Cross(modelTransform.forward, cameraYaw.forward).y);
        }

        if (IsDancing())
        {
            angle = 0;
        }

        // Once turning starts, the model keeps damping until it is within 1 degree. While still,
        // it only turns once the angle passes headThreshold (45 by default), so smaller camera
        // moves just turn the head.
        if (modelRotating)
        {
            modelTransform.rotation = QuaternionUtil.SmoothDamp(modelTransform.rotation,
                    cameraYaw.rotation, ref modelAngularVelocity, modelSmoothTime);
            angle = MathUtil.ModAngle(Vector3.Angle(modelTransform.forward, cameraYaw.forward));
            if (angle != 0)
            {
                angle *= Mathf.Sign(Vector3.Cross(modelTransform.forward, cameraYaw.forward).y);
            }
            if (Mathf.Abs(angle) < 1f)
            {
                modelRotating = false;
            }
        }
        else if (angle > headThreshold || angle < -headThreshold)
        {
            modelRotating = true;
        }

        // Layer 1 takes negative angles and layer 2 positive ones, each reaching full weight at 90
        // degrees. An angle of 30 gives layer 2 a weight of 0.33 and layer 1 zero.
        ani.SetLayerWeight(1, Mathf.Clamp01(-angle / 90f));
        ani.SetLayerWeight(2, Mathf.Clamp01(angle / 90f));
        // The enum order gives Speed values of 0, 0.5 and 1 for Stand, Walk and Run.
        ani.SetFloat("Speed", (int)moveMode * 0.5f);

        if ((int)moveMode != 0) // If we're moving, stop dancing
            ani.SetFloat("Dance", 0);
    }
}
