/*
 * Runs the local player's camera. Each frame, scrolling switches between first and third person
 * and moves the model onto the matching layer. Mouse movement adds clamped pitch and free yaw. The
 * cursor is unlocked and shown only while the chat panel is open. The camera then smooth-damps
 * toward the target for the current mode. Copies belonging to other players skip all of this. The
 * static chat check is also used by other scripts to block key input while typing.
 */
using UnityEngine;
using UnityEngine.UI;

public class TTCameraLogic : MonoBehaviour
{
    public enum CameraMode { FPS, TPS }
    public Vector2 pitchLimits = new Vector2(-45.0f, 75.0f);
    public Transform cameraTransform;
    public float pitchSpeed = -360f;
    public float yawSpeed = 720f;
    public Transform FPStarget;
    public Transform TPStarget;
    public Transform cameraPitch;
    public Transform cameraYaw;
    public Transform[] modelTransforms;
    private float pitch;
    [HideInInspector]
    public CameraMode cameraMode;
    private Quaternion cameraAngularVelocity;
    public float cameraSmoothTime = 0.01f;
    private Vector3 cameraVelocity;
    private TTPlayerLogic player;

    /// <summary>
    /// The panel is found by tag and cached; the search repeats on each call while it is missing,
    /// and the result is false if none exists.
    /// </summary>
    public static bool IsChatPanelActive()
    {
        if (!chatPanel)
        {
            chatPanel = GameObject.FindGameObjectWithTag("ChatPanelTag");
        }

        return chatPanel && chatPanel.activeInHierarchy;
    }
    /// <summary>
    /// Static, so every instance and caller shares one cached panel.
    /// </summary>
    private static GameObject chatPanel;

    public void UpdatePlayerModelLayer()
    {
        foreach(Transform t in modelTransforms)
        {
            // First person puts the listed models on layer 11, and third person puts them on layer
            // 0.
            t.gameObject.layer = (cameraMode == CameraMode.FPS) ? 11 : 0;
        }
    }
    void Start()
    {
        player = GetComponent<TTPlayerLogic>();
        // Starts from the current pitch so the first frame does not jump.
        pitch = cameraPitch.localRotation.eulerAngles.x;
        // Retrieve mouse senstivity from settings
        yawSpeed = PlayerPrefs.HasKey("MouseXSensitivity") ? PlayerPrefs.GetFloat("MouseXSensitivity") : yawSpeed;
        // A stored sensitivity replaces the default, including its sign.
        pitchSpeed = PlayerPrefs.HasKey("MouseYSensitivity") ? PlayerPrefs.GetFloat("MouseYSensitivity") : pitchSpeed;
    }

    void ShowMouseInChat()
    {
        Cursor.visible = IsChatPanelActive();
        Cursor.lockState = Cursor.visible ? CursorLockMode.None : CursorLockMode.Locked;
    }

    void CameraInput()
    {
        // Scroll switches between third and first person
        float scroll = Input.GetAxis("Mouse ScrollWheel");
        // Scrolling down picks third person and scrolling up picks first person; with no scroll,
        // both branches are skipped and the layers stay unchanged.
        if (scroll < 0)
        {
            cameraMode = CameraMode.TPS;
            UpdatePlayerModelLayer();
        }
        if (scroll > 0)
        {
            cameraMode = CameraMode.FPS;
            UpdatePlayerModelLayer();
        }

        // Apply y/pitch movement
        float pitchDelta = Input.GetAxis("Mouse Y") * Time.deltaTime * pitchSpeed;
        pitch = MathUtil.ClampAngle(pitch + pitchDelta, pitchLimits);
        cameraPitch.localRotation = Quaternion.Euler(pitch, 0.0f, 0.0f);
        
        // Apply x/yaw movement
        float yawDelta = Input.GetAxis("Mouse X") * Time.deltaTime * yawSpeed;
        // Yaw is rotated incrementally on its own transform and has no limit.
        cameraYaw.Rotate(new Vector3(0.0f, yawDelta, 0.0f));
    }

    // Update is called once per frame
    void Update()
    {
        // Only the local player's copy reads input and moves the camera.
        if (base.gameObject != TTStayinAlive.LocalPlayerInstance)
        {
            return;
        }
        CameraInput();
        ShowMouseInChat();
        if(cameraMode == CameraMode.FPS)
        {
            //update pos
            cameraTransform.position = Vector3.SmoothDamp(cameraTransform.position, FPStarget.position, ref cameraVelocity, cameraSmoothTime);
            // Both modes share the same velocity state, so switching modes continues the damping
            // instead of restarting it.
            cameraTransform.rotation = QuaternionUtil.SmoothDamp(cameraTransform.rotation, FPStarget.rotation, ref cameraAngularVelocity, cameraSmoothTime);
            
        }
        else
        {
            //update pos
            cameraTransform.position = Vector3.SmoothDamp(cameraTransform.position, TPStarget.position, ref cameraVelocity, cameraSmoothTime);
            cameraTransform.rotation = QuaternionUtil.SmoothDamp(cameraTransform.rotation, TPStarget.rotation, ref cameraAngularVelocity, cameraSmoothTime);
        }
        
    }
}
