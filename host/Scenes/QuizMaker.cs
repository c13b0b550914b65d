// Host: the "QuizMaker" scene, built in code.
using UnityEngine;

namespace Host
{
    internal static partial class Scenes
    {
        private static void QuizMaker()
        {
        }
    }
}
