/*
 * Downloads a texture from the URL stored under the boozedrome PlayerPrefs key and puts it on the
 * first material of this MeshRenderer. The coroutine makes up to retries attempts, waiting
 * retrydelay seconds after each failed one, and stops at the first success.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class BoozedromeFlag : MonoBehaviour
{

    public int retries = 10;
    public int retrydelay = 2;

    // Start is called before the first frame update
    void Start()
    {
        StartCoroutine(GetFlagTexture());
    }



    IEnumerator GetFlagTexture()
    {
        int i = 0;
        while (i < this.retries)
        {
            using(UnityWebRequest www = UnityWebRequestTexture.GetTexture(PlayerPrefs.GetString("boozedrome")))
            {
                // Each attempt's request is disposed by the using block before the wait, including
                // after a failure.
                yield return www.SendWebRequest();

                if (www.isNetworkError || www.isHttpError)
                {
                    Debug.LogError("Error retrieving boozembly flag: " + www.error);
                }
                else
                {
                    // Image succesfully downloaded, inject, and break out of the loop.
                    GetComponent<MeshRenderer>().materials[0].SetTexture("_MainTex", DownloadHandlerTexture.GetContent(www));
                    break;
                }
            }

            yield return new WaitForSeconds(this.retrydelay);
            ++i;
        }
    }
}
