/*
 * Starts a networked session when the scene loads: it signs in to Unity Services, reads the join
 * code carried over from the previous scene, and then hosts or joins. Outside devmode both paths
 * go through Unity Relay, which has to configure the transport before StartHost or StartClient
 * runs. A host of a public game also registers its join code with a web queue, while a host of a
 * private game gets the admin objects shown.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.Netcode;
using Unity.Services.Authentication;
using UnityEngine;
using UnityEngine.Networking;
using Unity.Collections;
using Unity.Services.Core;
using Unity.Services.Relay;
using Unity.Services.Relay.Models;
using Unity.Networking.Transport.Relay;
using Unity.Netcode.Transports.UTP;
using TMPro;
using UnityEngine.SceneManagement;
using CalmeNoSDK;

public class KunfoglaloNetworkManager : NetworkManager
{
    [SerializeField] private GaltedexGameManager gameManager;
    [SerializeField] private GameObject adminObjects;
    [SerializeField] private TMP_Text joinCodeText;

    private string joinCode;
    public bool isPublicQueue;
    private bool devmode;

    private async void Start()
    {
        if (!devmode)
        {
            // Any failure during initialization or anonymous sign-in logs the error and returns to
            // the main menu, so no host or join is attempted.
            try
            {
                await UnityServices.InitializeAsync();
                if (!AuthenticationService.Instance.IsSignedIn)
                {
                    AuthenticationService.Instance.SignedIn += () =>
                    {
                        Debug.Log("Signed in as " + AuthenticationService.Instance.PlayerId);
                    };
                    await AuthenticationService.Instance.SignInAnonymouslyAsync();
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError(e);
                SceneManager.LoadScene("Main Menu");
                return;
            }
        }

        // NetworkJoinData survives scene loads. An empty code means this player creates the game,
        // and any other code joins an existing one.
        NetworkJoinData joinData = GameObject.FindGameObjectWithTag("NetworkJoinData").GetComponent<NetworkJoinData>();
        joinCode = joinData.code;
        isPublicQueue = joinData.isPublicQueue;

        if (joinCode == "")
        {
            if (devmode)
            { 
                Host();
            } else
            {
                RelayHost();
            }
        }
        else
        {
            if (devmode)
            {
                Join();
            }
            else
            {
                RelayJoin(joinCode);
            }
        }
    }


    public async void RelayHost()
    {
        try
        {
            // The allocation leaves room for up to three connecting clients besides the host.
            Allocation allocation = await RelayService.Instance.CreateAllocationAsync(3);

            RelayServerData relayServerData = new RelayServerData(allocation, "dtls");

            // The relay data goes on the transport before Host calls StartHost, so the host
            // listens through this allocation.
            NetworkManager.Singleton.GetComponent<UnityTransport>().SetRelayServerData(relayServerData);

            // The join code is also used as the game ID, and other players enter it to join.
            joinCode = await RelayService.Instance.GetJoinCodeAsync(allocation.AllocationId);

            gameManager.gameID = joinCode;
            Host();
            // Queue registration starts only after hosting has begun, and a failed request is only
            // logged.
            if (isPublicQueue)
            {
                StartCoroutine(RegisterQueue());
            }
        }
        catch (RelayServiceException)
        {
            SceneManager.LoadScene("Main Menu");
        }

    }

    public async void RelayJoin(string code)
    {
        try
        {
            // If the Relay service rejects the code, a RelayServiceException is raised, and the
            // catch below logs it and returns the player to the main menu.
            JoinAllocation joinAllocation = await RelayService.Instance.JoinAllocationAsync(code);

            RelayServerData relayServerData = new RelayServerData(joinAllocation, "dtls");

            NetworkManager.Singleton.GetComponent<UnityTransport>().SetRelayServerData(relayServerData);
            joinCode = code;
            Join();
        }
        catch (RelayServiceException e)
        {
            Debug.Log(e);
            SceneManager.LoadScene("Main Menu");
        }
        
    }

    private IEnumerator RegisterQueue()
    {
        WWWForm form = new WWWForm();

        form.AddField("code", joinCode);

        // Posts the join code as the field "code", and the response body is never read.
        using (UnityWebRequest www = UnityWebRequest.Post(KunfoglaloURLs.calmenoNet + "/kunfoglalo/gamedata/registerqueue.php", form))
        {
            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.Log(www.error);
                yield break;
            }
        }
    }

    public void Host()
    {
        NetworkManager.Singleton.StartHost();
        OnJoinGame();
        // Admin objects appear only for private games started by this host.
        if (!isPublicQueue)
        { 
            adminObjects.SetActive(true);
        }
    }

    public void Join()
    {
        NetworkManager.Singleton.StartClient();
        OnJoinGame();
    }

    private void OnJoinGame()
    {
        joinCodeText.text = joinCode;
    }
}
