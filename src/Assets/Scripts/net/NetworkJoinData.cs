/*
 * Carries the join code and the public-queue flag between scenes. On start, the newest instance
 * destroys every other object with the same tag and then persists across scene loads.
 */
using UnityEngine;

public class NetworkJoinData : MonoBehaviour
{
    public string code;
    public bool isPublicQueue;


    private void Start()
    {
        GameObject[] joinDataGOs = GameObject.FindGameObjectsWithTag("NetworkJoinData");
        foreach (GameObject joinData in joinDataGOs)
        {
            if (joinData != gameObject)
            {
                Destroy(joinData.gameObject);
            }
        }

        DontDestroyOnLoad(gameObject);
    }
}
