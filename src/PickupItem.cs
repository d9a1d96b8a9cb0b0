/*
 * A networked item that the local player carries by pressing E inside theTrigger and drops with a
 * second press. Picking up asks Photon for ownership if needed, then parents the item to the
 * player's modelTransform once this client owns it. The owner streams position, rotation and both
 * velocities, and other clients copy them straight onto the transform and Rigidbody. The owner
 * also returns it to partySpeakerSpawnPoint if it leaves the height band from -10 to 1000 or goes
 * 3600 seconds without being carried.
 */
using UnityEngine;
using Photon.Pun;

public class PickupItem : MonoBehaviourPunCallbacks, IPunObservable
{
    Rigidbody r;

    Vector3 latestPos;
    Quaternion latestRot;
    Vector3 velocity;
    Vector3 angularVelocity;

    public Transform partySpeakerSpawnPoint;
    public PlayerTrigger theTrigger;

    bool active;

    float defaultRespawnTime = 3600;
    float respawnTime;

    float deathPlane = -10f;
    float roof = 1000f;
    bool vacant = true;

    bool wantedToPickup;

    float syncTime;

    bool valuesReceived;

    bool itsOurs; 

    public void Awake() {
        r = GetComponent<Rigidbody>();
        respawnTime = defaultRespawnTime;
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.IsWriting)
        {
            //We own this Item, send others our data
            stream.SendNext(transform.position);
            stream.SendNext(transform.rotation);
            stream.SendNext(r.velocity);
            stream.SendNext(r.angularVelocity);
            latestPos = transform.position;
            latestRot = transform.rotation;
            velocity = r.velocity;
            angularVelocity = r.angularVelocity;
        }
        else
        {
            // Networked Item, receive latest information
            latestPos = (Vector3)stream.ReceiveNext();
            latestRot = (Quaternion)stream.ReceiveNext();
            velocity = (Vector3)stream.ReceiveNext();
            angularVelocity = (Vector3)stream.ReceiveNext();

            syncTime = 0f;
            valuesReceived = true;
        }
    }

  // Update is called once per frame
  void Update()
  {
    // Leaving the trigger drops the item.
    if (!theTrigger.active)
    {
      itsOurs = false;
      this.transform.parent = null;
    }
    
    active = theTrigger.active;

    // The timer runs only while the item is left alone.
    respawnTime = itsOurs ? defaultRespawnTime : respawnTime - Time.deltaTime;

    if (photonView.IsMine)
    {
      if (transform.position.y < deathPlane || respawnTime < 0 || transform.position.y > roof)
      {
        active = false;
        itsOurs = false;
        r.isKinematic = true;
        transform.parent = null;
        transform.position = partySpeakerSpawnPoint.position;
        r.isKinematic = false;
        respawnTime = defaultRespawnTime;
        return;
      }
    }

    // Non-owners only reset an expired timer; moving the item is left to the owner.
    if (respawnTime < 0)
    {
      respawnTime = defaultRespawnTime;
    }

    // This runs before the E check below, so the pickup completes on a later frame than the key
    // press, after ownership has arrived.
    if (photonView.IsMine && wantedToPickup && active)
    {
      if (transform.parent != TTStayinAlive.LocalPlayerInstance.GetComponent<TTPlayerLogic>().modelTransform) {
        transform.parent = TTStayinAlive.LocalPlayerInstance.GetComponent<TTPlayerLogic>().modelTransform;
      }
      
      wantedToPickup = false;
      itsOurs = true;
    }

    if (active && Input.GetKeyDown(KeyCode.E) && !itsOurs)
    {
      if (!photonView.IsMine)
      {
        photonView.RequestOwnership();
      }
      wantedToPickup = true;
    }
    if(photonView.IsMine && itsOurs) {
        r.velocity = Vector3.ClampMagnitude(r.velocity, 0.1f);
    }
      
    // Each press does one thing: with itsOurs false it requests pickup above, with it true this
    // drops the item.
    if (active && itsOurs && Input.GetKeyDown(KeyCode.E))
    {
      itsOurs = false;
      this.transform.parent = null;
    }

    //
    // Sync
    //
    if (!photonView.IsMine && valuesReceived)
    {
        valuesReceived = false;
        itsOurs = false;
        this.transform.parent = null;
        syncTime += Time.deltaTime * PhotonNetwork.SerializationRate;
        syncTime = Mathf.Clamp(syncTime, 0f, 1f);

        transform.position = latestPos;
        transform.rotation = latestRot;
        r.velocity = velocity;
        r.angularVelocity = angularVelocity;
    }
  }
}
