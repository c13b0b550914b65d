/*
 * Popup that deletes targetSave's map on the server with the user's name and key, then closes and
 * calls the menu's MapBuilder.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections;

public class DeleteMapSavePopUp : PopUp
{
    /// <summary>
    /// Must be set before DeleteQuestionPack runs; its ID is sent as the map id.
    /// </summary>
    public MapSave targetSave;

    [Space()]
    [Header("References")]
    [SerializeField] private Login login;
    [SerializeField] private MainMenu menu;

    public void DeleteQuestionPack()
    {
        StartCoroutine(DeleteMapWebRequest());
    }

    private IEnumerator DeleteMapWebRequest()
    {
        WWWForm form = new WWWForm();
        form.AddField("username", login.username);
        form.AddField("key", login.loginKey);
        form.AddField("mapid", targetSave.ID);
        using (UnityWebRequest www = UnityWebRequest.Post(KunfoglaloURLs.calmenoNet + "/kunfoglalo/gamedata/deletemap.php", form))
        {
            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.Log(www.error);
                yield break;
            }
            else
            {
                Debug.Log(www.downloadHandler.text);
            }
        }

        // Reached after any completed transfer, even when the reply reports an error; a network
        // failure skips it and leaves the popup open.
        Close();
        menu.MapBuilder();
    }
}
