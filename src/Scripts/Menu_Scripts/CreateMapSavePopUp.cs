/*
 * Popup that asks the server to create a map under the typed name for the logged-in user. When the
 * server accepts, it records the name in the shared map-builder data and opens the Map Builder
 * scene.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using TMPro;
using System.Collections;

public class CreateMapSavePopUp : PopUp
{
    [SerializeField] private Login login;
    [SerializeField] private MapBuilderData mapBuilderData;
    [SerializeField] private TMP_InputField newMapNameInput;

    public void CreateMap()
    {
        StartCoroutine(CreateMapWebRequest());
    }

    private IEnumerator CreateMapWebRequest()
    {
        WWWForm form = new WWWForm();
        form.AddField("username", login.username);
        form.AddField("key", login.loginKey);
        form.AddField("mapid", newMapNameInput.text);
        // A fixed initial map value is sent with every new map.
        form.AddField("value", "1;0;0&70;70;0;6.36;-2.17");
        using (UnityWebRequest www = UnityWebRequest.Post(KunfoglaloURLs.calmenoNet + "/kunfoglalo/gamedata/createmap.php", form))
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

                // The server signals refusal with the literal reply ERROR; the popup then stays
                // open and no scene loads.
                if (www.downloadHandler.text == "ERROR")
                    yield break;
            }

            mapBuilderData.mapName = newMapNameInput.text;
            SceneManager.LoadScene("Map Builder");
        }
    }
}
