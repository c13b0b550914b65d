/*
 * Downloads a quiz image by posting its URL as a form field to a fixed server endpoint, then shows
 * the returned bytes as a sprite on the given UI Image. PrintImage starts the coroutine, which
 * waits for the request and passes the bytes to LoadImage; a failed request is only logged and
 * leaves the image unchanged.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class QuestionImageLoader : MonoBehaviour
{
    public void PrintImage(string url, Image image)
    {
        StartCoroutine(DownloadImage(url, image));
    }
    
    IEnumerator DownloadImage(string url, Image image)
    {
        var formData = new WWWForm();
        formData.AddField("url", url);
        using (UnityWebRequest www = UnityWebRequest.Post(KunfoglaloURLs.calmenoNet + "/kunfoglalo/gamedata/quizmaker/get_public_img.php", formData))
        {
            yield return www.SendWebRequest();
            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError(www.error);
                yield break;
            }
            else
            {
                byte[] imgData = www.downloadHandler.data;
                LoadImage(imgData, image);
            }
        }
    }

    private void LoadImage(byte[] imgData, Image image)
    {
        // The 2x2 size is a placeholder, because Texture2D.LoadImage resizes the texture to the
        // decoded image's own dimensions.
        Texture2D texture = new Texture2D(2, 2);
        texture.LoadImage(imgData);

        Rect rect = new Rect(0, 0, texture.width, texture.height);

        Sprite sprite = Sprite.Create(texture, rect, new Vector2 (0.5f, 0.5f));
        image.sprite = sprite;
    }

}
