/*
 * A network player spawned as a bot. Only on the server does it run the base spawn logic and join
 * the game through the game manager, passing an empty string.
 */
using Unity.Netcode;
using UnityEngine;

public class NetworkBot : NetworkPlayer
{
    public override void OnNetworkSpawn()
    {
        if (!IsServer)
        { 
            return; 
        }
        base.OnNetworkSpawn();
        SetupBot();
    }

    private void SetupBot()
    {
        GameObject.FindGameObjectWithTag("GameManager").GetComponent<GaltedexGameManager>().JoinGameServerRpc(gameObject, "");
    }
}
