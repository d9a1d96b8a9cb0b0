/*
 * Moves the player back to a start pose when it falls below deathPlane or presses ResetPosition,
 * and shows a random entry from messages or a default line. CompoTime teleports to a separate pose
 * instead. Each path uses a named scene object's pose if one exists, else a fixed fallback pose.
 * Each also zeroes TTPlayerLogic.verticalSpeed so fall speed does not carry over.
 */
using UnityEngine;

public class TTRespawn : MonoBehaviour
{
    public float deathPlane = -5;
    public string[] messages;


    public void Restore()
    {
        GameObject spawnPoint = GameObject.Find("PlayerStartPos");
        if (spawnPoint != null)
        {
            transform.position = spawnPoint.transform.position;
            transform.rotation = spawnPoint.transform.rotation;
        }
        else
        {
            transform.position = new Vector3(-17.93f, 3.81f, 68.94f);
            transform.rotation = Quaternion.Euler(0.0f, 147.0552f, 0.0f);
        }

        TTPlayerLogic player = GetComponent<TTPlayerLogic>();
        if (player)
        {
            player.verticalSpeed = Vector3.zero;
        }
    }

    private void Update()
    {
        // Falling below deathPlane respawns the player even while chat is open. The button only
        // works with chat closed.
        if (transform.position.y < deathPlane || (!TTCameraLogic.IsChatPanelActive() && Input.GetButtonDown("ResetPosition")))
        {
            if (messages.Length == 0)
            {
                Announcement.announcement = "Oh, you Fussock. Try again...";
            } else
            {
                // The integer Random.Range excludes its upper bound, so i is always a valid index.
                int i = Random.Range(0, messages.Length);
                Announcement.announcement = messages[i];
            }
            
            this.Restore();
            
        }
        if (!TTCameraLogic.IsChatPanelActive() && Input.GetButtonDown("CompoTime"))
        {
            GameObject spawnPoint = GameObject.Find("CompoResetPos");
            if (spawnPoint != null)
            {
                transform.position = spawnPoint.transform.position;
                transform.rotation = spawnPoint.transform.rotation;
            }
            else
            {
                transform.position = new Vector3(-16.5f, 4.0f, -50.0f);
                transform.rotation = Quaternion.identity;
            }

            TTPlayerLogic player = GetComponent<TTPlayerLogic>();
            if (player)
            {
                player.verticalSpeed = Vector3.zero;
            }
        }
    }
}
