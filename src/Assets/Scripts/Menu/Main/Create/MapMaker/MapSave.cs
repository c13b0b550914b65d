/*
 * One row in the saved-maps list. Setting ID also shows it as the row's label. Edit stores the ID
 * in the persistent MapBuilderData, where MapBuilderManager reads it after the Map Builder scene
 * loads. TryDelete gives this row to the delete popup before opening it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

public class MapSave : MonoBehaviour
{
    [SerializeField] private TMP_Text nameText;
    private DeleteMapSavePopUp tryDeletePopup;
    private MapBuilderData mapBuilderData;

    private string id;
    public string ID
    {
        get { return id; }
        set
        {
            id = value;
            nameText.text = value;
        }
    }

    void Start()
    {
        tryDeletePopup = GameObject.FindGameObjectWithTag("TryDeletePopup").GetComponent<DeleteMapSavePopUp>();
        mapBuilderData = GameObject.FindGameObjectWithTag("MapBuilderData").GetComponent<MapBuilderData>();
    }

    public void Edit()
    {
        mapBuilderData.mapName = id;
        SceneManager.LoadScene("Map Builder");
    }

    public void TryDelete()
    {
        tryDeletePopup.targetSave = this;
        tryDeletePopup.Open();
    }

    public void CancelDelete()
    {
        tryDeletePopup.Close();
    }
}
