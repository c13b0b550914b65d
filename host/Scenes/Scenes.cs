// Host: the game's scenes and prefabs, built in code (Unity would load them from the project's scene files).
using UnityEngine;

namespace Host
{
    internal static partial class Scenes
    {
        // The scene a singleplayer map button opens (MainMenu.GoToMap).
        public const string SingleplayerMap = "Magyarorszag";

        public static void Register()
        {
            Engine.RegisterScene("Loading", Loading);
            Engine.RegisterScene("Main Menu", MainMenu);
            Engine.RegisterScene("Map Builder", MapBuilder);
            Engine.RegisterScene("QuizMaker", QuizMaker);
            Engine.RegisterScene("Multiplayer", Multiplayer);
            Engine.RegisterScene(SingleplayerMap, Singleplayer);
            Engine.RegisterResource("Map Builder/Hexagon", BuilderHexagonPrefab());
        }

        private static void Loading()
        {
            GameObject canvas = Kit.Ui("LoadingCanvas");
            Kit.Text("Title", canvas.transform, "Kunfoglaló");
            Kit.Add<LoadingScreen>(canvas, "fillImage", Kit.Image("Fill", canvas.transform));
        }
    }
}
