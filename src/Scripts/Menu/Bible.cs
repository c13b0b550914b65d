/*
 * Shows or hides a message panel. Each time the panel becomes visible, it posts the logged-in
 * username to a server page and fills the title and body from the reply, which has two
 * pipe-separated fields.
 */
using UnityEngine;
using UnityEngine.Networking;
using TMPro;
using System;
using System.Collections;

public class Bible : MonoBehaviour
{
    [SerializeField] private GameObject messageDisplay;
    [SerializeField] private TMP_Text title;
    [SerializeField] private TMP_Text body;
    [SerializeField] private TMP_Text footer;

    [SerializeField] private Login login;

    public void ToggleBible()
    {
        messageDisplay.SetActive(!messageDisplay.activeSelf);

        // The request starts only when the panel opens; closing it just hides the panel.
        if (messageDisplay.activeSelf)
            StartCoroutine(RequestVerse());
    }

    private IEnumerator RequestVerse()
    {
        // The footer is rewritten on every opening with today's local date, formatted as year,
        // month and day separated by dots.
        footer.text = "Címzett: Te\nDátum: " + DateTime.Today.ToString("yyyy. MM. dd.");

        WWWForm form = new WWWForm();
        form.AddField("username", login.username);
        using (UnityWebRequest www = UnityWebRequest.Post(KunfoglaloURLs.calmenoNet + "/bible/requestbible.php", form))
        {
            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.Log(www.error);
                yield break;
            }

            // For a reply like "A|B", the title gets A and the body gets B; any text after a
            // second pipe is ignored.
            string[] verse = www.downloadHandler.text.Split('|');
            title.text = verse[0];
            body.text = verse[1];
        }
    }
}
