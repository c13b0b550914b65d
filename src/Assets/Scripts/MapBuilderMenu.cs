/*
 * Escape toggles the menu canvas. While the menu is shown, the map builder controller is disabled,
 * so Unity stops calling its Update and it ignores input; closing the menu enables it again.
 */
using UnityEngine;
using SimpleFileBrowser;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

public class MapBuilderMenu : MonoBehaviour
{
    [SerializeField] private GameObject menuCanvas;
    [SerializeField] private MapBuilderController mapBuilderController;


    private bool menuOn = false;

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // menuOn records whichever state Open or Close last set, so each Escape press switches
            // to the other one.
            if (menuOn)
            {
                Close();
            } else
            {
                Open();
            }
        }
    }

    public void Open()
    {
        menuCanvas.SetActive(true);
        mapBuilderController.enabled = false;
        menuOn = true;
    }

    public void Close()
    {
        menuCanvas.SetActive(false);
        mapBuilderController.enabled = true;
        menuOn = false;
    }

    public void BackToMenu()
    {
        SceneManager.LoadScene("Main Menu");
    }
}
