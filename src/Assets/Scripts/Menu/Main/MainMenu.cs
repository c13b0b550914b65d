/*
 * Drives the main menu by switching panel GameObjects on and off, and talks to the game server for
 * profile data, public matchmaking and the user's map list. Each request posts the username and
 * key held by the Login component. Matchmaking and private-game choices go to the next scene
 * through NetworkJoinData before the Multiplayer scene loads. The map builder panel is rebuilt
 * each time it opens, with one MapSave row per map the server returns.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MainMenu : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private Canvas canvas;

    [SerializeField] private GameObject main;
    [SerializeField] private GameObject play;
    [SerializeField] private GameObject publicgame;
    [SerializeField] private GameObject privategame;
    [SerializeField] private GameObject singleplayer;
    [SerializeField] private GameObject create;
    [SerializeField] private GameObject mapbuilder;
    [SerializeField] private GameObject quizmaker;
    [SerializeField] private GameObject login;
    [SerializeField] private GameObject profile;

    [Space]
    [SerializeField] private TMP_InputField joinCodeInput;

    [Space]
    [SerializeField] private Transform mapSaveContent;
    [SerializeField] private GameObject p_mapSave;

    [Space]
    [SerializeField] private TMP_InputField usernameinput;
    [SerializeField] private TMP_InputField passwordinput;

    [Space]
    [SerializeField] private TMP_Text levelText;
    [SerializeField] private TMP_Text xpText;
    [SerializeField] private Slider xpSlider;
    [SerializeField] private TMP_Text profileUsername;

    [Space]
    [Header("Audio Settings")]
    [SerializeField] private AudioMixer mixer;
    [SerializeField] private Slider musicSlider;
    [SerializeField] private TMP_InputField musicInputField;

    [Space]
    [Header("Variables")]
    [SerializeField] private NetworkJoinData networkJoinData;
    [SerializeField] private Login loginScript;

    // Play menu buttons
    public void Play()
    {
        main.SetActive(false);
        play.SetActive(true);
    }
    
    public void Singleplayer()
    {
        main.SetActive(false);
        singleplayer.SetActive(true);
    }

    public void PublicGame()
    {
        play.SetActive(false);
        publicgame.SetActive(true);

        // Opening the public panel starts queueing straight away.
        SearchForMatch();
    }

    public void PrivateGame()
    {
        play.SetActive(false);
        privategame.SetActive(true);
    }

    public void ExitGame()
    {
        Application.Quit();
    }

    // Shared button
    public void BackToPlay()
    {
        play.SetActive(true);
        privategame.SetActive(false);
        publicgame.SetActive(false);
    }

    // Create menu buttons
    public void Create()
    {
        main.SetActive(false);
        create.SetActive(true);
    }

    public void QuizMaker()
    {
        create.SetActive(false);
        quizmaker.SetActive(true);
    }

    public void MapBuilder()
    {
        create.SetActive(false);
        mapbuilder.SetActive(true);
        LoadMaps();
    }

    // Shared button
    public void BackToCreate()
    {
        mapbuilder.SetActive(false);
        quizmaker.SetActive(false);
        create.SetActive(true);
    }

    // Profile button
    public void Profile()
    {
        main.SetActive(false);

        // An empty username means nobody is logged in, so the login panel is shown instead of the
        // profile.
        if (string.IsNullOrEmpty(loginScript.username))
        {
            login.SetActive(true);
            return;
        } else
        {
            // The coroutine fills the profile fields once the reply arrives; the panel is shown at
            // once and keeps its earlier values until then.
            StartCoroutine(LoadProfileWebRequest());
            profile.SetActive(true);
        }
    }

    public void BackToMenu()
    {
        // Only the first-level panels are closed here; publicgame, privategame, mapbuilder and
        // quizmaker keep their state.
        main.SetActive(true);

        play.SetActive(false);
        singleplayer.SetActive(false);
        create.SetActive(false);

        login.SetActive(false);
        profile.SetActive(false);
    }

    public void RequestLogin()
    {
        string username = usernameinput.text;
        string password = passwordinput.text;

        // Looks up the Login component by tag rather than using the serialized loginScript field.
        GameObject.FindGameObjectWithTag("Login").GetComponent<Login>().LoginWithPassword(username, password);
    }
    

    private System.Collections.IEnumerator LoadProfileWebRequest()
    {
        profileUsername.text = loginScript.username;

        WWWForm form = new WWWForm();
        form.AddField("username", loginScript.username);
        form.AddField("loginkey", loginScript.loginKey);

        using UnityWebRequest www = UnityWebRequest.Post(KunfoglaloURLs.calmenoNet + "/kunfoglalo/gamedata/loadprofile.php", form);
        yield return www.SendWebRequest();

        if (www.result != UnityWebRequest.Result.Success)
        {
            Debug.Log(www.error);
            yield break;
        }

        // The reply holds the level, then the XP, separated by semicolons; for example, "4;37"
        // shows level 4, the text "37/100" and a slider value of 37.
        string[] words = www.downloadHandler.text.Split(';');

        levelText.text = words[0];
        xpText.text = words[1] + "/100";
        xpSlider.value = int.Parse(words[1]);
    }

    public void SearchForMatch()
    {
        StartCoroutine(SearchForMatchWebRequest());
    }
    
    private System.Collections.IEnumerator SearchForMatchWebRequest()
    {
        WWWForm form = new WWWForm();
        form.AddField("username", loginScript.username);
        form.AddField("key", loginScript.loginKey);

        using UnityWebRequest www = UnityWebRequest.Post(KunfoglaloURLs.calmenoNet + "/kunfoglalo/gamedata/joinqueue.php", form);
        yield return www.SendWebRequest();

        if (www.result != UnityWebRequest.Result.Success)
        {
            Debug.Log(www.error);
            yield break;
        }

        // "NONE" means no public game is waiting, so this client hosts; any other reply is the
        // join code of a waiting game.
        if (www.downloadHandler.text == "NONE") HostPublicGame();
        else JoinPublicGame(www.downloadHandler.text);
    }

    private void HostPublicGame()
    {
        // The public flag is set on both paths; hosting leaves the stored code unchanged.
        networkJoinData.isPublicQueue = true;
        SceneManager.LoadScene("Multiplayer");
    }

    private void JoinPublicGame(string code)
    {
        networkJoinData.isPublicQueue = true;
        networkJoinData.code = code;
        SceneManager.LoadScene("Multiplayer");
    }

    // Private game buttons
    public void HostMultiplayer()
    {
        // An empty code tells the Multiplayer scene to host, while JoinMultiplayer stores the
        // typed code.
        networkJoinData.code = "";
        SceneManager.LoadScene("Multiplayer");
    }

    public void JoinMultiplayer()
    {
        // Empty input is ignored and no scene is loaded.
        if (joinCodeInput.text == "") return;

        networkJoinData.code = joinCodeInput.text;
        SceneManager.LoadScene("Multiplayer");
    }

    // Singleplayer
    public void GoToSubject(GameObject subject)
    {
        singleplayer.SetActive(false);
        subject.SetActive(true);
    }

    public void BackToSingleplayer(GameObject subject)
    {
        subject.SetActive(false);
        singleplayer.SetActive(true);
    }

    public void GoToMap(string mapName)
    {
        // Map names passed in here are used directly as scene names.
        SceneManager.LoadScene(mapName);
    }

    private void LoadMaps()
    {
        StartCoroutine(LoadMapsWebRequest());
    }
    
    private System.Collections.IEnumerator LoadMapsWebRequest()
    {
        // Removes the old rows so that reopening the panel does not stack duplicates.
        foreach (Transform mapSave in mapSaveContent) {
            Destroy(mapSave.gameObject);
        }

        WWWForm form = new WWWForm();
        form.AddField("username", loginScript.username);
        form.AddField("key", loginScript.loginKey);

        using UnityWebRequest www = UnityWebRequest.Post(KunfoglaloURLs.calmenoNet + "/kunfoglalo/gamedata/getmaps.php", form);
        yield return www.SendWebRequest();

        if (www.result != UnityWebRequest.Result.Success)
        {
            Debug.Log(www.error);
            yield break;
        }

        // An empty reply means the user has no maps; without this check, Split would return one
        // empty entry and add a blank row.
        if (www.downloadHandler.text == "") yield break;
        // Maps are separated by "||" and fields by ";"; only the first field, the map id, is used.
        string[] maps = www.downloadHandler.text.Split("||");

        foreach (var map in maps) {
            string[] mapData = map.Split(";");

            // Rows stack downward 125 units apart, starting at -100; the third row, with
            // childCount 2, lands at -350.
            float position = -100 - (mapSaveContent.childCount * 125);
            RectTransform rt = Instantiate(p_mapSave).GetComponent<RectTransform>();
            // Scaled by the canvas scale factor before SetParent, which by default keeps the world
            // scale.
            rt.transform.localScale *= canvas.scaleFactor;
            rt.SetParent(mapSaveContent);
            rt.anchoredPosition = new Vector3(0, position, 0);
            rt.GetComponent<MapSave>().ID = mapData[0];
        }
    }
}
