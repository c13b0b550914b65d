/*
 * Carries the chosen map name into the Map Builder scene; each new copy destroys other tagged
 * copies and persists itself.
 */
using UnityEngine;

public class MapBuilderData : MonoBehaviour
{
    public string mapName;

    void Start()
    {
        foreach (GameObject instance in GameObject.FindGameObjectsWithTag("MapBuilderData")) {
            if (instance != gameObject) Destroy(instance);
        }

        DontDestroyOnLoad(gameObject);
    }
}
