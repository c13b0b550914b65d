/*
 * Lists the user's question packs each time the quiz maker panel becomes active. Existing rows are
 * destroyed, the pack list is requested with the login username and key, and the '|'-separated
 * reply becomes one QuizMakerQuestionPack row per pack. Every row gets the same delete popup. A
 * reply of "ERROR", an empty reply or a failed request leaves the list empty.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class QuizMakerMenu : MonoBehaviour
{
    [SerializeField] private Login login;

    [Space]
    [SerializeField] private Transform packParent;
    [SerializeField] private GameObject p_questionPack;

    [Space]
    [SerializeField] private DeleteQuestionPackPopup deleteQuestionPackPopup;

    private void OnEnable()
    {
        // Running on every enable means a pack deleted or created elsewhere shows up the next time
        // the panel opens.
        LoadQuestionPacks();
    }

    public void LoadQuestionPacks()
    {
        ClearPackParent();
        StartCoroutine(LoadQuestionPacksWebRequest());
    }

    // Prepare to load for retrieving data.
    private void ClearPackParent()
    {
        // Children are collected first and destroyed in a second pass, rather than being destroyed
        // while the transform is enumerated.
        List<Transform> children = new List<Transform>();

        foreach (Transform child in packParent)
        {
            children.Add(child);
        }

        foreach (var child in children)
        {
            Destroy(child.gameObject);
        }
    }

    private IEnumerator LoadQuestionPacksWebRequest()
    {
        WWWForm form = new WWWForm();
        form.AddField("username", login.username);
        form.AddField("key", login.loginKey);

        using UnityWebRequest www = UnityWebRequest.Post(KunfoglaloURLs.calmenoNet + "/kunfoglalo/gamedata/quizmaker/get_question_packs", form);
        yield return www.SendWebRequest();

        if (www.result != UnityWebRequest.Result.Success)
        {
            Debug.LogError(www.error);
            yield break;
        }

        if (www.downloadHandler.text != "ERROR")
        {
            DisplayQuestionPacks(www.downloadHandler.text.Split('|'));
        }
    }

    private void DisplayQuestionPacks(string[] packData)
    {
        // Splitting an empty reply gives one empty string; this check stops that from becoming a
        // blank row.
        if (packData.Length == 1 && string.IsNullOrEmpty(packData[0]))
            return;

        foreach (var pack in packData)
        {
            GameObject instPack = Instantiate(p_questionPack);
            instPack.GetComponent<RectTransform>().SetParent(packParent);
            // The offset uses childCount after parenting, so rows sit 115 units apart, the first
            // at -115 and the second at -230.
            instPack.GetComponent<RectTransform>().anchoredPosition = new Vector3(0, -115 * packParent.childCount, 0);
            // Each row receives its raw pack string and parses it itself.
            instPack.GetComponent<QuizMakerQuestionPack>().SetData(pack, deleteQuestionPackPopup);
        }
    }
}
