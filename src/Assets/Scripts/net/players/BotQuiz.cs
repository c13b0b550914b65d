/*
 * Answers quiz questions for a bot on the server. Given the question type and the correct answer,
 * it waits a random time and then submits an answer through the quiz manager, which is correct
 * only part of the time.
 */
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

public class BotQuiz : NetworkBehaviour
{
    [SerializeField] private Vector2 timeToAnswer;

    private QuizManager quizManager;

    private object answer;

    private void Start()
    {
        quizManager = GameObject.FindGameObjectWithTag("QuizManager").GetComponent<QuizManager>();
    }

    public void Answer(QuizManager.QuestionType questionType, object answer)
    {
        if (!IsServer)
        {
            return;
        }

        // The correct answer is kept in a field because the submit methods run later through
        // Invoke and take no arguments.
        this.answer = answer;
        float timeToThink = Random.Range(timeToAnswer.x, timeToAnswer.y);
        switch (questionType)
        {
            case QuizManager.QuestionType.ManyAnswers:
                Invoke("SubmitManyAnswers", timeToThink);
                break;
            case QuizManager.QuestionType.GuessTheNumber:
                Invoke("SubmitGuessTheNumber", timeToThink);
                break;
            case QuizManager.QuestionType.TrueOrFalse:
                Invoke("SubmitTrueOrFalse", timeToThink);
                break;
            case QuizManager.QuestionType.MultiChoice:
                Invoke("SubmitMultiChoice", timeToThink);
                break;
            default:
                break;
        }
    }

    private void SubmitTrueOrFalse()
    {
        // Half the time this is the correct answer and otherwise a coin flip, so the bot is right
        // about 75% of the time.
        int ans = 0;

        if (Random.Range(0, 2) == 0)
        {
            ans = System.Convert.ToInt32(answer);
        }
        else
        {
            ans = Random.Range(0, 2);
        }

        quizManager.SubmitAnswerServerRpc(ans, true, gameObject);
    }

    private void SubmitManyAnswers()
    {
        int ans = 0;
        if (Random.Range(0, 2) == 0)
        {
            // The (int) cast requires answer to be a boxed int, unlike the Convert.ToInt32 calls
            // elsewhere. The other branch picks from 0..3.
            ans = (int)answer;
        }
        else
        {
            ans = Random.Range(0, 4);
        }

        quizManager.SubmitAnswerServerRpc(ans, true, gameObject);
    }

    private void SubmitGuessTheNumber()
    {
        int originalNum = System.Convert.ToInt32(answer);
        // The integer Random.Range excludes its top value, so for an answer of 30 the guess falls
        // in -20..79, and negative guesses are clamped to 0.
        int newNumber = Random.Range(originalNum - 50, originalNum + 50);
        quizManager.SubmitAnswerServerRpc((int)Mathf.Clamp(newNumber, 0, Mathf.Infinity), true, gameObject);
    }

    private void SubmitMultiChoice()
    {
        // Each of the four options is picked on its own with even odds. The correct answer is not
        // used, and the list may come out empty.
        List<int> ans = new List<int>();

        for (int i = 0; i < 4; i++)
        {
            if (Random.Range(0, 2) == 0)
            {
                ans.Add(i);
            }
        }

        quizManager.SubmitAnswersServerRpc(ans.ToArray(), true, gameObject);
    }
}
