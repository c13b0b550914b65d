// Host: the singleplayer map "Magyarorszag" (Scenes.SingleplayerMap), built in code.
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    internal static partial class Scenes
    {
        /// <summary>
        /// The camera sits at (0, 10, -6), tilted 60 degrees down toward the map. Dunantul and
        /// Kisalfold share the region Dunantul; Alfold and Tiszantul share Alfold. Each neighbour
        /// link is listed from both sides, and Tiszantul borders only Alfold. The player's empire
        /// starts empty, and FieldSelector's field1 is Dunantul.
        /// </summary>
        private static void Singleplayer()
        {
            GameObject cameraObject = Kit.Go("Camera").At(0f, 10f, -6f);
            cameraObject.transform.rotation = Quaternion.Euler(60f, 0f, 0f);
            Camera camera = cameraObject.AddComponent<Camera>();
            cameraObject.AddComponent<AudioListener>();

            GameObject map = Kit.Go("Map");
            Field dunantul = MapField("Dunantul", map.transform, "Dunantul", new Color(0.3f, 0.6f, 0.3f), -3f, 0f);
            Field kisalfold = MapField("Kisalfold", map.transform, "Dunantul", new Color(0.4f, 0.7f, 0.3f), -2.5f, 2f);
            Field alfold = MapField("Alfold", map.transform, "Alfold", new Color(0.7f, 0.7f, 0.3f), 2f, -0.5f);
            Field tiszantul = MapField("Tiszantul", map.transform, "Alfold", new Color(0.6f, 0.6f, 0.2f), 4.5f, 0.5f);
            Kit.Set(dunantul, "neighbours", new object[] { kisalfold, alfold });
            Kit.Set(kisalfold, "neighbours", new object[] { dunantul, alfold });
            Kit.Set(alfold, "neighbours", new object[] { dunantul, kisalfold, tiszantul });
            Kit.Set(tiszantul, "neighbours", new object[] { alfold });

            GameObject canvas = Kit.Ui("Canvas");
            TMP_Text question = Kit.Text("Question", canvas.transform, "Válassz egy megtámadandó területet!");
            // Goes back to the scene registered as "Main Menu".
            Kit.Button("Back", canvas.transform, () => SceneManager.LoadScene("Main Menu"), "Back");

            GameObject managerObject = Kit.Go("GameManager");
            SingleplayerGameManager manager = Kit.Add<SingleplayerGameManager>(managerObject,
                "fields", new object[] { dunantul, kisalfold, alfold, tiszantul }, "questionText", question);

            GameObject player = Kit.Go("Player");
            SinglePlayer singlePlayer = Kit.Add<SinglePlayer>(player, "empire", new Field[0]);
            Kit.Add<FieldSelector>(player, "playerCamera", camera, "player", singlePlayer, "gameManager", manager, "field1", dunantul);
        }

        // A region of the map whose questions come from the server by map and region name.
        private static Field MapField(string name, Transform parent, string region, Color color, float x, float z)
        {
            GameObject go = Kit.Solid(name, parent).At(x, 0f, z);
            go.GetComponent<MeshRenderer>().material.color = color;
            return Kit.Add<Field>(go, "map", SingleplayerMap, "region", region, "maxY", 0.5f, "fieldColor", color);
        }
    }
}
