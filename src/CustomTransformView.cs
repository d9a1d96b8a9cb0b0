/*
 * Syncs this object's position and rotation over Photon: the owner writes both on each
 * serialization, and other clients store the received pair and glide toward it in Update. The
 * first update after enabling snaps instead of gliding. Each received update restarts the glide
 * from wherever the object is at that moment.
 */
using Photon.Pun;
using UnityEngine;

[AddComponentMenu("Photon Networking/Photon Transform View")]
[RequireComponent(typeof(PhotonView))]
public class CustomTransformView : MonoBehaviour, IPunObservable
{
    #region Public Variables

    public bool m_SynchronizePosition = true;

    public float m_PositionDeadzone = 0.1f;

    public float m_RotationDeadzone = 0.1f;

    public bool m_SynchronizeRotation = true;

    #endregion
    #region Private Variables

    PhotonView m_PhotonView;

    //Network position
    Vector3 m_NetworkPosition;
    Vector3 m_StoredPosition;
    Vector3 m_MyStoredPosition;

    Quaternion m_NetworkRotation;
    Quaternion m_StoredRotation;
    Quaternion m_MyStoredRotation;


    float syncTime = 0f;

    bool m_firstTake = false;

    #endregion

    public void Awake()
    {
        m_PhotonView = GetComponent<PhotonView>();

        m_StoredPosition = transform.position;

        m_NetworkPosition = Vector3.zero;
        m_NetworkRotation = Quaternion.identity;
    }

    void OnEnable()
    {
        m_firstTake = true;
    }


    public void Update()
    {
        if (!m_PhotonView.IsMine)
        {
            // syncTime rises by SerializationRate per second, so at rate 10 it reaches 1 after 0.1
            // s, one update interval; Lerp clamps t, so values up to the cap of 2 simply hold the
            // target.
            syncTime += Time.deltaTime * PhotonNetwork.SerializationRate;
            syncTime = Mathf.Clamp(syncTime, 0f, 2f);

            transform.position = Vector3.Lerp(m_StoredPosition, m_NetworkPosition, syncTime);
            transform.rotation = Quaternion.Lerp(m_StoredRotation, m_NetworkRotation, syncTime);
        }
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.IsWriting) {
            // Receivers read position then rotation, so this write order must stay the same.
            stream.SendNext(transform.position);
            stream.SendNext(transform.rotation);
            m_MyStoredPosition = transform.position;
            m_MyStoredRotation = transform.rotation;
        } else
        {
            syncTime = 0f;

            m_StoredPosition = transform.position;
            m_StoredRotation = transform.rotation;

            m_NetworkPosition = (Vector3)stream.ReceiveNext();

            // m_firstTake, set in OnEnable, makes the first received values snap rather than glide
            // from where the object was when enabled.
            if (m_firstTake)
            {
                transform.position = m_NetworkPosition;
            }

            m_NetworkRotation = (Quaternion)stream.ReceiveNext();

            if (m_firstTake)
            {
                transform.rotation = m_NetworkRotation;
            }

            m_firstTake = false;
        }
    }
}
