/*
 * List entry for a question pack that shows its name and either an Add or a Remove button.
 * Pressing either button passes the name to the tagged MenuCanvas and then destroys this entry.
 */
using TMPro;
using UnityEngine;

public class QuestionPackObject : MonoBehaviour
{
    private TMP_Text nameText;
    private GameObject addObject;
    private GameObject removeObject;
    private MenuCanvas menuCanvas;
    private string packName;
    private bool removable;

    private void Awake()
    {
        // The children must be named Name, Add and Remove, and an object tagged MenuCanvas must
        // exist, or these lookups throw in Awake.
        nameText = transform.Find("Name").GetComponent<TMP_Text>();
        addObject = transform.Find("Add").gameObject;
        removeObject = transform.Find("Remove").gameObject;
        menuCanvas = GameObject.FindGameObjectWithTag("MenuCanvas").GetComponent<MenuCanvas>();
    }

    public void SetData(string name)
    {
        packName = name;
        nameText.text = name;
    }

    public void SetRemovable(bool b)
    {
        addObject.SetActive(!b);
        removeObject.SetActive(b);
        removable = b;
    }

    public void Add()
    {
        menuCanvas.AddQuestionPack(packName);
        Destroy(gameObject);
    }

    public void Remove()
    {
        menuCanvas.RemoveQuestionPack(packName);
        Destroy(gameObject);
    }
}
