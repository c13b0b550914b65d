/*
 * Provides server-side admin panel actions: ending the session for everyone and adding or removing
 * question entries for the current game. EndServer tells every client to shut down and return to
 * the Loading scene, then does the same itself. AddQuestion and RemoveQuestion each start a
 * coroutine that posts the question ID, the game ID from gameId_text and a mode to the same
 * endpoint. They change the questions list only when the response body is exactly Success.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using Unity.Netcode;
using UnityEngine.SceneManagement;

public class AdminCanvasController : NetworkBehaviour
{
    [SerializeField]
    private MapGenerator mapGenerator;

    [SerializeField]
    private TMP_InputField maxRounds_if, seed_if;

    [Space(10)]
    [SerializeField]
    private TMP_InputField questionid_if;
    [SerializeField]
    private TMP_Text gameId_text;
    [SerializeField]
    private GameObject p_questionPack;
    [SerializeField]
    private Transform questionsContent;

    public void SaveChanges()
    {
        if (!IsServer)
        {
            return;
        }
    }

    public void EndServer()
    {
        if (!IsServer)
        {
            return;
        }

        // The RPC goes out before Shutdown, while the network session can still send it.
        EndServerClientRpc();

        NetworkManager.Singleton.Shutdown();
        // GameObject.Find matches by name, so this relies on the manager object being named
        // NetworkManager.
        Destroy(GameObject.Find("NetworkManager"));

        SceneManager.LoadScene("Loading");
    }

    [ClientRpc]
    private void EndServerClientRpc()
    {
        NetworkManager.Singleton.Shutdown();
        Destroy(GameObject.Find("NetworkManager"));

        SceneManager.LoadScene("Loading");
    }

    public void AddQuestion()
    {
        StartCoroutine(AddQuestionWebrequest());
    }

    private IEnumerator AddQuestionWebrequest()
    {
        WWWForm form = new WWWForm();
        form.AddField("QuestionID", questionid_if.text);
        form.AddField("GameID", gameId_text.text);
        form.AddField("Mode", "Add");

        using (UnityWebRequest www = UnityWebRequest.Post("https://www.boardgame-host.example/gamedata/changequestion", form))
        {
            yield return www.SendWebRequest();

            // Connection and HTTP errors only log a warning, and the list and input field stay
            // unchanged.
            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogWarning(www.error);
            }
            else
            {
                if (www.downloadHandler.text == "Success")
                {
                    GameObject questionpack = Instantiate(p_questionPack);
                    questionpack.transform.SetParent(questionsContent);
                    // The new entry is already a child, so the previous last entry is at
                    // childCount - 2 and the new one goes 70 units below it. With entries at 0 and
                    // -70, the third lands at -140; the first entry sits at 0.
                    questionpack.GetComponent<RectTransform>().anchoredPosition = new Vector3(0f, questionsContent.childCount > 1 ? questionsContent.GetChild(questionsContent.childCount - 2).GetComponent<RectTransform>().anchoredPosition.y - 70 : 0f, 0f);

                    questionpack.transform.Find("Text").GetComponent<TMP_Text>().text = questionid_if.text;
                    questionid_if.text = "";
                }
                else
                {
                    // Any body other than Success is logged as is, and no entry is added.
                    Debug.Log(www.downloadHandler.text);
                }
            }
        }
    }

    public void RemoveQuestion(TMP_Text questionText)
    {
        StartCoroutine(RemoveQuestionWebrequest(questionText));
    }

    private IEnumerator RemoveQuestionWebrequest(TMP_Text questionText)
    {
        WWWForm form = new WWWForm();
        form.AddField("QuestionID", questionText.text);
        form.AddField("GameID", gameId_text.text);
        form.AddField("Mode", "Remove");

        using (UnityWebRequest www = UnityWebRequest.Post("https://www.boardgame-host.example/gamedata/changequestion", form))
        {
            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogWarning(www.error);
            }
            else
            {
                if (www.downloadHandler.text == "Success")
                {
                    // The label's parent is the whole entry built by AddQuestion, whose child Text
                    // holds the ID.
                    Destroy(questionText.transform.parent.gameObject);
                }
                else
                {
                    Debug.Log(www.downloadHandler.text);
                }
            }
        }
    }
}
