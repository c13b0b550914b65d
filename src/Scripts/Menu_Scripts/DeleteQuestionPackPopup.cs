/*
 * Confirmation popup for deleting a question pack. Open(id) stores the id and shows the popup, and
 * ConfirmDelete posts the deletion, then reloads the quiz-maker pack list and closes.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;

public class DeleteQuestionPackPopup : PopUp
{
    [SerializeField] private Login login;
    [SerializeField] private QuizMakerMenu quizMakerMenu;

    public string targetID;

    public void Open(string id)
    {
        targetID = id;
        Open();
    }

    public void ConfirmDelete()
    {
        StartCoroutine(DeleteQuestionPackWebRequest());
    }

    private IEnumerator DeleteQuestionPackWebRequest()
    {
        WWWForm form = new WWWForm();
        form.AddField("username", login.username);
        form.AddField("key", login.loginKey);
        // Only the part after the first slash is sent, so an id such as "owner/pack" sends "pack".
        // An id with no slash makes this index throw.
        form.AddField("mapname", targetID.Split('/')[1]);
        using (UnityWebRequest www = UnityWebRequest.Post(KunfoglaloURLs.calmenoNet + "/kunfoglalo/gamedata/quizmaker/delete_question_pack.php", form))
        {
            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError(www.error);
                yield break;
            }

            quizMakerMenu.LoadQuestionPacks();
            Close();
        }
    }
}
