/*
 * Turns the local player's input on the quiz canvas into answer calls on QuizManager. Digits from
 * buttons or the keyboard go into the currently registered field and are sent as an int.
 * True-or-false and many-answer buttons send the integer parsed from the button's name.
 * Multi-choice buttons toggle values in a pending list, which is sent as an array and then
 * replaced with an empty list.
 */
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

public class QuizCanvasController : MonoBehaviour
{
    /// <summary>
    /// Each value appears at most once, because MultiGuess toggles membership.
    /// </summary>
    private System.Collections.Generic.List<int> multiChoiceGuesses = new System.Collections.Generic.List<int>();

    [Header("References")]
    [SerializeField] private GameObject numpad;
    [SerializeField] private GameObject trueOrFalseObjects;
    [SerializeField] private Transform manyAnswersObjects;
    [SerializeField] private Transform multichoiceObjects;
    [SerializeField] private TMP_InputField guessTheNumberInputField;
    [SerializeField] private TMP_InputField textAnswerInputField;
    [SerializeField] private QuizManager quizManager;
    [SerializeField] private Transform quizCanvasBackground;
    /// <summary>
    /// Prefix for the vote-marker child name; a value of Blue finds the child BluePlayerVote.
    /// </summary>
    public string playerColor;

    #region Guess The Number
    public void SetNumberGuessInput(TMP_InputField inputField)
    {
        // Registers the field that the numpad and keyboard write into; Update ignores input while
        // no field is set.
        guessTheNumberInputField = inputField;
    }

    public void UnsetNumberGuessInput()
    {
        guessTheNumberInputField = null;
    }

    public void TypeNumber(string num)
    {
        guessTheNumberInputField.text += num;
    }

    public void RemoveNumber()
    {
        // Nothing happens on an empty field; otherwise the last character is dropped, so 123
        // becomes 12.
        if (guessTheNumberInputField.text.Length > 0)
        {
            guessTheNumberInputField.text = guessTheNumberInputField.text.Remove(guessTheNumberInputField.text.Length - 1, 1);
        }
    }

    public void SubmitAnswer()
    {
        // Text that is empty or does not fit an int, such as 99999999999, sends nothing.
        if (int.TryParse(guessTheNumberInputField.text, out int guess))
        {
            quizManager.SubmitAnswerServerRpc(guess);
        }
    }

    /// <summary>
    /// Main-row or keypad digits append to the field, Delete or Backspace removes one character,
    /// and Return or keypad Enter submits, all only while a field is registered.
    /// </summary>
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Alpha0) || Input.GetKeyDown(KeyCode.Keypad0))
        {
            if (guessTheNumberInputField != null)
                TypeNumber("0");
        }
        if (Input.GetKeyDown(KeyCode.Alpha1) || Input.GetKeyDown(KeyCode.Keypad1))
        {
            if (guessTheNumberInputField != null)
                TypeNumber("1");
        }
        if (Input.GetKeyDown(KeyCode.Alpha2) || Input.GetKeyDown(KeyCode.Keypad2))
        {
            if (guessTheNumberInputField != null)
                TypeNumber("2");
        }
        if (Input.GetKeyDown(KeyCode.Alpha3) || Input.GetKeyDown(KeyCode.Keypad3))
        {
            if (guessTheNumberInputField != null)
                TypeNumber("3");
        }
        if (Input.GetKeyDown(KeyCode.Alpha4) || Input.GetKeyDown(KeyCode.Keypad4))
        {
            if (guessTheNumberInputField != null)
                TypeNumber("4");
        }
        if (Input.GetKeyDown(KeyCode.Alpha5) || Input.GetKeyDown(KeyCode.Keypad5))
        {
            if (guessTheNumberInputField != null)
                TypeNumber("5");
        }
        if (Input.GetKeyDown(KeyCode.Alpha6) || Input.GetKeyDown(KeyCode.Keypad6))
        {
            if (guessTheNumberInputField != null)
                TypeNumber("6");
        }
        if (Input.GetKeyDown(KeyCode.Alpha7) || Input.GetKeyDown(KeyCode.Keypad7))
        {
            if (guessTheNumberInputField != null)
                TypeNumber("7");
        }
        if (Input.GetKeyDown(KeyCode.Alpha8) || Input.GetKeyDown(KeyCode.Keypad8))
        {
            if (guessTheNumberInputField != null)
                TypeNumber("8");
        }
        if (Input.GetKeyDown(KeyCode.Alpha9) || Input.GetKeyDown(KeyCode.Keypad9))
        {
            if (guessTheNumberInputField != null)
                TypeNumber("9");
        }
        if (Input.GetKeyDown(KeyCode.Delete) || Input.GetKeyDown(KeyCode.Backspace))
        {
            if (guessTheNumberInputField != null)
                RemoveNumber();
        }
        if ((Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)) && guessTheNumberInputField != null)
        {
            SubmitAnswer();
        }
    }
    #endregion

    #region True Or False
    public void SubmitAnswerTrueOrFalse(Transform button)
    {
        // The button's name must be an integer string, and it is the value sent; a non-numeric
        // name makes int.Parse throw FormatException.
        int guess = int.Parse(button.name);
        quizManager.SubmitAnswerServerRpc(guess);
        // A second press sends the same guess again and hides the marker.
        ToggleBanner(button);
    }
    #endregion

    #region MANY ANSWERS BINARY 
    public void SubmitAnswerManyAnswers(Transform button)
    {
        int guess = int.Parse(button.name);
        quizManager.SubmitAnswerServerRpc(guess);
        ToggleBanner(button);
    }
    #endregion

    #region Multi Choice Answers
    public void SubmitAnswerMultiChoice()
    {
        // After sending, the first four child buttons of the first active group are disabled; that
        // group must have at least four children, or GetChild throws.
        quizManager.SubmitAnswersServerRpc(multiChoiceGuesses.ToArray());
        foreach (Transform obj in multichoiceObjects)
        {
            if (obj.gameObject.activeSelf)
            {
                for (int i = 0; i < 4; i++)
                {
                    obj.GetChild(i).GetComponent<Button>().interactable = false;
                }
                break;
            }
        }
        // A new list means the next question starts with no selections.
        multiChoiceGuesses = new System.Collections.Generic.List<int>();
    }
    #endregion

    public void SubmitAnswer(int answer)
    {
        quizManager.SubmitAnswerServerRpc(answer);
    }

    public void SubmitTextAnswer()
    {
        quizManager.SubmitTextAnswerServerRpc(textAnswerInputField.text);
    }

    public void MultiGuess(Transform button)
    {
        int guess = int.Parse(button.name);

        // A second press on the same button removes its value, so pressing 2, 3, then 2 leaves
        // [3].
        if (multiChoiceGuesses.Contains(guess))
        {
            multiChoiceGuesses.Remove(guess);
        }
        else
        {
            multiChoiceGuesses.Add(guess);
        }

        GameObject playerVote = button.Find(playerColor + "PlayerVote").gameObject;
        playerVote.SetActive(!playerVote.activeSelf);
    }

    public void SubmitMultiAnswers()
    {
        // Unlike SubmitAnswerMultiChoice, this leaves the buttons interactive and the vote markers
        // as they are.
        quizManager.SubmitAnswersServerRpc(multiChoiceGuesses.ToArray());
        multiChoiceGuesses = new System.Collections.Generic.List<int>();
    }

    private void ToggleBanner(Transform button)
    {
        GameObject playerVote = button.Find(playerColor + "PlayerVote").gameObject;
        playerVote.SetActive(!playerVote.activeSelf);
    }
}
