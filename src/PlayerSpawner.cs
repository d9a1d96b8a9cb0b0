using UnityEngine;
using Photon.Pun;

/// <summary>
/// Part of the world scene: instantiates the local player over the network when there is none yet
/// and puts it at PlayerStartPos.
/// </summary>
public class PlayerSpawner : MonoBehaviour
{
    public GameObject playerPrefab;

    void Start()
    {
        if (TTStayinAlive.LocalPlayerInstance == null)
        {
            GameObject player = PhotonNetwork.Instantiate(playerPrefab.name, Vector3.zero, Quaternion.identity, 0);
            player.GetComponent<TTRespawn>().Restore();
        }
    }
}
