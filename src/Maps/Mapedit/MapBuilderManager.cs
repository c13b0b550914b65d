/*
 * Loads a map for editing and saves it back to the server. On Start it reads the chosen map id
 * from MapBuilderData and the username from Login, fetches the map's stored text, and rebuilds the
 * tiles and camera from it. In that text, tiles are separated by '|' as "state;x;y", followed by
 * '&' and "fov;tiltX;posX;posY;posZ". Save writes the same format from the hexagons list, which
 * BuilderHexagon keeps up to date through AddHexagon and RemoveHexagon.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.Networking;

public class MapBuilderManager : MonoBehaviour
{
    [SerializeField] List<BuilderHexagon> hexagons = new List<BuilderHexagon>();

    [SerializeField] private Camera playerCamera;
    
    private MapBuilderData mapBuilderData;
    private Login login;

    private void Start()
    {
        mapBuilderData = GameObject.FindGameObjectWithTag("MapBuilderData").GetComponent<MapBuilderData>();
        login = GameObject.FindGameObjectWithTag("Login").GetComponent<Login>();

        Load();
    }

    private void Load()
    {
        StartCoroutine(LoadMapWebRequest());
    }

    private IEnumerator LoadMapWebRequest()
    {
        WWWForm form = new WWWForm();
        form.AddField("owner", login.username);
        form.AddField("mapid", mapBuilderData.mapName);

        using UnityWebRequest www = UnityWebRequest.Post(KunfoglaloURLs.calmenoNet + "/kunfoglalo/gamedata/getseed.php", form);
        yield return www.SendWebRequest();

        if (www.result != UnityWebRequest.Result.Success)
        {
            Debug.Log(www.error);
        }
        else
        {
            // An empty reply means nothing is stored for this map, so the scene stays as it
            // started.
            if (www.downloadHandler.text != "") LoadMap(www.downloadHandler.text);
        }
    }

    private void LoadMap(string seed)
    {
        string[] dividedData = seed.Split('&');
        string[] hexData = dividedData[0].Split('|');

        foreach (var line in hexData) SpawnHexagon(line);

        string[] cameraData = dividedData[1].Split(";");

        // Invariant culture matches the format Save writes, so a value like "60.5" reads the same
        // on any system locale.
        playerCamera.fieldOfView = float.Parse(cameraData[0], CultureInfo.InvariantCulture);
        playerCamera.transform.rotation = Quaternion.Euler(float.Parse(cameraData[1], CultureInfo.InvariantCulture), 0, 0);
        playerCamera.transform.position = new Vector3(float.Parse(cameraData[2], CultureInfo.InvariantCulture), float.Parse(cameraData[3], CultureInfo.InvariantCulture), float.Parse(cameraData[4], CultureInfo.InvariantCulture));
    }

    private void SpawnHexagon(string hexData)
    {
        string[] values = hexData.Split(';');

        int x = int.Parse(values[1]);
        int y = int.Parse(values[2]);
        // Odd rows shift half a tile left: (2,1) gives x 2.7 and z 1.6, while (2,2) gives x 3.6
        // and z 3.2.
        float xPos = (y % 2 == 0) ? (x * 1.8f) : (x * 1.8f) - (0.9f);
        float zPos = y * 1.6f;
        Vector3 position = new Vector3(xPos, 0, zPos);

        GameObject instHex = Instantiate(Resources.Load<GameObject>("Map Builder/Hexagon"), position, Quaternion.identity);
        BuilderHexagon h = instHex.transform.Find("MAIN").GetComponent<BuilderHexagon>();
        h.coordinates = new Vector2(x, y);
        // Coordinates are set before SetNeighbours because the neighbour slots are derived from
        // them.
        h.SetNeighbours();

        // Code "2" is Magic in the State enum order; only that code calls Modify, which turns a
        // White tile Magic, and other codes keep the prefab's state.
        if (values[0] == "2") h.Modify();

        hexagons.Add(h);
    }

    public void Save()
    {
        string output = "";

        foreach (var hex in hexagons)
        {
            // The state is written as its enum index (Grey 0, White 1, Magic 2); for example, a
            // White tile at (3,-1) adds "1;3;-1|".
            output += ((int)hex.state) + ";" + (hex.coordinates.x) + ";" + (hex.coordinates.y) + "|";
        }

        // Drops the trailing '|' left by the loop.
        output = output.Remove(output.Length - 1, 1);

        float camRotationX = playerCamera.transform.eulerAngles.x;
        Vector3 camPosition = playerCamera.transform.position;

        // Invariant culture keeps '.' as the decimal mark, giving for example "&60;70;1.5;10;-4",
        // which LoadMap reads back.
        output += string.Format(CultureInfo.InvariantCulture, "&{0};{1};{2};{3};{4}", playerCamera.fieldOfView, camRotationX, camPosition.x, camPosition.y, camPosition.z);

        StartCoroutine(SaveWebRequest(output));
    }

    private IEnumerator SaveWebRequest(string output)
    {
        WWWForm form = new WWWForm();
        form.AddField("username", login.username);
        form.AddField("key", login.loginKey);
        form.AddField("mapid", mapBuilderData.mapName);
        form.AddField("value", output);

        using UnityWebRequest www = UnityWebRequest.Post(KunfoglaloURLs.calmenoNet + "/kunfoglalo/gamedata/updatemap.php", form);
        yield return www.SendWebRequest();

        if (www.result != UnityWebRequest.Result.Success)
        {
            Debug.Log(www.error);
        }
    }

    public void AddHexagon(GameObject hexagon)
    {
        // The component is taken from the prefab's MAIN child, the same object SpawnHexagon
        // registers.
        hexagons.Add(hexagon.transform.Find("MAIN").GetComponent<BuilderHexagon>());
    }

    public bool RemoveHexagon(GameObject hexagon)
    {
        // Refuses to remove when one tile or fewer remain, so BuilderHexagon.Remove never destroys
        // the last tile.
        if (hexagons.Count > 1)
        {
            hexagons.Remove(hexagon.transform.Find("MAIN").GetComponent<BuilderHexagon>());
            return true;
        }

        return false;
    }
}
