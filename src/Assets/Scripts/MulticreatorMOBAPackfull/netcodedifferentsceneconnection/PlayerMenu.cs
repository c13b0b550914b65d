/*
 * Hooks up the scene's disconnect button for the local player and ends that player's session
 * through a server round trip. The button calls a server RPC, which fires a client RPC. Only the
 * client that owns this player object then shuts down networking, unhooks the button and loads the
 * Loading scene.
 */
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PlayerMenu : NetworkBehaviour
{
    private Button disconnectButton;
    public override void OnNetworkSpawn()
    {
        if (!IsLocalPlayer)
        {
            return;
        }
        // Throws if the tagged Options object or this child path is absent from the scene.
        disconnectButton = GameObject.FindGameObjectWithTag("Options").transform.Find("OptionsObject").Find("DisconnectButton").GetComponent<Button>();
        disconnectButton.onClick.AddListener(Disconnect);
        disconnectButton.gameObject.SetActive(true);
    }

    public void Disconnect()
    {
        DisconnectServerRpc();
    }
    
    [ServerRpc]
    private void DisconnectServerRpc()
    {
        DisconnectClientRpc();
    }
    
    [ClientRpc]
    private void DisconnectClientRpc()
    {
        if (!IsLocalPlayer)
        {
            return;
        }
        NetworkManager.Singleton.Shutdown();
        Destroy(GameObject.Find("NetworkManager"));
        disconnectButton.onClick.RemoveListener(Disconnect);
        disconnectButton.gameObject.SetActive(false);
        SceneManager.LoadScene("Loading");
    }

    public void ExitGame()
    {
        Application.Quit();
    }
}
