// Host: the "Map Builder" scene (the map editor) and its "Map Builder/Hexagon" prefab, built in code.
using TMPro;
using UnityEngine;

namespace Host
{
    internal static partial class Scenes
    {
        /// <summary>
        /// MapBuilder builds the editor scene in code. There are two cameras, and each carries a
        /// MapBuilderCamera whose otherCamera is the other one, so Switch moves between them. The
        /// manager and controller both aim with the perspective camera. The pause menu's panel
        /// starts hidden, and its Save button calls the manager's Save.
        /// </summary>
        private static void MapBuilder()
        {
            // The editor camera sits 7.36 up and 1.29 back, pitched 70 degrees down. Its field of
            // view of 70 matches the "70" the FOV and Rotation inputs start with.
            GameObject cameraObject = Kit.Go("Camera").At(0f, 7.36f, -1.29f);
            cameraObject.transform.rotation = Quaternion.Euler(70f, 0f, 0f);
            Camera camera = cameraObject.AddComponent<Camera>();
            camera.fieldOfView = 70f;
            cameraObject.AddComponent<AudioListener>();

            // A second, top-down camera the editor camera switches to (and back).
            GameObject topObject = Kit.Go("TopCamera", null, null, false).At(0f, 12f, 0f);
            topObject.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            topObject.AddComponent<Camera>();

            GameObject cameraUi = Kit.Ui("UI", cameraObject.transform);
            Kit.Text("FovLabel", cameraUi.transform, "FOV");
            TMP_InputField fovInput = Kit.Input("Fov", cameraUi.transform, null, "70");
            Kit.Text("RotationLabel", cameraUi.transform, "Rotation");
            TMP_InputField rotationInput = Kit.Input("Rotation", cameraUi.transform, null, "70");
            MapBuilderCamera editorCamera = Kit.Add<MapBuilderCamera>(cameraObject, "movementSpeed", 5f, "editorCamera", camera,
                "otherCamera", topObject, "fovInput", fovInput, "rotationInput", rotationInput);
            // These listeners run when editing ends, which the host's "type" command triggers
            // after setting the text.
            fovInput.onEndEdit.AddListener(text => editorCamera.ChangeFOV());
            rotationInput.onEndEdit.AddListener(text => editorCamera.ChangeRotation());
            Kit.Button("Switch", cameraUi.transform, editorCamera.SwitchCamera, "Switch camera");

            GameObject topUi = Kit.Ui("UI", topObject.transform);
            MapBuilderCamera topCamera = Kit.Add<MapBuilderCamera>(topObject, "movementSpeed", 5f, "editorCamera", topObject,
                "otherCamera", cameraObject);
            Kit.Button("Switch", topUi.transform, topCamera.SwitchCamera, "Switch camera");

            GameObject managerObject = Kit.Go("MapBuilderManager", null, "MapBuilderManager");
            MapBuilderManager manager = Kit.Add<MapBuilderManager>(managerObject, "playerCamera", camera);
            MapBuilderController controller = Kit.Add<MapBuilderController>(Kit.Go("MapBuilderController"), "playerCamera", camera);

            GameObject menuRoot = Kit.Ui("Menu");
            GameObject panel = Kit.Ui("Panel", menuRoot.transform, null, false);
            MapBuilderMenu menu = Kit.Add<MapBuilderMenu>(menuRoot, "menuCanvas", panel, "mapBuilderController", controller);
            Kit.Button("Resume", panel.transform, menu.Close, "Resume");
            Kit.Button("Save", panel.transform, manager.Save, "Save");
            Kit.Button("Back", panel.transform, menu.BackToMenu, "Back to menu");
        }

        // One editable hexagon: MAIN (white, the map tile) and its six grey neighbour slots, siblings under the root
        // (Remove destroys MAIN's parent, AddHexagon places a new hexagon where a grey stood).
        private static GameObject BuilderHexagonPrefab()
        {
            return Engine.Prefab(() =>
            {
                GameObject root = Kit.Go("Hexagon");
                GameObject main = Kit.Solid("MAIN", root.transform);
                GameObject questionMark = Kit.Go("QuestionMark", main.transform, null, false).At(0f, 0.6f, 0f);
                questionMark.AddComponent<MeshRenderer>().material.color = KunfoglaloColors.GoldenGlow;

                // Six neighbour slots ring the tile: two at x ±1.8 on its row, and four at x ±0.9,
                // z ±1.6 on the rows ahead and behind.
                Vector3[] offsets =
                {
                    new Vector3(-0.9f, 0f, 1.6f), new Vector3(0.9f, 0f, 1.6f), new Vector3(-1.8f, 0f, 0f),
                    new Vector3(1.8f, 0f, 0f), new Vector3(-0.9f, 0f, -1.6f), new Vector3(0.9f, 0f, -1.6f)
                };
                object[] expands = new object[offsets.Length];
                for (int i = 0; i < offsets.Length; i++)
                {
                    // Each grey slot starts hidden and grey, with a Grey-state BuilderHexagon
                    // whose Y range is 0 to 0.2.
                    GameObject grey = Kit.Solid("Expand" + i, root.transform, null, false).At(offsets[i].x, offsets[i].y, offsets[i].z);
                    grey.GetComponent<MeshRenderer>().material.color = Color.gray;
                    Kit.Add<BuilderHexagon>(grey, "state", BuilderHexagon.State.Grey, "minY", 0f, "maxY", 0.2f);
                    expands[i] = grey;
                }
                // MAIN is set up last, once all six slots exist, so it gets the full expands array
                // along with the hidden question mark. Its Y range is 0 to 0.5.
                Kit.Add<BuilderHexagon>(main, "state", BuilderHexagon.State.White, "minY", 0f, "maxY", 0.5f,
                    "expands", expands, "questionMark", questionMark);
                return root;
            });
        }
    }
}
