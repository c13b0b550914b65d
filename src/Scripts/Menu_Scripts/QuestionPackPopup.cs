/*
 * Popup that creates a question pack on the server under the typed name. On success it stores the
 * server's reply in the shared quiz-maker data and loads the QuizMaker scene.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using TMPro;
using System.Collections;

public class QuestionPackPopup : PopUp
{
    [SerializeField] private Login login;
    [SerializeField] private QuizMakerData quizMakerData;
    [SerializeField] private TMP_InputField packNameInput;

    public void CreateQuestionPack()
    {
        StartCoroutine(CreateQuestionPackWebRequest());
    }

    private IEnumerator CreateQuestionPackWebRequest()
    {
        WWWForm form = new WWWForm();
        form.AddField("username", login.username);
        form.AddField("key", login.loginKey);
        form.AddField("packid", packNameInput.text);
        using (UnityWebRequest www = UnityWebRequest.Post(KunfoglaloURLs.calmenoNet + "/kunfoglalo/gamedata/quizmaker/create_question_pack.php", form))
        {
            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                UnityEngine.Debug.Log(www.error);
                yield break;
            }
            else
            {
                UnityEngine.Debug.Log(www.downloadHandler.text);

                if (www.downloadHandler.text == "ERROR")
                    yield break;
            }

            // The name kept here is the server's reply, not the typed text, so whatever name the
            // server returns is the one the QuizMaker scene receives.
            quizMakerData.packName = www.downloadHandler.text;
            SceneManager.LoadScene("QuizMaker");
        }
    }
}
