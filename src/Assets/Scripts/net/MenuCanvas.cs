/*
 * Drives the lobby menu: it copies the join code, fetches a map seed by owner and map ID from a
 * web endpoint into the game manager, edits the list of question packs and starts the game. The
 * pack list starts with one default entry. It is redrawn from scratch whenever the pack menu
 * opens, a pack is removed, or the add view is left.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using CalmeNoSDK;
using UnityEngine.Networking;

public class MenuCanvas : NetworkBehaviour
{
    [Header("References")]
    [SerializeField] private TMP_Text joinCodeText;

    [Space]
    [SerializeField] private GameObject questionPacksMenu;
    [SerializeField] private GameObject questionsDisplay;
    [SerializeField] private GameObject questionsAdd;
    [SerializeField] private TMP_InputField questionPackInput;

    [SerializeField] private GameObject p_questionPack;
    [SerializeField] private Transform questionPackContent;

    [Space]
    [SerializeField] private TMP_InputField nameInput;

    [SerializeField] private TMP_InputField mapinput;

    [Space]
    [SerializeField] private GaltedexGameManager gameManager;



    private List<string> questionPacks = new List<string>()
    {
        "calmeno/+*"
    };

    public void CopyJoinCode()
    {
        UniClipboard.SetText(joinCodeText.text);
    }

    public void SetMap()
    {
        StartCoroutine(SetMapWebRequest());
    }

    private IEnumerator SetMapWebRequest()
    {
        // Expects input of the form "owner/mapid", and the two parts become the form fields.
        string[] mapData = mapinput.text.Split("/");

        WWWForm form = new WWWForm();

        form.AddField("owner", mapData[0]);
        form.AddField("mapid", mapData[1]);

        using (UnityWebRequest www = UnityWebRequest.Post(KunfoglaloURLs.calmenoNet + "/kunfoglalo/gamedata/getseed.php", form))
        {
            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.Log(www.error);
                yield break;
            }

            // On success the response body becomes the game manager's map seed, and on failure the
            // previous seed stays.
            gameManager.MapSeed = www.downloadHandler.text;

        }
    }

    #region qs_pack
    public void ToggleQuestionpacksMenu()
    {
        questionPacksMenu.SetActive(!questionPacksMenu.activeSelf);

        // Packs are redrawn only when the menu opens, not when it closes.
        if (questionPacksMenu.activeSelf)
        {
            StartCoroutine(DisplayQuestionPacks());
        }
    }

    public void GoToAddQuestionPack()
    {
        questionsAdd.SetActive(true);
        questionsDisplay.SetActive(false);
    }

    public void BackToQuestionsDisplay()
    {
        questionsAdd.transform.Find("Search").GetComponent<TMP_InputField>().text = "";
        questionsDisplay.SetActive(true);
        questionsAdd.SetActive(false);

        StartCoroutine(DisplayQuestionPacks());
    }


    public void AddQuestionPack(string packName)
    {
        // Adding does not redraw and allows duplicates, and the new entry appears once
        // BackToQuestionsDisplay redraws the list.
        questionPacks.Add(packName);
    }

    public void RemoveQuestionPack(string packName)
    {
        // List.Remove drops only the first matching entry.
        questionPacks.Remove(packName);

        StartCoroutine(DisplayQuestionPacks());
    }


    private IEnumerator DisplayQuestionPacks()
    {
        foreach (Transform pack in questionPackContent)
        {
            Destroy(pack.gameObject);
        }

        // Destroy takes effect at the end of the frame. Waiting one frame keeps the old children
        // out of the childCount used below.
        yield return null;

        foreach (string pack in questionPacks)
        {
            RectTransform qsPack = Instantiate(p_questionPack).GetComponent<RectTransform>();
            qsPack.SetParent(questionPackContent);

            // childCount already includes this pack, so the first pack sits at y -70 and the
            // second at -140.
            qsPack.anchoredPosition = new Vector3(0, -(questionPackContent.childCount * 70), 0);
            qsPack.GetComponent<QuestionPackObject>().SetData(pack);
            qsPack.GetComponent<QuestionPackObject>().SetRemovable(true);
        }

    }
    #endregion

    public void StartGame()
    {
        gameManager.StartGame();
    }

    public string[] GetQuestionPacks()
    {
        // Returns a new array, so callers cannot change the stored list through it.
        return questionPacks.ToArray();
    }
}
