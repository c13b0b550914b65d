using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class GaltedexGameManager : NetworkBehaviour
{
    [Header("Managers")]
    [SerializeField] KunfoglaloNetworkManager networkManager;
    [SerializeField] MapGenerator mapGenerator;
    [SerializeField] QuizManager quizManager;
    [SerializeField] MenuCanvas menuCanvas;
    [SerializeField] MusicManager musicManager;
    [SerializeField] CardAnimation cardAnimation;

    [Space]
    [Header("Game Data")]
    [SerializeField] string[] randomNames;
    [SerializeField] string[] playerTags;
    [SerializeField] public string gameID;

    [Space]
    [Header("References")]
    [SerializeField] Transform questionPacksContent;
    [SerializeField] GameObject menuEnvironment;
    [SerializeField] GameObject endgameCanvas;
    [SerializeField] GameObject[] endgamePlayers;
    [SerializeField] GameObject xpCanvas;
    [SerializeField] TMP_Text endGameLevel;
    [SerializeField] TMP_Text endGameXP;
    [SerializeField] Slider endGameXPSlider;

    [Space]
    [Header("Auto Start")]
    [SerializeField] TMP_Text autoStartText;
    [SerializeField] int autoStartTime;
    [SerializeField] GameObject p_bot;

    string mapSeed = "";
    List<NetworkPlayer> players = new List<NetworkPlayer>();
    List<Hexagon> hexagons = new List<Hexagon>();

    List<string> attackTurns = new List<string>();
    List<string> events = new List<string>();

    Vector3 startPoint;
    int numCastles;

    bool redX;
    bool greenX;
    bool blueX;
    bool yellowX;

    bool peace;
    bool lemur;

    /// <summary>
    /// Writes from a client are ignored; only the server sets the seed.
    /// </summary>
    public string MapSeed { get { return mapSeed; } set { if (IsServer) mapSeed = value; } }
    public List<NetworkPlayer> Players { get { return players; } }
    public List<Hexagon> Hexagons { get { return hexagons; } set { if (IsServer) hexagons = value; } }
    /// <summary>
    /// Recomputed on every access from hexes with no owner.
    /// </summary>
    Hexagon[] WhiteHexagons 
    { 
        get 
        { 
            List<Hexagon> whiteHexs = new List<Hexagon>();
            foreach (Hexagon hex in hexagons)
            {
                if (hex.Owner == null)
                {
                    whiteHexs.Add(hex);
                }
            }

            return whiteHexs.ToArray();
        }
    }

    [Space]
    [Header("Attack")]
    [SerializeField] Hexagon attackedHexagon;
    [SerializeField] NetworkPlayer attacker;
    [SerializeField] NetworkPlayer defender;

    public bool IsBattle { get { return isBattle; } }
    bool isBattle;

    public override void OnNetworkSpawn()
    {
        if (IsServer)
        {
            if (networkManager.isPublicQueue)
            {
                EnableAutoStartCountDownClientRpc();
                CountDownAutoStart();
            }
        }
    }

    [ServerRpc(RequireOwnership = false)]
    public void JoinGameServerRpc(NetworkObjectReference _player, string username)
    {
        NetworkPlayer player = ((GameObject)_player).GetComponent<NetworkPlayer>();
        // Tags are handed out in join order, so the first joiner gets playerTags[0].
        string tag = playerTags[players.Count];
        player.gameObject.tag = tag;
        // Strips the six-character "Player" suffix, e.g. "RedPlayer" becomes "Red".
        player.SetupPlayerClientRpc(tag.Substring(0, tag.Length - 6));

        players.Add(player);

        player.Name = VerifyName(username, player);
    }

    string VerifyName(string name, NetworkPlayer player)
    {
        string playerName = "";
        // Names over 16 characters are cut for display while the full name is kept in CalmenoName
        // for the XP request. A null name falls through to the guest branch.
        if (name != null && name.Length > 16)
        {
            playerName = name.Substring(0, 16);
            player.CalmenoName = name;
        }
        else if (string.IsNullOrEmpty(name))
        {
            // The upper bound is exclusive, giving Guest#1000 to Guest#9998, and an empty
            // CalmenoName.
            playerName = "Guest#" + UnityEngine.Random.Range(1000, 9999).ToString();
            player.CalmenoName = "";
        }
        else
        {
            playerName = name;
            player.CalmenoName = name;
        }

        return playerName;
    }

    public void StartGame()
    {
        // Fewer than two players cannot start a game.
        if (!IsServer || players.Count < 2)
        {
            return;
        }

        quizManager.RegisterGame(gameID, menuCanvas.GetQuestionPacks());

        float FOV;
        float angle;
        mapGenerator.GenerateMap(mapSeed, ref startPoint, out FOV, out angle);

        menuEnvironment.GetComponent<NetworkObject>().Despawn();

        musicManager.PlayMusic("Hódítás");

        for (int i = 0; i < players.Count; i++)
        {
            NetworkPlayer player = players[i];
            player.ToggleComponent<Camera>(true);
            player.SetCameraFOVClientRpc(FOV);
            player.Teleport(startPoint, new Vector3(angle, 0f, 0f));
            player.ToggleComponent<CameraController>(false);
            player.SetScoreTextClientRpc(i, player.Name);
            player.GetComponent<PlayerCardManager>().RollFirstCards();
        }

        // One castle per player; the game ends when a single castle is left.
        numCastles = players.Count;

        AddEvent("GlobalTiebreaker");

        StartCoroutine(RemoveQueueWebRequest());

        // Invoked by name after 10 seconds, so the method name must stay in step with this string.
        quizManager.Invoke("SetFirstCardsReady", 10f);
    }

    IEnumerator RemoveQueueWebRequest()
    {
        WWWForm form = new WWWForm();
        form.AddField("code", gameID);

        string url = KunfoglaloURLs.calmenoNet + "/kunfoglalo/gamedata/deletequeue.php";

        using (UnityWebRequest www = UnityWebRequest.Post(url, form))
        {
            yield return www.SendWebRequest();

            // A failed request is only logged and the game goes on.
            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.Log(www.error);
            }
        }
    }

    [ClientRpc]
    void EnableAutoStartCountDownClientRpc()
    {
        autoStartText.gameObject.SetActive(true);
    }

    void CountDownAutoStart()
    {
        // Decrements before sending, so an autoStartTime of 5 shows 4, 3, 2, 1, 0. Bots spawn at 0
        // and the game starts 3 seconds later.
        CountDownAutoStartClientRpc(--autoStartTime);

        if (autoStartTime == 0)
        {
            SpawnBots();
            Invoke("StartGame", 3f);
        }
        else
        {
            Invoke("CountDownAutoStart", 1f);
        }
    }

    [ClientRpc]
    void CountDownAutoStartClientRpc(int sec)
    {
        autoStartText.text = string.Format("Starting in {0}", sec);
    }

    void SpawnBots()
    {
        if (!IsServer)
        {
            return;
        }

        int n = players.Count;
        // Fills the lobby up to three players; with three or more already joined no bot is
        // spawned.
        for (int i = 0; i < 3 - n; i++)
        {
            GameObject bot = Instantiate(p_bot);
            bot.GetComponent<NetworkObject>().Spawn();
        }
    }

    public void LeaveOutRandomPlayer()
    {
        if (!IsServer)
        {
            return;
        }

        int i = UnityEngine.Random.Range(0, players.Count);

        // Indexes 0 to 3 map to the red, green, blue and yellow flags; the index is drawn below
        // players.Count, so only as many colours as there are players can be picked.
        switch (i)
        {
            case 0:
                redX = true;
                break;
            case 1:
                greenX = true;
                break;
            case 2:
                blueX = true;
                break;
            case 3:
                yellowX = true;
                break;
            default:
                break;
        }
    }

    public void LeaveOutPlayer(string color)
    {
        switch (color)
        {
            case "red":
                redX = true;
                break;
            case "green":
                greenX = true;
                break;
            case "blue":
                blueX = true;
                break;
            case "yellow":
                yellowX = true;
                break;
        }
    }

    /// <summary>
    /// Each left-out flag is consumed on first use, so a LeaveOut call skips exactly one claim or
    /// attack turn of that colour.
    /// </summary>
    bool IsPlayerLeftOut(string tag)
    {
        if (tag == "RedPlayer" && redX)
        {
            redX = false;
            return true;
        }
        if (tag == "GreenPlayer" && greenX)
        {
            greenX = false;
            return true;
        }
        if (tag == "BluePlayer" && blueX)
        {
            blueX = false;
            return true;
        }
        if (tag == "YellowPlayer" && yellowX)
        {
            yellowX = false;
            return true;
        }

        return false;
    }

    void PlayXAnimation(string tag)
    {
        foreach (NetworkPlayer player in players)
        {
            player.GetComponent<PlayerCardManager>().PlayXAnimationClientRpc(tag);
        }

        // Resumes the event queue 3 seconds after the skip animation.
        NextEvent(3);
    }

    public void EnablePeace()
    {
        if (!IsServer)
        {
            return;
        }

        peace = true;
    }

    public void EnableLemur()
    {
        if (!IsServer)
        {
            return;
        }

        lemur = true;
    }

    void Lemur(bool positive)
    {
        foreach (NetworkPlayer player in players)
        {
            // One RPC per player, each carrying that player's object so every client updates that
            // player's card canvas.
            LemurClientRpc(player.gameObject, positive);
        }

        if (positive)
        {
            Invoke("ClaimAttackedHexagon", 2f);
        }
        else
        {
            NextEvent(2f);
        }
    }

    [ClientRpc]
    void LemurClientRpc(NetworkObjectReference _player, bool positive)
    {
        GameObject player = _player;

        if (positive)
        {
            player.transform.Find("CardCanvas").Find("BigCard1").GetComponent<Image>().sprite = Resources.Load<Sprite>("Cards/Lemur_Positive");
        }
        else
        {
            player.transform.Find("CardCanvas").Find("BigCard1").GetComponent<Image>().sprite = Resources.Load<Sprite>("Cards/Lemur_Negative");
        }

        player.transform.Find("CardCanvas").GetComponent<Animator>().Play("X");
    }

    public void AddEvent(string eventName)
    {
        if (!IsServer)
        {
            return;
        }

        // Substring match on the colour, so an event such as "BluePlayerAttack" is silently
        // dropped when no object carries the BluePlayer tag.
        if (eventName.Contains("Red") && GameObject.FindGameObjectWithTag("RedPlayer") == null)
        {
            return;
        }
        if (eventName.Contains("Green") && GameObject.FindGameObjectWithTag("GreenPlayer") == null)
        {
            return;
        }
        if (eventName.Contains("Blue") && GameObject.FindGameObjectWithTag("BluePlayer") == null)
        {
            return;
        }
        if (eventName.Contains("Yellow") && GameObject.FindGameObjectWithTag("YellowPlayer") == null)
        {
            return;
        }

        events.Add(eventName);
    }

    [ClientRpc]
    void AddEventClientRpc(string eventName)
    {
    }

    public void InsertEvent(string eventName)
    {
        if (!IsServer)
        {
            return;
        }

        // Puts the event at the front so it runs before anything already queued.
        events.Insert(0, eventName);
    }

    [ClientRpc]
    void ClearEventsClientRpc()
    {
    }

    public void NextEvent(object[] parameters = null)
    {
        if (!IsServer)
        {
            return;
        }

        if (events.Count == 0)
        {
            return;
        }

        string eventName = events[0];
        events.RemoveAt(0);

        // Event names are resolved by reflection, so each queued name must match a public instance
        // method of this class, and parameters must fit its signature. Renaming or making such a
        // method private breaks the queue at run time.
        typeof(GaltedexGameManager).GetMethod(eventName).Invoke(this, parameters);
    }

    public void NextEvent(float time, object[] parameters = null)
    {
        if (!IsServer)
        {
            return;
        }

        StartCoroutine(WaitBeforeNextEvent(time, parameters));
    }

    IEnumerator WaitBeforeNextEvent(float time, object[] parameters)
    {
        yield return new WaitForSeconds(time);
        NextEvent(parameters);
    }

    [ClientRpc]
    public void NextEventClientRpc()
    {
    }

    public void Wait()
    {

    }

    public void GlobalTiebreaker()
    {
        NextEventClientRpc();
        // With no unowned hexes left, the claiming phase ends and battle begins.
        if (WhiteHexagons.Length != 0)
        {
            quizManager.TieBreaker();
        }
        else
        {
            Battle();
        }
    }

    public void GlobalBasic()
    {
        NextEventClientRpc();
        // A basic round needs more unowned hexes than players; otherwise it falls back to a
        // tiebreaker.
        if (WhiteHexagons.Length > players.Count)
        {
            quizManager.Basic();
        }
        else
        {
            GlobalTiebreaker();
        }
    }

    public void SetAttackTurns()
    {
        if (!IsServer)
        {
            return;
        }

        foreach (string attackTurn in attackTurns)
        {
            events.Add(attackTurn);
        }

        // Re-queues itself after the turns so the attack cycle repeats until the game ends.
        events.Add("SetAttackTurns");

        NextEvent();
    }

    void ClaimCastle(string tag)
    {
        GameObject playerObj = GameObject.FindGameObjectWithTag(tag);

        if (playerObj == null)
        {
            NextEvent();
            return;
        }

        NetworkPlayer player = playerObj.GetComponent<NetworkPlayer>();
        player.GetComponent<ObjectSelectorController>().SetAttackMode(ObjectSelectorController.AttackMode.Castle);
        player.ToggleComponent<ObjectSelectorController>(true);
        player.ToggleComponent<CameraController>(true);
    }

    public void ClaimEmpire(GameObject lost, GameObject winner)
    {
        // Iterates over a copy so the loop does not rely on the lost player's Empire list staying
        // unchanged while its hexes are claimed.
        List<Hexagon> empire = new List<Hexagon>(lost.GetComponent<NetworkPlayer>().Empire);

        winner.GetComponent<NetworkPlayer>().Score -= 2;

        foreach (Hexagon hex in empire)
        {

            hex.Claim(winner, false);
        }

        numCastles--;

        // Only one castle remaining ends the game; otherwise the queue resumes after 3 seconds.
        if (numCastles == 1)
        {
            Invoke("GameOver", 3f);
        }
        else
        {
            NextEvent(3f);
        }
    }

    public void RedPlayerClaimCastle()
    {
        ClaimCastle("RedPlayer");
    }

    public void GreenPlayerClaimCastle()
    {
        ClaimCastle("GreenPlayer");
    }

    public void BluePlayerClaimCastle()
    {
        ClaimCastle("BluePlayer");
    }

    public void YellowPlayerClaimCastle()
    {
        ClaimCastle("YellowPlayer");
    }

    void ClaimRandom(string tag)
    {
        NetworkPlayer player = GameObject.FindGameObjectWithTag(tag).GetComponent<NetworkPlayer>();
        player.GetComponent<ObjectSelectorController>().SetAttackMode(ObjectSelectorController.AttackMode.Whitespace);
        Hexagon[] validatedHexagons = player.GetComponent<ObjectSelectorController>().WhitespaceAttack(player);
        validatedHexagons[UnityEngine.Random.Range(0, validatedHexagons.Length)].Claim(player.gameObject, true);
    }

    public void RedPlayerClaimRandom()
    {
        ClaimRandom("RedPlayer");
    }

    public void GreenPlayerClaimRandom()
    {
        ClaimRandom("GreenPlayer");
    }

    public void BluePlayerClaimRandom()
    {
        ClaimRandom("BluePlayer");
    }

    public void YellowPlayerClaimRandom()
    {
        ClaimRandom("YellowPlayer");
    }

    void ClaimWhitespace(string tag)
    {
        GameObject playerObj = GameObject.FindGameObjectWithTag(tag);

        if (playerObj == null)
        {
            NextEvent();
            return;
        }

        if (IsPlayerLeftOut(tag))
        {
            PlayXAnimation(tag);
            return;
        }

        NetworkPlayer player = playerObj.GetComponent<NetworkPlayer>();
        player.GetComponent<ObjectSelectorController>().SetAttackMode(ObjectSelectorController.AttackMode.Whitespace);
        player.GetComponent<NetworkPlayer>().ToggleComponent<ObjectSelectorController>(true);
        player.GetComponent<NetworkPlayer>().ToggleComponent<CameraController>(true);
    }

    public void RedPlayerClaimWhitespace()
    {
        ClaimWhitespace("RedPlayer");
    }

    public void GreenPlayerClaimWhitespace()
    {
        ClaimWhitespace("GreenPlayer");
    }

    public void BluePlayerClaimWhitespace()
    {
        ClaimWhitespace("BluePlayer");
    }

    public void YellowPlayerClaimWhitespace()
    {
        ClaimWhitespace("YellowPlayer");
    }

    public void Attack(string tag)
    {
        GameObject playerObj = GameObject.FindGameObjectWithTag(tag);

        if (playerObj == null)
        {
            NextEvent();
            return;
        }

        if (IsPlayerLeftOut(tag))
        {
            PlayXAnimation(tag);
            return;
        }

        NetworkPlayer player = playerObj.GetComponent<NetworkPlayer>();
        player.GetComponent<ObjectSelectorController>().SetAttackMode(ObjectSelectorController.AttackMode.AttackHexagon);
        player.GetComponent<NetworkPlayer>().ToggleComponent<ObjectSelectorController>(true);
        player.GetComponent<NetworkPlayer>().ToggleComponent<CameraController>(true);
    }

    public void RedPlayerAttack()
    {
        Attack("RedPlayer");
    }

    public void GreenPlayerAttack()
    {
        Attack("GreenPlayer");
    }

    public void BluePlayerAttack()
    {
        Attack("BluePlayer");
    }

    public void YellowPlayerAttack()
    {
        Attack("YellowPlayer");
    }

    public void Battle()
    {
        if (!IsServer)
        {
            return;
        }

        isBattle = true;

        // Drops any events still pending from the claiming phase so only attack turns run from
        // here on.
        events = new List<string>();

        SetAttackTurns();

        musicManager.StartBattle();
        musicManager.PlayMusic("Csata");
    }

    public void AddAttackTurn(string attackTurn)
    {
        if (!IsServer)
        {
            return;
        }

        attackTurns.Add(attackTurn);
    }

    public void SetAttackedHexagon(Hexagon attackedHexagon, NetworkPlayer attacker, NetworkPlayer defender)
    {
        if (!IsServer)
        {
            return;
        }

        this.attackedHexagon = attackedHexagon;
        this.attacker = attacker;
        this.defender = defender;
    }

    public void CreateQuestion(NetworkPlayer attacker, NetworkPlayer defender)
    {
        // Peace is consumed once: the question is skipped and the queue advances after 3 seconds.
        if (peace)
        {
            peace = false;
            cardAnimation.FloatCard("Peace");
            NextEvent(3f);
        }
        else
        {
            quizManager.Basic(attacker, defender);
        }
    }

    public void TieBreaker()
    {
        quizManager.TieBreaker(attacker, defender);
    }

    public void ClaimAttackedHexagon()
    {
        if (!lemur)
        {
            attackedHexagon.Claim(attacker.gameObject, true);
        }
        else
        {
            lemur = false;
            // Range(0, 2) returns 0 or 1, an even chance. The lemur flag is cleared first, so a
            // positive result that calls back into this method claims the hex normally.
            int i = UnityEngine.Random.Range(0, 2);
            if (i == 0)
            {
                Lemur(false);
            }
            else
            {
                Lemur(true);
            }
        }
    }

    void GameOver()
    {
        if (!IsServer)
        {
            return;
        }

        List<NetworkPlayer> sortedPlayers = new List<NetworkPlayer>();

        foreach (NetworkPlayer player in players)
        {
            sortedPlayers.Add(player);
        }

        // Ranks are by score, highest first, and each rank fills the endgame slot of the same
        // index.
        sortedPlayers = sortedPlayers.OrderByDescending(p => p.Score).ToList();

        for (int i = 0; i < sortedPlayers.Count; i++)
        {
            AddPlayerGameOverClientRpc(i, sortedPlayers[i].Name, sortedPlayers[i].Score.ToString());
            AddXP(sortedPlayers[i]);
        }

        EndGameClientRpc();
    }

    [ClientRpc]
    void AddPlayerGameOverClientRpc(int i, string name, string score)
    {
        endgamePlayers[i].transform.Find("Name").GetComponent<TMP_Text>().text = name;
        endgamePlayers[i].transform.Find("Score").GetComponent<TMP_Text>().text = score;
        endgamePlayers[i].SetActive(true);
    }

    [ClientRpc]
    void EndGameClientRpc()
    {
        endgameCanvas.SetActive(true);
    }

    void AddXP(NetworkPlayer player)
    {
        StartCoroutine(AddXPWebRequest(player));
    }

    IEnumerator AddXPWebRequest(NetworkPlayer player)
    {
        // Ten XP per point, e.g. a score of 7 sends 70.
        int xp = player.Score * 10;

        WWWForm form = new WWWForm();
        form.AddField("username", player.CalmenoName);
        form.AddField("xp", xp);

        string url = KunfoglaloURLs.calmenoNet + "/kunfoglalo/gamedata/addxp.php";

        using (UnityWebRequest www = UnityWebRequest.Post(url, form))
        {
            yield return www.SendWebRequest();

            // A reply of "NULL" or a failed request leaves the end screen without an XP panel. A
            // successful reply is read as "level;xp".
            if (www.result != UnityWebRequest.Result.Success || www.downloadHandler.text == "NULL")
            {
                yield break;
            }

            string[] levelAndXP = www.downloadHandler.text.Split(';');

            AddXPClientRpc(player.gameObject, int.Parse(levelAndXP[0]), int.Parse(levelAndXP[1]), xp);
        }
    }

    [ClientRpc]
    void AddXPClientRpc(NetworkObjectReference playerReference, int oldLevel, int oldXP, int xp)
    {
        // Sent to every client, but only the client owning this player shows the XP panel.
        if (!((GameObject)playerReference).GetComponent<NetworkObject>().IsLocalPlayer)
        {
            return;
        }

        endGameLevel.text = oldLevel.ToString();
        endGameXP.text = oldXP.ToString() + "/100";

        StartCoroutine(ShowXP(oldLevel, oldXP, xp));
    }

    IEnumerator ShowXP(int oldLevel, int oldXP, int xp)
    {
        // Waits 6 seconds before showing the XP panel, then 1 more second before it starts
        // filling.
        yield return new WaitForSeconds(6f);
        xpCanvas.SetActive(true);
        yield return new WaitForSeconds(1f);

        StartCoroutine(AnimateXP(oldLevel, oldXP, xp));
    }

    IEnumerator AnimateXP(int oldLevel, int oldXP, int xp)
    {
        int currentXP = oldXP;
        int currentLevel = oldLevel;

        // Spreads the animation over about 3 seconds in total, e.g. 70 XP ticks every 0.043
        // seconds. With xp of 0 or less the loop never runs.
        float t = 3f / xp;

        while (xp > 0)
        {
            // The step taken at 99 resets to 0 and raises the level instead of showing 100, e.g.
            // oldXP 98 with 3 XP shows 99, then 0 at the next level, then 1.
            if (currentXP < 99)
            {
                endGameXP.text = (++currentXP).ToString() + "/100";
                endGameXPSlider.value = currentXP;
            }
            else
            {
                currentXP = 0;
                endGameXP.text = "0/100";
                endGameLevel.text = (++currentLevel).ToString();
            }

            xp--;
            yield return new WaitForSeconds(t);
        }
    }
}
