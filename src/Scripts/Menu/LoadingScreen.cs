/*
 * Loads the "Main Menu" scene asynchronously and shows its load progress as an image fill.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using UnityEngine.UI;

public class LoadingScreen : MonoBehaviour
{
    [SerializeField] private Image fillImage;

    // Start is called before the first frame update
    void Start()
    {
        StartCoroutine(LoadMainMenu());
    }

    IEnumerator LoadMainMenu()
    {
        AsyncOperation operation = SceneManager.LoadSceneAsync("Main Menu");

        while (!operation.isDone)
        {
            // Load progress stops at 0.9 until the scene activates, so dividing by 0.9 maps 0.45
            // to a half bar and 0.9 to a full bar.
            float progress = Mathf.Clamp01(operation.progress / .9f);

            fillImage.fillAmount = progress;

            yield return null;
        }
    }
}
