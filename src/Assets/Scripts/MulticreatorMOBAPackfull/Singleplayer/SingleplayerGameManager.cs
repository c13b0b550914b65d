/*
 * Attacking a field calls its Attack, then shows the text its NextQuestion returns.
 */
using TMPro;
using UnityEngine;

public class SingleplayerGameManager : MonoBehaviour
{
    public Field[] fields;

    [SerializeField] private TMP_Text questionText;

    public void AttackField(Field field)
    {
        field.Attack();
        questionText.text = field.NextQuestion();
    }
}
