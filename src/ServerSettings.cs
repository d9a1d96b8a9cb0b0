/*
 * Fills the PlayerPrefs keys later code reads for version, region, level, player cap, message of
 * the day, stream toggle and slides. With useLocalSettingsInstead the inspector values are copied
 * straight in. Otherwise GetSettingsFromDatabase posts to getSettings, overwrites these fields
 * from the JSON, writes slide and boozedrome URLs, then reuses UseLocalSettings to store the
 * fields. ServerSettingsFinished turns true only inside UseLocalSettings, so it stays false when
 * every server attempt fails, and only the server path moves LoginUIScript on to login.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using SimpleJSON;
using Photon;
using Photon.Pun;

public class ServerSettings : MonoBehaviour {

    /// <summary>
    /// The settings request makes retries + 1 attempts; with 10 and retryInterval 2 that is 11
    /// posts and up to 20 seconds of waiting.
    /// </summary>
    public int retries = 10;
    public int retryInterval = 2;
    /// <summary>
    /// False from Start until a set of settings has been stored in PlayerPrefs.
    /// </summary>
    [HideInInspector]
    public bool ServerSettingsFinished;

    [SerializeField, Tooltip("As opposed to getting them from the server/database")]
    public bool useLocalSettingsInstead;

    [SerializeField]
    public string minimalVersion;

    [SerializeField]
    public string region;

    [SerializeField]
    public string level;

    [SerializeField]
    public int maxNrOfPlayers;

    [SerializeField]
    public string messageOfTheDay;

    /// <summary>
    /// Stored as an int flag where 1 means on; the server path maps only the text 1 to 1.
    /// </summary>
    [SerializeField]
    public int streamEnabled;

    [SerializeField]
    public int slideCount;

    public void Start()
    {
        ServerSettingsFinished = false;
        if (useLocalSettingsInstead)
        {
            Debug.Log("Use local settings instead of web settings");
            UseLocalSettings();
        }
        else
        {
            // The loading UI is shown only for the server path; the local path finishes within
            // this call.
            gameObject.GetComponent<LoginUIScript>().SetLoading();
            LoadingText.loadingText = "Waiting for Server Settings";
            StartCoroutine(GetSettingsFromDatabase());
        }
    }

    /// <summary>
    /// Writes the current field values, whether from the inspector or just copied from the server,
    /// then marks settings finished; it is the only place that sets the flag.
    /// </summary>
    private void UseLocalSettings()
    {
        PlayerPrefs.SetString("minimalVersion", minimalVersion);
        PlayerPrefs.SetString("region", region);
        PlayerPrefs.SetString("level", level);
        PlayerPrefs.SetInt("maxNrOfPlayers", maxNrOfPlayers);
        PlayerPrefs.SetString("messageOfTheDay", messageOfTheDay);
        PlayerPrefs.SetInt("streamEnabled", streamEnabled);
        PlayerPrefs.SetInt("slideCount", slideCount);
        ServerSettingsFinished = true;
    }
    
    private IEnumerator GetSettingsFromDatabase ()
    {
        for (int attempt = 0; attempt <= retries; attempt++)
        {
            // A fresh, empty form per attempt; the request sends no fields.
            WWWForm form = new WWWForm();

            using (UnityWebRequest www = UnityWebRequest.Post (
                "https://www.game-portal.example/api/getSettings.php", form))
            {
                yield return www.SendWebRequest();

                if (www.isNetworkError || www.isHttpError)
                {
                    Debug.LogError("Error while retrieving server settings: " + www.error);
                }
                else
                {
                    JSONNode serverResponse = JSON.Parse(www.downloadHandler.text);
                    Debug.Log(serverResponse);

                    // All four keys are required; if any is missing the attempt counts as failed
                    // and is retried. The later keys are optional and leave the inspector values
                    // in place when absent.
                    if (serverResponse["version"] != null && 
                        serverResponse["region"] != null && 
                        serverResponse["level"] != null && 
                        serverResponse["maxNrOfPlayers"] != null)
                    {
                        minimalVersion = serverResponse["version"];
                        region = serverResponse["region"];
                        level = serverResponse["level"];
                        maxNrOfPlayers = serverResponse["maxNrOfPlayers"];

                        if (serverResponse["messageOfTheDay"] != null)
                        { messageOfTheDay = serverResponse["messageOfTheDay"]; }

                        if (serverResponse["slideCount"] != null)
                        { slideCount = serverResponse["slideCount"]; }

                        if (serverResponse["streamEnabled"] != null)
                        { streamEnabled = (serverResponse["streamEnabled"] == "1") ? 1 : 0; }

                        // Uses the slideCount just read, so a server count of 3 looks up slide_0
                        // to slide_2. A missing slide key only logs, leaving any earlier
                        // PlayerPrefs value for that index in place.
                        for (int i = 0; i < slideCount; i++)
                        {
                            if (serverResponse["slide_" + i] != null)
                            {
                                // Stored as a full URL: the fixed beamslides folder plus the file
                                // name from the response.
                                PlayerPrefs.SetString("slide_" + i, 
                                    "https://www.game-portal.example/gameclient/clientdata/" + 
                                    "beamslides/" + serverResponse["slide_" + i]);
                            }
                            else { Debug.Log("Kon niet alle slides ophalen"); }
                        }

                        if (serverResponse["boozedrome"] != null)
                        {
                            PlayerPrefs.SetString("boozedrome",
                                    "https://www.game-portal.example/gameclient/clientdata/" +
                                    "boozedrome/" + serverResponse["boozedrome"]);
                        }
                        
                        // Stores the fields just filled from the response and sets
                        // ServerSettingsFinished before the UI advances.
                        UseLocalSettings();
                        gameObject.GetComponent<LoginUIScript>().SetLogintoSceneID();

                        break;
                    }
                    else
                    {                       
                        Debug.LogError("Could not load settings from server");                        
                    }
                }
            }

            if (attempt < retries)
            {
                // The countdown shows attempts left, so attempt 0 of 10 shows 10.
                LoadingText.loadingText = "Waiting for Server Settings " + (retries - attempt);
                yield return new WaitForSeconds(retryInterval);
            }
            
            // After the last failed attempt the user is told and the coroutine ends with
            // ServerSettingsFinished still false.
            if (attempt == retries)
            {
                gameObject.GetComponent<LoginUIScript>().SetNotification(
                    "Connection Error, check your internet");
                yield break;
            }
        }
    }
}
