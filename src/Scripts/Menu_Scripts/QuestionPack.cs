/*
 * Stores a pack id and writes it into the child object named Text, so the list entry displays it.
 */
using TMPro;
using UnityEngine;

public class QuestionPack : MonoBehaviour
{
    public string packID;

    public QuestionPack() { }

    public QuestionPack(string packID)
    {
        this.packID = packID;
    }

    public void SetID(string packID)
    {
        this.packID = packID;
        transform.Find("Text").GetComponent<TMP_Text>().text = packID;
    }
}
