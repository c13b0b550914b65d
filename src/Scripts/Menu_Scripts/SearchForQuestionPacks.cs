/*
 * Live pack search on an input field. Each keystroke restarts a half-second timer and cancels any
 * running search, so a request goes out only after typing pauses. The semicolon-separated reply
 * replaces the listed entries with one prefab per name, stacked downward, or shows a no-result
 * object.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using TMPro;

[RequireComponent(typeof(TMP_InputField))]
public class SearchForQuestionPacks : MonoBehaviour
{
    [SerializeField] private Transform packsContent;
    [SerializeField] private GameObject p_packObject;
    [SerializeField] private GameObject noResultObject;

    private TMP_InputField searchBar;
    private int lastLetterTime = 0;

    private void Start()
    {
        searchBar = GetComponent<TMP_InputField>();
    }

    public void LetterTyped()
    {
        lastLetterTime = 0;
        // CancelInvoke drops a pending StartSearch and StopAllCoroutines ends a running request or
        // display, so quickly typing "abc" sends one request, for "abc".
        CancelInvoke();
        StopAllCoroutines();
        Invoke("StartSearch", .5f);
    }

    void StartSearch()
    {
        StartCoroutine(SearchForQuestionPack());
    }

    private IEnumerator SearchForQuestionPack()
    {
        WWWForm form = new WWWForm();
        form.AddField("expression", searchBar.text);
        using (UnityWebRequest www = UnityWebRequest.Post(KunfoglaloURLs.calmenoNet + "/kunfoglalo/quizbase/php/search_request.php", form))
        {
            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError(www.error);
            }
            else
            {
                // An empty reply becomes null, so the no-result object is shown instead of one
                // blank entry from splitting an empty string.
                string[] packNames = www.downloadHandler.text.Length > 0 ? www.downloadHandler.text.Split(';') : null;

                StartCoroutine(DisplayPacks(packNames));
            }
        }
    }

    private IEnumerator DisplayPacks(string[] packs)
    {
        DestroyAllPacks();
        // Destroy takes effect at the end of the frame, so waiting one frame lets childCount below
        // count only the new entries.
        yield return null;
        if (packs == null)
        {
            noResultObject.SetActive(true);
        }
        else
        {
            foreach (string pack in packs)
            {
                RectTransform packObject = Instantiate(p_packObject).GetComponent<RectTransform>();
                packObject.SetParent(packsContent);
                // After parenting, childCount includes this entry, so the first entry sits at y
                // -70 and the second at -140.
                packObject.anchoredPosition = new Vector3(0, -packsContent.childCount * 70, 0);
                packObject.GetComponent<QuestionPackObject>().SetData(pack);
            }
        }
    }

    private void DestroyAllPacks()
    {
        foreach (Transform go in packsContent)
        {
            Destroy(go.gameObject);
        }
        noResultObject.SetActive(false);
    }
}
