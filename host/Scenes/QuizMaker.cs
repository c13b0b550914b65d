// Host: the "QuizMaker" scene (question pack editor), built in code.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    internal static partial class Scenes
    {
        /// <summary>
        /// Builds the editor's two question panels, both starting hidden, then the previous and
        /// next buttons, the type menu and the save menu. It then writes the references into
        /// QuizMaker's fields. The simple panel starts as activeQuestion, and its input is both
        /// questionInput and simpleQuestionInput.
        /// </summary>
        private static void QuizMaker()
        {
            GameObject canvas = Kit.Ui("QuizMaker");
            QuizMaker quizMaker = Kit.Add<QuizMaker>(canvas);

            GameObject simple = QuizQuestion("SimpleQuestion", canvas.transform, quizMaker);
            Kit.Button("AddImage", simple.transform, quizMaker.AddImage, "Add image");
            GameObject visual = QuizQuestion("VisualQuestion", canvas.transform, quizMaker);
            Image image = Kit.Image("Image", visual.transform);
            Kit.Button("RemoveImage", visual.transform, quizMaker.RemoveImage, "Remove image");

            Kit.Button("Previous", canvas.transform, quizMaker.PreviousQuestion, "<");
            Kit.Button("Next", canvas.transform, quizMaker.NextQuestion, ">");
            Kit.Button("ChangeType", canvas.transform, quizMaker.ToggleChangeTypeMenu, "Change type");
            GameObject typeMenu = Kit.Ui("ChangeTypeMenu", canvas.transform, null, false);
            // The four type buttons pass the codes MA, MU, TF and GN to ChangeQuestionType.
            Kit.Button("MA", typeMenu.transform, () => quizMaker.ChangeQuestionType("MA"), "Many answers");
            Kit.Button("MU", typeMenu.transform, () => quizMaker.ChangeQuestionType("MU"), "Multiple choice");
            Kit.Button("TF", typeMenu.transform, () => quizMaker.ChangeQuestionType("TF"), "True or false");
            Kit.Button("GN", typeMenu.transform, () => quizMaker.ChangeQuestionType("GN"), "Guess the number");

            GameObject menu = Kit.Ui("Menu", canvas.transform, null, false);
            Kit.Button("Save", menu.transform, quizMaker.SaveQuestionData, "Save");
            Kit.Button("Back", menu.transform, quizMaker.BackToMenu, "Save and back to menu");

            // Looks up the Question input that QuizQuestion created inside the simple panel.
            TMP_InputField simpleInput = Kit.Find<TMP_InputField>(simple, "Question");
            Kit.Set(quizMaker, "questionInput", simpleInput);
            Kit.Set(quizMaker, "simpleQuestionInput", simpleInput);
            Kit.Set(quizMaker, "visualQuestionInput", Kit.Find<TMP_InputField>(visual, "Question"));
            Kit.Set(quizMaker, "activeQuestion", simple);
            Kit.Set(quizMaker, "simpleQuestion", simple);
            Kit.Set(quizMaker, "visualQuestion", visual);
            Kit.Set(quizMaker, "image", image);
            Kit.Set(quizMaker, "menuObject", menu);
            Kit.Set(quizMaker, "changeQuestionTypeMenu", typeMenu);
        }

        // A question editor (shown without or with an image): the question and one panel per question type.
        private static GameObject QuizQuestion(string name, Transform parent, QuizMaker quizMaker)
        {
            GameObject root = Kit.Ui(name, parent, null, false);
            Kit.Input("Question", root.transform);

            GameObject manyAnswers = Kit.Ui("ManyAnswers", root.transform, null, false);
            GameObject multiChoice = Kit.Ui("MultiChoice", root.transform, null, false);
            for (int category = 2; category <= 4; category++)
            {
                AnswerSlots(manyAnswers.transform, category);
                AnswerSlots(multiChoice.transform, category);
            }
            GameObject correct = Kit.Ui("CorrectAnswersNum", multiChoice.transform);
            Kit.Button("Minus", correct.transform, () => quizMaker.ChangeMuCorrectAnswers(-1), "-");
            Kit.Text("Value", correct.transform, "1");
            Kit.Button("Plus", correct.transform, () => quizMaker.ChangeMuCorrectAnswers(1), "+");

            GameObject trueOrFalse = Kit.Ui("TrueOrFalse", root.transform, null, false);
            Kit.Button("False", trueOrFalse.transform, () => quizMaker.SetTrueOrFalse(false), "Hamis");
            Kit.Button("True", trueOrFalse.transform, () => quizMaker.SetTrueOrFalse(true), "Igaz");

            GameObject guessTheNumber = Kit.Ui("GuessTheNumber", root.transform, null, false);
            // The answer starts as "0". Every edit calls SetGnAnswer, which ignores the passed
            // text.
            Kit.Input("Answer", guessTheNumber.transform, text => quizMaker.SetGnAnswer(), "0");
            return root;
        }

        // The answer slots of one answer count: each an Image (green when correct) holding the answer's input.
        private static void AnswerSlots(Transform parent, int count)
        {
            GameObject category = Kit.Ui(count.ToString(), parent, null, false);
            for (int i = 0; i < count; i++)
            {
                Kit.Input("Text", Kit.Image("Answer" + i, category.transform).transform);
            }
        }
    }
}
