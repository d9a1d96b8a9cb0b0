/*
 * Signs the player in through a browser page in two phases that share currentTime and apiToken.
 * Authenticate first posts a SHA-256 digest of the Unix time, the device identifier and a random
 * number to requestToken, and keeps the token that comes back. It then opens the auth page for
 * that token in the system browser and polls checkToken with the same time and token until the
 * server reports success or the polls run out. On success the username and id go to PlayerPrefs
 * and to Photon's nickname and AuthValues, and LoginUIScript, which must sit on the same
 * GameObject, moves on to world selection.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using SimpleJSON;
using System.Security.Cryptography;
using System.Text;
using System.Runtime.InteropServices;
using Photon;
using Photon.Pun;
using Photon.Realtime;

public class SceneAuthentication : MonoBehaviour
{
    /// <summary>
    /// The token request makes retries + 1 attempts and the check phase makes retries polls; with
    /// 10, that is 11 requests and 10 polls.
    /// </summary>
    public int retries = 10;
    /// <summary>
    /// Seconds waited between attempts in both phases; the token phase skips the wait after its
    /// last attempt, the check phase does not.
    /// </summary>
    public int retryDelay = 2;
    /// <summary>
    /// Unix seconds taken once per Authenticate run and sent as c both in the token request and in
    /// every token check, so the server sees the same value in both.
    /// </summary>
    private int currentTime;
    /// <summary>
    /// Filled from data when requestToken answers result 0; both the browser URL and each check
    /// post carry it.
    /// </summary>
    private string apiToken = "";

    private const int UOI_USER_SID = 4;

    [DllImport("user32.dll")]
    private static extern bool GetUserObjectInformation(
        System.IntPtr hObj, int nIndex, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)]
        byte[] pvInfo, int nLength, out uint lpnLengthNeeded);

    [DllImport("user32.dll")]
    private static extern System.IntPtr GetThreadDesktop(int dwThreadId);

    [DllImport("kernel32.dll")]
    public static extern int GetCurrentThreadId();

    [DllImport("advapi32", CharSet = CharSet.Auto, SetLastError = true)]
    private static extern bool ConvertSidToStringSid(
        [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1, SizeParamIndex = 1)]
        byte[] pSID,
        out System.IntPtr ptrSid);

    /// <summary>
    /// Authenticate only runs as a coroutine, because calling an iterator method directly just
    /// returns an enumerator without executing its body. Each call starts an independent run, and
    /// concurrent runs share currentTime and apiToken.
    /// </summary>
    public void AuthenticateSceneID ()
    {
        StartCoroutine (Authenticate ());
    }

    public IEnumerator Authenticate()
    {

        gameObject.GetComponent<LoginUIScript>().SetLoading();

        LoadingText.loadingText = "Generating Client token";
        System.DateTime epoch = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
        // Whole seconds since the Unix epoch in UTC, truncated by the int cast.
        currentTime = (int)(System.DateTime.UtcNow - epoch).TotalSeconds;
        byte[] randomBytes = new byte[4];
        using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
        {
            rng.GetBytes(randomBytes);
        }
        // Masking with int.MaxValue clears the sign bit, so the value lies in 0 to 2147483647;
        // bytes that read as -5 give 2147483643.
        int randomNr = System.BitConverter.ToInt32(randomBytes, 0) & int.MaxValue;

        // The three parts are joined as decimal text with no separator and then hashed, so this
        // request carries the hex digest rather than the device identifier itself.
        string hash = ComputeSha256Hash(currentTime + "" + SystemInfo.deviceUniqueIdentifier + randomNr);

        WWWForm form = new WWWForm();
        form.AddField("c", currentTime);
        form.AddField("p", hash);
        
        LoadingText.loadingText = "Requesting API Token";

        // i runs from 0 to retries inclusive. Only a parsed result of 0 breaks out with a token;
        // HTTP errors, unparsable bodies and non-zero results all fall through to the retry step
        // below.
        for (int i = 0; i <= retries; i++)
        {
            using (UnityWebRequest www = UnityWebRequest.Post("https://www.game-portal.example/api/requestToken.php", form))
            {
                yield return www.SendWebRequest();

                if (www.isNetworkError || www.isHttpError)
                {
                    Debug.Log("Error while retrieving token: " + www.error);
                }
                else
                {
                    JSONNode serverResponse = JSON.Parse(www.downloadHandler.text);
                    if (serverResponse != null)
                    {
                        string result = serverResponse["result"].Value;
                        string data = serverResponse["data"].Value;

                        if (result == "0")
                        {
                            // Each token replaces the last, so a second call on the same component
                            // sends only its own.
                            apiToken = data;
                            Debug.Log("API Token Received");
                            LoadingText.loadingText = "API Token received";
                            break;
                        }
                        else
                        {
                            Debug.LogError(result + " : " + data);
                        }
                    }
                    else
                    {
                        Debug.LogError("For some reason JSON shit was nullllll");
                    }
                }
            }
            Debug.Log("retry " + i + " out of " + retries);
            // There is no wait after the final attempt; the check below ends the coroutine with a
            // notification, so the browser phase is reached only through the break.
            if (i < retries)
            {
                LoadingText.loadingText = "Requesting API Token" + (retries - i);
                yield return new WaitForSeconds(retryDelay);
            }

            if (i == retries)
            {
                gameObject.GetComponent<LoginUIScript>().SetNotification("Connection Error, check your internet");
                yield break;
            }
        }

        LoadingText.loadingText = "Checking API Token";
        // The player signs in on this page in the system browser while the loop below polls for
        // the outcome.
        Application.OpenURL("https://www.game-portal.example/api/auth.php?token=" + apiToken);

        WWWForm form2 = new WWWForm();
        
        // Same c as the token request, but with the token itself as p instead of the client hash.
        form2.AddField("c", currentTime);
        form2.AddField("p", apiToken);

        // Result "0" means verified, "1" means still pending; either pending or an error keeps
        // polling, so the user has about retries * retryDelay seconds to log in. When time runs out
        // the user is told the server's last pending or failed answer, or else a connection error.
        string failure = "Connection Error, check your internet";
        for (int i = 0; i < retries; i++)
        {
            using (UnityWebRequest www = UnityWebRequest.Post("https://www.game-portal.example/api/checkToken.php", form2))
            {
                yield return www.SendWebRequest();

                if (www.isNetworkError || www.isHttpError)
                {
                    Debug.Log("Error while checking token: " + www.error);
                }
                else
                {
                    JSONNode serverResponse = JSON.Parse (www.downloadHandler.text);
                    if (serverResponse != null)
                    {
                        string result = serverResponse["result"].Value;
                        // Only result 0 carries username and id.
                        if (result == "0")
                        {
                            string username = serverResponse["username"].Value;
                            string userid = serverResponse["id"].Value;
                            PlayerPrefs.SetString("username", username);
                            PlayerPrefs.SetString("userID", userid);

                            gameObject.GetComponent<LoginUIScript>().SetChooseWorld();

                            Debug.Log("scneID Success: " + result + " " + username + " " + userid);
                            LoadingText.loadingText = "SceneID verification Succesfull, welcome " + username + "!";
                            PhotonNetwork.NickName = username;
                            // A fresh AuthenticationValues whose UserId is the server's account
                            // id, so Photon connections made afterwards carry that id.
                            PhotonNetwork.AuthValues = new AuthenticationValues();
                            PhotonNetwork.AuthValues.UserId = userid;
                            // Ends the coroutine so the failure notification after the loop is not
                            // shown.
                            yield break; ;
                        }
                        else if (result == "1")
                        {
                            string data = serverResponse["data"].Value;
                            Debug.Log("sceneID Pending: " + result + " : " + data);
                            LoadingText.loadingText = "SceneID verification pending";
                            failure = LoadingText.loadingText;
                        }
                        else
                        {
                            string data = serverResponse["data"].Value;
                            Debug.LogError("ERRRORROROR: " + result + " : " + data);
                            LoadingText.loadingText = "SceneID verification failed";
                            failure = LoadingText.loadingText;
                        }
                    }
                    else
                    {
                        Debug.LogError("For some reason JSON shit was nullllll");
                    }
                }
            }
            LoadingText.loadingText = "Checking API Token " + (retries - i);
            // Waits even after the last poll, so the failure notice appears retryDelay seconds
            // after the final answer.
            yield return new WaitForSeconds(retryDelay);
        }
        // Reached only when no poll returned 0.
        gameObject.GetComponent<LoginUIScript>().SetNotification(failure);
    }

    /// <summary>
    /// Returns the lowercase hex SHA-256 of the UTF-8 bytes of rawData: the 32 digest bytes become
    /// 64 characters.
    /// </summary>
    static string ComputeSha256Hash(string rawData)
    {
        // Create a SHA256   
        using (SHA256 sha256Hash = SHA256.Create())
        {
            // ComputeHash - returns byte array  
            byte[] bytes = sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(rawData));

            // Convert byte array to a string   
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < bytes.Length; i++)
            {
                // x2 pads each byte to two lowercase digits, so byte 10 becomes 0a and the length
                // stays fixed.
                builder.Append(bytes[i].ToString("x2"));
            }
            return builder.ToString();
        }
    }
}
