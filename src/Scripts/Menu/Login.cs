/*
 * Holds the player's login state and keeps a single instance of itself across scene loads. On
 * start it destroys other objects tagged Login, tries an automatic login with a saved key, and
 * marks itself to survive scene changes. A password login that the server accepts returns a key,
 * which is kept in memory and saved through SaveSystem for the next start. Logout clears the state
 * and a file under the persistent data path, then returns to the menu.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;
using UnityEngine.UI;
using System.IO;

public class Login : MonoBehaviour
{
    /// <summary>
    /// The menu popups read username and loginKey and send them with their requests; Logout resets
    /// both to empty strings.
    /// </summary>
    public string username;
    public string loginKey;
    public int level;
    public int xp;

    [Space()]
    [Header("References")]
    [SerializeField] private TMP_Text usernameText;
    [SerializeField] private GameObject loginErrorPopup;
    [SerializeField] private MainMenu menu;
    [SerializeField] private Button mapBuilderButton;

    private void Start()
    {
        // Each other object tagged Login is destroyed, so the instance running Start wins over one
        // carried over from an earlier scene.
        RemoveLoginDuplicates();
        LoginWithKey();
        DontDestroyOnLoad(gameObject);
    }

    private void RemoveLoginDuplicates()
    {
        GameObject[] menus = GameObject.FindGameObjectsWithTag("Login");
        foreach (GameObject m in menus)
        {
            if (m != gameObject)
            {
                Destroy(m);
            }
        }
    }

    #region Login

    public void LoginWithPassword(string username, string password)
    {
        StartCoroutine(LoginWithPasswordWebRequest(username, password));
    }

    private IEnumerator LoginWithPasswordWebRequest(string username, string password)
    {
        WWWForm form = new WWWForm();
        form.AddField("username", username);
        form.AddField("password", password);
        using (UnityWebRequest www = UnityWebRequest.Post(KunfoglaloURLs.calmenoNet + "/kunfoglalo/gamedata/loginwithpassword.php", form))
        {
            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                UnityEngine.Debug.Log(www.error);
                yield break;
            }

            // A rejected password login is signalled by the literal reply ERROR; only that case
            // shows the first child of the error popup.
            if (www.downloadHandler.text == "ERROR")
            {
                loginErrorPopup.transform.GetChild(0).gameObject.SetActive(true);
            }
            else
            {
                this.username = username;
                // The reply body itself is the key, and it is saved for later automatic logins.
                loginKey = www.downloadHandler.text;
                usernameText.text = username;
                menu.BackToMenu();
                SaveSystem.Save(new LoginSettingsFile(username, loginKey));
            }
        }
    }
    #endregion

    #region Autologin
    private void LoginWithKey()
    {
        LoginSettingsFile settings = SaveSystem.LoadLoginSettings();

        // Only a non-empty saved username triggers the key request.
        if (settings.username != "")
        {
            StartCoroutine(LoginWithKeyWebRequest(settings.username, settings.loginKey));
        }
    }

    private IEnumerator LoginWithKeyWebRequest(string username, string key)
    {
        WWWForm form = new WWWForm();
        form.AddField("username", username);
        form.AddField("key", key);
        using (UnityWebRequest www = UnityWebRequest.Post(KunfoglaloURLs.calmenoNet + "/kunfoglalo/gamedata/loginwithkey.php", form))
        {
            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                UnityEngine.Debug.Log(www.error);
                yield break;
            }

            // A reply of ERROR leaves the username, key and label unchanged.
            if (www.downloadHandler.text != "ERROR")
            {
                this.username = username;
                loginKey = key;
                usernameText.text = username;
            }
        }
    }
    #endregion

    public void Logout()
    {
        try
        {
            // Any exception from the delete is caught and logged, and the reset below still runs.
            File.Delete(Application.persistentDataPath + "/lib");
        }
        catch
        {
            UnityEngine.Debug.Log("Not logged in");
        }

        username = "";
        loginKey = "";
        usernameText.text = "Guest";
        mapBuilderButton.interactable = false;
        menu.BackToMenu();
    }
}
