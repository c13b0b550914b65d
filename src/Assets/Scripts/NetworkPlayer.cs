/*
 * Keeps one player's state in sync between the server and the clients and drives that player's HUD
 * and camera. The property setters take effect only on the server, and several of them push the
 * new value to clients through ClientRpcs that update on-screen text. On spawn, the local player
 * binds its name field and, after a short delay, asks the game manager to join it. Other players
 * disable their camera and audio listener, unless they are bots, then take a free name slot and
 * ask the server to broadcast their name. Each ClientRpc does nothing when the NetworkManager is
 * missing or not listening.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using TMPro;
using Unity.Netcode;
using UnityEngine;

public class NetworkPlayer : NetworkBehaviour
{
    [SerializeField] private TMP_Text moneyText, productsText, sellsText, taxText;
    TMP_Text scoreText;
    GaltedexGameManager gameManager;
    [SerializeField] private string _name;
    [SerializeField] private string calmenoName;
    [SerializeField] private int money;
    [SerializeField] private int products;
    [SerializeField] private int score;
    [SerializeField] private Color playerColor;
    [SerializeField] private Hexagon playerBase;
    [SerializeField] private Hexagon castle;
    [SerializeField] private List<Hexagon> empire = new List<Hexagon>();
    [SerializeField] private bool isBot;

    [SerializeField] private TMP_InputField nameInput;


    /// <summary>
    /// Writes on a client are silently ignored. On the server the value is stored and then sent to
    /// every client's name input.
    /// </summary>
    public string Name
    {
        get { return _name; }
        set
        {
            if (IsServer)
            {
                _name = value;
                OnNameChangeClientRpc(value);
            }
        }
    }

    /// <summary>
    /// Server-only write with no client sync, so clients keep whatever value they already had.
    /// </summary>
    public string CalmenoName { get { return calmenoName; } set { if (IsServer) { calmenoName = value; } } }

    /// <summary>
    /// Clients receive only the formatted text in moneyText. Their own money field is not updated
    /// by the RPC.
    /// </summary>
    public int Money
    {
        get { return money; }
        set
        {
            if (IsServer)
            {
                money = value;
                OnMoneyChangeClientRpc(value);
            }
        }
    }
    public int Products { get { return products; } set { if (IsServer) { products = value; } } }

    /// <summary>
    /// On clients scoreText is assigned only by SetScoreTextClientRpc, so that call must reach a
    /// client before its first score update.
    /// </summary>
    public int Score
    {
        get { return score; }
        set
        {
            if (IsServer)
            {
                score = value;
                OnScoreChangeClientRpc(score);
            }
        }
    }

    /// <summary>
    /// Only r, g and b are sent. Clients rebuild the colour with the three-argument constructor,
    /// which sets alpha to 1.
    /// </summary>
    public Color PlayerColor
    {
        get { return playerColor; }
        set
        {
            if (IsServer)
            {
                playerColor = value;

                // Can't serialize a Color so we use a float array
                OnPlayerColorChangeClientRpc(new float[] { value.r, value.g, value.b });
            }
        }
    }

    /// <summary>
    /// Base, Castle and Empire are server-only writes and are never sent to clients.
    /// </summary>
    public Hexagon Base { get { return playerBase; } set { if (IsServer) { playerBase = value; } } }

    public Hexagon Castle { get { return castle; } set { if (IsServer) { castle = value; } } }


    public List<Hexagon> Empire { get { return empire; } set { if (IsServer) { empire = value; } } }

    public bool IsBot { get { return isBot; } }

    [ClientRpc]
    void OnPlayerColorChangeClientRpc(float[] newColor)
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
            return;

        playerColor = new Color(newColor[0], newColor[1], newColor[2]);
    }


    [ClientRpc]
    void OnScoreChangeClientRpc(int newScore)
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
            return;

        scoreText.text = newScore.ToString();
    }

    [ClientRpc]
    void OnMoneyChangeClientRpc(int newValue)
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
            return;

        // Separate money numbers by spaces for readability
        string separated_money_value = newValue.ToString();
        // Inserting from the right keeps the indices still to be visited valid. For "1234567"
        // (length 7), i=4 gives "1234 567", then i=1 gives "1 234 567", then i=-2 ends the loop.
        for (int i = separated_money_value.Length - 3; i > 0; i -= 3)
        {
            separated_money_value = separated_money_value.Insert(i, " ");
        }
        moneyText.text = separated_money_value;
    }

    
    [ClientRpc]
    void OnNameChangeClientRpc(string newName)
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
            return;

        try {

            nameInput.text = newName;

        }
        catch {}

    }


    public override void OnNetworkSpawn()
    {
        // Requires an object tagged GameManager in the scene, otherwise this call throws.
        gameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GaltedexGameManager>();

        if (IsLocalPlayer)
        {
            // The local player always uses the first slot under NameInputs.
            nameInput = GameObject.FindGameObjectWithTag("NameInputs").transform.GetChild(0).Find("Name").GetComponent<TMP_InputField>();
            // Invoke looks SetupPlayer up by its name string, so renaming that method breaks this
            // call without a compile error.
            Invoke("SetupPlayer", .05f);   // Dirty solution but fast
        }
        else
        {
            // For human players seen remotely, turning these off leaves the local player's camera
            // as the one rendering and keeps a single active audio listener.
            if (GetComponent<NetworkBot>() == null)
            {
                GetComponent<Camera>().enabled = false;
                GetComponent<AudioListener>().enabled = false;
            }

            Transform nameInputs = GameObject.FindGameObjectWithTag("NameInputs").transform;

            // Takes the first inactive slot, so the order in which players spawn on this client
            // decides their slot. If every slot is active, nameInput stays unset and no name is
            // requested.
            for(int i = 0; i < nameInputs.childCount; i++)
            {
                Transform child = nameInputs.GetChild(i);
                if(!child.gameObject.activeSelf)
                {
                    child.gameObject.SetActive(true);
                    nameInput = child.Find("Name").GetComponent<TMP_InputField>();

                    // RequireOwnership is false on this RPC because a non-owner client makes the
                    // call.
                    SetNameDisplayServerRpc(i);

                    break;
                }
            }
        }
    }

    private void SetupPlayer()
    {
        Login login =  GameObject.FindGameObjectWithTag("Login").GetComponent<Login>();
        // The username comes from the scene object tagged Login.
        gameManager.JoinGameServerRpc(gameObject, login.username);
    }

    [ClientRpc]
    public void SetupPlayerClientRpc(string playerColor)
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
            return;

        if (IsLocalPlayer) // just remove the canvas that says the game is loading
        {
            GameObject canvas = GameObject.FindGameObjectWithTag("QuizCanvas");
            // Passes the colour string to the quiz canvas before hiding it.
            canvas.GetComponent<QuizCanvasController>().playerColor = playerColor;
            canvas.SetActive(false);
        }
    }

    [ServerRpc(RequireOwnership = false)]
    void SetNameDisplayServerRpc(int i)
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
            return;

        // The server replies with its own _name, which is the value the Name setter stored.
        SetNameDisplayClientRpc(i, _name);
    }

    [ClientRpc]
    void SetNameDisplayClientRpc(int i, string name)
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
            return;

        // Every client writes the name into the same slot index i.
        GameObject.FindGameObjectWithTag("NameInputs").transform.GetChild(i).Find("Name").GetComponent<TMP_InputField>().text = name;
    }

    [ClientRpc]
    public void SetCameraFOVClientRpc(float fov)
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
            return;

        // Only the owning client's camera is changed.
        if (!IsLocalPlayer)
            return;

        GetComponent<Camera>().fieldOfView = fov;
    }

    [ClientRpc]
    public void SetScoreTextClientRpc(int i, string name)
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
            return;

        // Slot i maps to child i+1, so player 0 uses child 1.
        Transform child = GameObject.FindGameObjectWithTag("ScoreCanvas").transform.GetChild(i + 1);

        scoreText = child.Find("Score").GetComponent<TMP_Text>();

        child.transform.Find("Name").GetComponent<TMP_Text>().text = name;

        child.gameObject.SetActive(true);
    }

    /// <summary>
    /// destination is an absolute position. rot defaults to zero, which leaves the rotation
    /// unchanged.
    /// </summary>
    public void Teleport(Vector3 destination, Vector3 rot = new Vector3())
    {
        if (!IsServer) { return; }

        TeleportClientRpc(destination, rot);
    }


    [ClientRpc]
    void TeleportClientRpc(Vector3 destination, Vector3 rot)
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
            return;

        transform.position = destination;
        // Rotate adds rot to the current rotation instead of setting it.
        transform.Rotate(rot);
    }

    public void ToggleComponent<T>(bool toggle, float time = 0)
    {
        if (!IsServer) { return; }

        // The type travels as a string. typeof(Camera).ToString() gives "UnityEngine.Camera",
        // which matches the case label below, while classes in the global namespace give their
        // bare names.
        StartCoroutine(WaitBeforeToggleComponent(typeof(T).ToString(), toggle, time));
    }

    IEnumerator WaitBeforeToggleComponent(string _type, bool toggle, float time)
    {
        yield return new WaitForSeconds(time);
        // The RPC is sent from the server after the delay, so every client toggles at the same
        // moment.
        ToggleComponentClientRpc(_type, toggle);
    }

    [ClientRpc]
    void ToggleComponentClientRpc(string _type, bool toggle)
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
            return;

        // Only these three types are handled. Any other name only logs an error.
        switch (_type)
        {
            case "UnityEngine.Camera":

                // Remote copies never enable their camera.
                if (!IsLocalPlayer) { break; }
                GetComponent<Camera>().enabled = toggle;
                break;

            case "CameraController":
                GetComponent<CameraController>().enabled = toggle;
                break;

            case "ObjectSelectorController":
                GetComponent<ObjectSelectorController>().enabled = toggle;
                break;


            default:
                Debug.LogError("The component " + _type + " is not assigned in the NetworkPlayer.");
                break;
        }
    }

    public void AddSells(int sells)
    {
        if (!IsServer) { return; }

        AddSellsClientRpc(sells);
    }

    [ClientRpc]
    void AddSellsClientRpc(int sells)
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
            return;

        // Adds to the number already shown. int.Parse throws if sellsText does not hold plain
        // integer text.
        sellsText.text = (int.Parse(sellsText.text) + sells).ToString();
    }

    public void SetTax(int tax)
    {
        if (!IsServer) { return; }

        SetTaxClientRpc(tax);
    }

    [ClientRpc]
    private void SetTaxClientRpc(int tax)
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
            return;

        taxText.text = tax.ToString();
    }





    // SUMMARY POPUP LOGIC
    public void WeekSummary()
    {
    }

    [ClientRpc]
    private void WeekSummaryClientRpc(int products, int sells)
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
            return;

        // Runs the summary animation on each client with the counts sent by the server.
        StartCoroutine(AnimateStatChanges(products, sells));
    }

    IEnumerator AnimateStatChanges(int products, int sells)
    {
        // initial delay
        yield return new WaitForSeconds(1.5f);

        // animate every product turning into a sell
        for (int i = 0; i < products; i++)
        {
            productsText.text = (int.Parse(productsText.text) + 1).ToString();
            // Each step lasts 1.5 / products seconds, so the whole count-up takes about 1.5 s.
            // With products=3, there are three steps of 0.5 s. With products=0, the loop body
            // never runs, so that division is never evaluated.
            yield return new WaitForSeconds(1.5f / products);
        }

        yield return new WaitForSeconds(1);

        // show how much money made
        int min = Math.Min(products, sells);
        // The loop runs once per product that was sold, capped by whichever of the two counts is
        // smaller. For products=4 and sells=2, it runs twice, with steps of 0.75 s.
        for (int i = 0; i < min; i++)
        {
            productsText.text = (int.Parse(productsText.text) - 1).ToString();
            sellsText.text = (int.Parse(sellsText.text) - 1).ToString();
            moneyText.text = (int.Parse(moneyText.text.Replace(" ", "").Substring(moneyText.text.Length - 2)) + 50).ToString() + "$";
            yield return new WaitForSeconds(1.5f / min);
        }
    }
}
