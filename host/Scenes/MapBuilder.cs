// Host: the "MapBuilder" scene, built in code.
using UnityEngine;

namespace Host
{
    internal static partial class Scenes
    {
        private static void MapBuilder()
        {
        }

        private static GameObject BuilderHexagonPrefab()
        {
            return Engine.Prefab(() => Kit.Go("Hexagon"));
        }
    }
}
