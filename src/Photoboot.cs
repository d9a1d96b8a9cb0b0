/*
 * Takes a picture when the local player is inside this trigger, the chat is closed and E is
 * pressed. The photobooth camera renders into its target texture, which is read into a Texture2D,
 * encoded as PNG and written under the data path with a timestamped name. The path is then posted
 * as an announcement, and the flash light is lit for flashLength seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.IO;

public class Photoboot : MonoBehaviour
{
    public Camera photobootCamera;
    public Light flash;
    public float flashIntensity = 3f;
    public float flashLength = 0.1f;

    private string filepath;
    private bool active;

    void OnTriggerEnter(Collider e)
    {
        if (e.gameObject == TTStayinAlive.LocalPlayerInstance)
            active = true;
    }

    void OnTriggerExit(Collider e)
    {
        if (e.gameObject == TTStayinAlive.LocalPlayerInstance)
            active = false;
    }

    void LateUpdate()
    {
        if (!TTCameraLogic.IsChatPanelActive() && active && Input.GetKeyDown(KeyCode.E))
        {
            StartCoroutine(Flash());
            // The name has one-second resolution, so two pictures taken within the same second go
            // to the same path and the later one replaces the earlier.
            filepath = string.Format("{0}/sofaworld_{1}.png", Application.dataPath, System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
            // ReadPixels reads from whichever render texture is active, so the camera's target is
            // made active for the read and the previous one is restored afterwards.
            RenderTexture currentRT = RenderTexture.active;
            RenderTexture.active = photobootCamera.targetTexture;
            photobootCamera.Render();
            Texture2D Image = new Texture2D(photobootCamera.targetTexture.width, photobootCamera.targetTexture.height);
            Image.ReadPixels(new Rect(0, 0, photobootCamera.targetTexture.width, photobootCamera.targetTexture.height), 0, 0);
            Image.Apply();
            RenderTexture.active = currentRT;
            byte[] Bytes = Image.EncodeToPNG();
            // The temporary texture is destroyed once its PNG bytes exist, so each picture does
            // not leave a texture behind.
            Destroy(Image);

            File.WriteAllBytes(filepath, Bytes);
            Announcement.announcement = string.Format("Picture: {0}",filepath);
        }
    }

    IEnumerator Flash()
    {
        flash.intensity = flashIntensity;
        yield return new WaitForSeconds(flashLength);
        flash.intensity = 0f;
    }
    IEnumerator Picture()
    {
        yield break;
    }
}
