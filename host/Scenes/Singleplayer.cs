// Host: the "Singleplayer" scene, built in code.
using UnityEngine;

namespace Host
{
    internal static partial class Scenes
    {
        private static void Singleplayer()
        {
        }
    }
}
