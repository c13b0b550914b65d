/*
 * Carries the chosen pack name across scene loads and loads that pack's questions into the editor.
 * Start keeps a single instance: it destroys every other object tagged QuizMakerData before
 * marking itself DontDestroyOnLoad. LoadQuestionData posts the login's username and key, then
 * passes the response text to QuizMaker.LoadQuestionData; a failed request is only logged.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

public class QuizMakerData : MonoBehaviour
{
    public string packName;

    void Start()
    {
        foreach (GameObject instance in GameObject.FindGameObjectsWithTag("QuizMakerData")) {
            if (instance != gameObject) Destroy(instance);
        }

        DontDestroyOnLoad(gameObject);
    }

    public void LoadQuestionData(QuizMaker quizMaker)
    {
        StartCoroutine(LoadQuestionDataWebRequest(quizMaker));
    }

    private IEnumerator LoadQuestionDataWebRequest(QuizMaker quizMaker)
    {
        Login login = GameObject.FindGameObjectWithTag("Login").GetComponent<Login>();

        WWWForm form = new WWWForm();
        form.AddField("username", login.username);
        form.AddField("key", login.loginKey);
        // Only the part after the first '/' is sent, so "a/Pack" sends "Pack". A name with no '/'
        // throws an IndexOutOfRangeException.
        form.AddField("packname", packName.Split('/')[1]);

        using UnityWebRequest www = UnityWebRequest.Post(KunfoglaloURLs.calmenoNet + "/kunfoglalo/gamedata/quizmaker/load_question_pack.php", form);
        yield return www.SendWebRequest();

        if (www.result != UnityWebRequest.Result.Success)
        {
            Debug.LogError(www.error);
            yield break;
        }

        quizMaker.LoadQuestionData(www.downloadHandler.text);
    }
}
