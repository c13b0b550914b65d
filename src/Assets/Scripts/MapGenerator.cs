/*
 * Builds the hexagon board on the server from a seed string. Each tile is spawned as a network
 * object, neighbours are linked once all tiles exist, and camera settings are read from the end of
 * the same string. An empty seed falls back to a built-in seed chosen by player count.
 */
using System.Globalization;
using UnityEngine;
using Unity.Netcode;
using UnityEngine.Networking;

public class MapGenerator : NetworkBehaviour
{
    [SerializeField] private GameObject p_hexagon;
    [SerializeField] private GaltedexGameManager gameManager;

    public void GenerateMap(string seed, ref Vector3 startPos, out float camFov, out float camRot)
    {
        // Clients get zeroed camera values and an unchanged startPos, and only the server spawns
        // tiles.
        if (!IsServer)
        {
            camFov = 0; camRot = 0; return;
        }

        // The index is the player count minus two, so a two-player game takes the first default
        // seed.
        seed = (seed == "") ? defaultSeeds[gameManager.Players.Count - 2] : seed;

        // Seed layout: tile entries joined by '|', then '&', then the camera values as
        // "fov;rotation;x;y;z".
        string[] seedSplit = seed.Split('&');
        string[] hexagonSeed = seedSplit[0].Split('|');

        foreach (string hexData in hexagonSeed)
        {
            SpawnHexagon(hexData);
        }

        // Runs only after every tile is spawned, so each hexagon searches the complete list when
        // it finds its neighbours.
        foreach (Hexagon hex in gameManager.Hexagons)
        {
            hex.SetNeighbours(gameManager.Hexagons);
        }

        string[] camData = seedSplit[1].Split(";");
        camFov = float.Parse(camData[0], CultureInfo.InvariantCulture);
        camRot = float.Parse(camData[1], CultureInfo.InvariantCulture);
        startPos = new Vector3(float.Parse(camData[2], CultureInfo.InvariantCulture), float.Parse(camData[3], CultureInfo.InvariantCulture), float.Parse(camData[4], CultureInfo.InvariantCulture));
    }

    private void SpawnHexagon(string hexData)
    {
        // Each entry is "type;x;y". Type "2" gets a random special type, and other entries get no
        // SetType call.
        string[] hexDataSplit = hexData.Split(';');

        int x = int.Parse(hexDataSplit[1]);
        int y = int.Parse(hexDataSplit[2]);

        // Odd rows shift left by half a tile. For "1;1;-1", y is -1 and -1 % 2 is -1 in C#, so
        // xPos = 1.8 - 0.9 = 0.9 and the z position is -1.6.
        float xPos = y % 2 == 0 ? x * 1.8f : (x * 1.8f) - 0.9f;
        float yPos = y * 1.6f;

        Vector3 hexPos = new Vector3(xPos, 0, yPos);
        Hexagon hexagon = Instantiate(p_hexagon, hexPos, Quaternion.identity).GetComponent<Hexagon>();
        hexagon.GetComponent<NetworkObject>().Spawn(destroyWithScene: false);

        hexagon.Coordinates = new Vector2(x, y);

        if (hexDataSplit[0] == "2")
        {
            // The +1 lets Church be chosen, because the integer Random.Range excludes its upper
            // bound.
            hexagon.SetType((Hexagon.HexagonType)Random.Range((int)Hexagon.HexagonType.CountryApple, (int)Hexagon.HexagonType.Church + 1));
        }
        
        gameManager.Hexagons.Add(hexagon);
    }

    private string[] defaultSeeds = new string[] 
    {
        "1;1;0|1;1;-1|1;0;-1|1;-1;0|1;0;1|1;1;1|1;2;1|1;-1;-1|1;0;-2|1;0;2|2;0;0&70;70.00002;-0.1953829;8.360001;-2.54512",
        "1;0;0|1;0;-1|1;1;-1|1;1;0|1;0;1|1;-1;0|2;2;1|1;0;2|2;-1;1|1;-1;2|1;1;2|1;1;1|1;2;2|1;3;1|1;2;0|1;-2;2|1;-2;1|1;-2;0&70;70.00002;0;7.36;-1.287955",
        "1;0;0|1;0;-1|1;1;-1|1;1;0|1;0;1|1;-1;0|2;2;1|1;0;2|2;-1;1|1;-1;2|1;1;2|1;1;1|1;2;2|1;3;1|1;2;0|1;-2;2|1;-2;1|1;-2;0&70;70.00002;0;7.36;-1.287955"
    };
}
