/*
 * Represents one question pack entry in a list. SetData must run first to give it the pack name
 * and the delete popup.
 */
using UnityEngine;
using TMPro;
using UnityEngine.SceneManagement;

public class QuizMakerQuestionPack : MonoBehaviour
{
    [SerializeField] TMP_Text idText;

    DeleteQuestionPackPopup deletePopup;

    string id;
    public void SetData(string packname, DeleteQuestionPackPopup deletePopup)
    {
        id = packname;
        idText.text = packname;
        this.deletePopup = deletePopup;
    }

    public void LoadQuesitonPack()
    {
        // Stores the pack name on the tagged QuizMakerData object before the QuizMaker scene
        // loads.
        GameObject.FindGameObjectWithTag("QuizMakerData").GetComponent<QuizMakerData>().packName = id;
        SceneManager.LoadScene("QuizMaker");
    }

    public void DeleteQuestionPack()
    {
        deletePopup.Open(id);
    }
}
