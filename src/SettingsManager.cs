/*
 * Persists and applies game settings whose controls are the child objects of this object: each
 * child's name, prefixed with "Settings", is its PlayerPrefs key, holding a float for a Slider or
 * 0/1 for a Toggle. LoadFromPlayerPrefs pushes stored values into the controls and then runs
 * Callback on each. Callback saves the sender's value and applies its effect by matching the
 * child's name. SaveToPlayerPrefs writes every control back when this object is disabled or the
 * application quits. The camera-related controls reach the local player's camera through
 * TTStayinAlive.LocalPlayerInstance, so that object must exist when they fire.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering.PostProcessing;
using MadGoat.SSAA;
public class SettingsManager : MonoBehaviour {

    public AudioSource partyLeben;
    public GameObject crosshair;
    public GameObject fps;
    /// <summary>
    /// Makes the first OnDisable after this component is created skip saving; every later disable
    /// saves.
    /// </summary>
    bool firstTimeHax = true;

    void OnDisable() {
        if(firstTimeHax) {
            firstTimeHax = false;
            return;
        }
        SaveToPlayerPrefs();
    }

    public void OnApplicationQuit()
    {
        SaveToPlayerPrefs();
        // The windowed size is kept only when quitting in windowed mode, so a fullscreen quit
        // leaves the last recorded window size for ToggleFullscreen to restore.
        if (Screen.fullScreenMode == FullScreenMode.Windowed) {
            PlayerPrefs.SetInt("SettingsWindowedWidth", Screen.width);
            PlayerPrefs.SetInt("SettingsWindowedHeight", Screen.height);
        }
    }
    public void LoadFromPlayerPrefs() {
        int numChildren = transform.childCount;
        for(int i = 0; i < numChildren; ++i) {
            GameObject c = transform.GetChild(i).gameObject;
            string key = "Settings" + c.name;
            // A child with no stored value still goes through Callback, which saves its current UI
            // value and applies it, so the scene's defaults take effect and get stored on the
            // first run.
            if(!PlayerPrefs.HasKey(key)) {
                Callback(c);
                continue;
            }
            Slider slider = c.GetComponent<Slider>();
            Toggle toggle = c.GetComponent<Toggle>();
            // The slider is checked first, so a child with both components is treated as a slider;
            // a child with neither keeps its UI state but still runs Callback.
            if(slider != null) {
                slider.value = PlayerPrefs.GetFloat(key);
            } else if(toggle != null) {
                toggle.isOn = PlayerPrefs.GetInt(key) != 0;
            }
            Callback(c);
        }
    }

    /// <summary>
    /// Writes every slider and toggle child under the same keys LoadFromPlayerPrefs reads, without
    /// applying any effect.
    /// </summary>
    public void SaveToPlayerPrefs() {
        int numChildren = transform.childCount;
        for(int i = 0; i < numChildren; ++i) {
            GameObject c = transform.GetChild(i).gameObject;
            string key = "Settings" + c.name;
            Slider slider = c.GetComponent<Slider>();
            Toggle toggle = c.GetComponent<Toggle>();
            if(slider != null) {
                PlayerPrefs.SetFloat(key, slider.value);
            } else if(toggle != null) {
                PlayerPrefs.SetInt(key, toggle.isOn ? 1 : 0);
            }
        }
    }

    public void Callback(GameObject sender) {
        Debug.Log("SettingsManager: callback " + sender.name);
        Toggle toggle = sender.GetComponent<Toggle>();
        Slider slider = sender.GetComponent<Slider>();


        // Storing the value before applying effects lets branches below read current settings back
        // from PlayerPrefs, as ToggleMouseYInvert does with SettingsMouseY.
        string key = "Settings" + sender.name;
        if(slider != null) {
            PlayerPrefs.SetFloat(key, slider.value);
        } else if(toggle != null) {
            PlayerPrefs.SetInt(key, toggle.isOn ? 1 : 0);
        }

        if(sender.name == "ToggleCrosshair" && crosshair != null) {
            crosshair.SetActive(toggle.isOn);
        }

        if(sender.name == "TogglePartyLeben" && partyLeben != null){
            if(toggle.isOn){
                partyLeben.Play();
            } else {
                partyLeben.Stop();
            }
        }

        if(sender.name == "ToggleAmbient") {
            // Every object tagged AmbientSounds is muted or unmuted together, and each is expected
            // to carry an AudioSource.
            GameObject[] ambience = GameObject.FindGameObjectsWithTag("AmbientSounds");
            foreach(GameObject ambientAudio in ambience) {
                AudioSource au = ambientAudio.GetComponent<AudioSource>();
                au.mute = !toggle.isOn;
            }
        }

        if(sender.name == "ToggleFPS" && fps != null) {
            fps.SetActive(toggle.isOn);
        }

        if(sender.name == "ToggleFullscreen") {
            if(toggle.isOn) {
                // switch to fullscreen; the size to restore is recorded only while windowed
                if (Screen.fullScreenMode == FullScreenMode.Windowed) {
                    PlayerPrefs.SetInt("SettingsWindowedWidth", Screen.width);
                    PlayerPrefs.SetInt("SettingsWindowedHeight", Screen.height);
                }
                // Fullscreen uses the desktop's current resolution in borderless FullScreenWindow
                // mode.
                Screen.SetResolution(Screen.currentResolution.width, Screen.currentResolution.height, FullScreenMode.FullScreenWindow);
            } else {
                // switch to windowed
                int w = PlayerPrefs.GetInt("SettingsWindowedWidth", Screen.width);
                int h = PlayerPrefs.GetInt("SettingsWindowedHeight", Screen.height);
                // The size falls back to the present screen size when no windowed size was ever
                // recorded.
                Screen.SetResolution(w, h, FullScreenMode.Windowed);
            }
        }

        if(sender.name == "ToggleVSync") {
            // One waits for every vertical blank; zero turns VSync off.
            QualitySettings.vSyncCount = toggle.isOn ? 1 : 0;
        }

        if(sender.name == "ToggleFXAA") {
            // Switches the post-processing layer on the local player's camera between FXAA and no
            // anti-aliasing.
            GameObject cam = TTStayinAlive.LocalPlayerInstance.GetComponent<TTCameraLogic>().cameraTransform.gameObject;
            if(toggle.isOn) {
                cam.GetComponent<PostProcessLayer>().antialiasingMode = PostProcessLayer.Antialiasing.FastApproximateAntialiasing;
            } else {
                cam.GetComponent<PostProcessLayer>().antialiasingMode = PostProcessLayer.Antialiasing.None;
            }
        }

        if(sender.name == "ToggleFSSAA")
        {
            GameObject cam = TTStayinAlive.LocalPlayerInstance.GetComponent<TTCameraLogic>().cameraTransform.gameObject;
            // FSSAA here is the post anti-aliasing mode of the MadGoatSSAA component, separate
            // from the SuperSampling resolution factor further down.
            MadGoatSSAA ssaa = cam.GetComponent<MadGoatSSAA>();

            if (toggle.isOn)
            {
                ssaa.SetPostAAMode(PostAntiAliasingMode.FSSAA);
            }
            else
            {
                ssaa.SetPostAAMode(PostAntiAliasingMode.Off);
            }
        }

        if(sender.name == "Quality") {
            GameObject[] smashShadows = GameObject.FindGameObjectsWithTag("SmashShadows");
            foreach(GameObject go in smashShadows) {
                // Lights tagged SmashShadows cast soft shadows only at level 4, labelled Smashing;
                // every other level turns their shadows off.
                if((int)slider.value == 4) {
                    go.GetComponent<Light>().shadows = LightShadows.Soft;
                } else {
                    go.GetComponent<Light>().shadows = LightShadows.None;
                }
            }
            // The slider value is truncated to a quality level index, 0 to 4 in the labels below;
            // any other value leaves the label unchanged.
            QualitySettings.SetQualityLevel((int)slider.value);
            switch((int)slider.value) {
                case 0:
                    sender.transform.Find("Value").GetComponent<Text>().text = "Low";
                    break;
                case 1:
                    sender.transform.Find("Value").GetComponent<Text>().text = "Medium";
                    break;
                case 2:
                    sender.transform.Find("Value").GetComponent<Text>().text = "High";
                    break;
                case 3:
                    sender.transform.Find("Value").GetComponent<Text>().text = "Very High";
                    break;
                case 4:
                    sender.transform.Find("Value").GetComponent<Text>().text = "Smashing";
                    break;
                default:
                    break;
            }
            
        }

        if(sender.name == "Bloom") {
            // Bloom only updates its label here, with up to two decimals, so 0.5 shows "0.5" and
            // 1.234 shows "1.23".
            sender.transform.Find("Value").GetComponent<Text>().text = slider.value.ToString("0.##");
        }

        if(sender.name == "Gamma") {
            GameObject cam = TTStayinAlive.LocalPlayerInstance.GetComponent<TTCameraLogic>().cameraTransform.gameObject;
            PostProcessProfile pp = cam.GetComponent<PostProcessVolume>().profile;
            ColorGrading cg;
            pp.TryGetSettings(out cg);

            // The gamma offset is 1/value minus 1, so a slider of 1 gives 0, 0.5 gives 1 and 2
            // gives -0.5.
            cg.gamma.value.w = 1.0f/slider.value - 1.0f;

            sender.transform.Find("Value").GetComponent<Text>().text = slider.value.ToString("0.##");
        }

        if(sender.name == "MouseX") {
            TTCameraLogic player = TTStayinAlive.LocalPlayerInstance.GetComponent<TTCameraLogic>();
            GameObject cam = player.cameraTransform.gameObject;
            // Yaw speed is the slider times 180, so a slider of 1.0 gives 180.
            player.yawSpeed = slider.value * 180f;
            sender.transform.Find("Value").GetComponent<Text>().text = slider.value.ToString("0.##");
        }
        if(sender.name == "MouseY") {
            TTCameraLogic player = TTStayinAlive.LocalPlayerInstance.GetComponent<TTCameraLogic>();
            GameObject cam = player.cameraTransform.gameObject;
            // Pitch speed is negative unless the stored invert flag is 1, so a slider of 1.5 gives
            // -135 normally and 135 when inverted.
            if(PlayerPrefs.GetInt("SettingsToggleMouseYInvert", 0) == 1)
                player.pitchSpeed = slider.value * 90f;
            else
                player.pitchSpeed = slider.value * -90f;
            sender.transform.Find("Value").GetComponent<Text>().text = slider.value.ToString("0.##");
        }

        if(sender.name == "ToggleMouseYInvert") {
            TTCameraLogic player = TTStayinAlive.LocalPlayerInstance.GetComponent<TTCameraLogic>();
            GameObject cam = player.cameraTransform.gameObject;
            // Recomputes pitch from the stored MouseY value, defaulting to 1, with the same sign
            // rule as the MouseY branch.
            player.pitchSpeed = (toggle.isOn ? 1 : -1) * PlayerPrefs.GetFloat("SettingsMouseY", 1f) * 90f;
        }

        if(sender.name == "SuperSampling") {
            GameObject cam = TTStayinAlive.LocalPlayerInstance.GetComponent<TTCameraLogic>().cameraTransform.gameObject;
            MadGoatSSAA ssaa = cam.GetComponent<MadGoatSSAA>();
            // Slider steps 0 to 3 map to the half, off, X2 and X4 modes, labelled 0.5x, 1.0x, 1.5x
            // and 2.0x.
            switch((int)slider.value) {
                case 0:
                    sender.transform.Find("Value").GetComponent<Text>().text = "0.5x";
                    ssaa.SetAsSSAA(SSAAMode.SSAA_HALF);
                    break;
                case 1:
                    sender.transform.Find("Value").GetComponent<Text>().text = "1.0x";
                    ssaa.SetAsSSAA(SSAAMode.SSAA_OFF);
                    break;
                case 2:
                    sender.transform.Find("Value").GetComponent<Text>().text = "1.5x";
                    ssaa.SetAsSSAA(SSAAMode.SSAA_X2);
                    break;
                case 3:
                    sender.transform.Find("Value").GetComponent<Text>().text = "2.0x";
                    ssaa.SetAsSSAA(SSAAMode.SSAA_X4);
                    break;
                default:
                    break;
            }
        }
    }
}
