/*
 * Runs one networked board tile whose state changes only on the server, which mirrors visuals to
 * clients through ClientRpcs. Claim settles a capture in a fixed order: a possible event from the
 * owner's CountryApple tiles, then the shield, then Well scoring, then castle towers, and finally
 * the ownership change and payout. Attack and Claim pass control back to GaltedexGameManager
 * through its SetAttackedHexagon, CreateQuestion, NextEvent and StopAllCoroutines calls. Colour
 * fades share colorDifference and floatColorCoroutine, so starting a new fade replaces the one
 * already running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

public class Hexagon : NetworkBehaviour
{
    public enum HexagonType
    {
        Default,
        Castle,
        CountryApple,
        Trebuchet,
        Well,
        Church
    }

    [SerializeField] private Animator animator;
    [SerializeField] private GameObject king;
    [SerializeField] private GameObject queen;
    [SerializeField] private GameObject owner;
    /// <summary>
    /// Filled only by SetNeighbours on the server and never cleared, so each call appends to what
    /// is already here.
    /// </summary>
    [SerializeField] private List<Hexagon> neighbours = new List<Hexagon>();
    [SerializeField] private Vector2 coordinates;
    [SerializeField] private bool attackable;
    [SerializeField] private bool shield;
    [SerializeField] private bool isBase;
    [SerializeField] private int towers;
    [SerializeField] private bool orszagalma;
    [SerializeField] private bool katapult;
    [SerializeField] private bool templom;
    [SerializeField] private bool well;
    /// <summary>
    /// The new modifier hides the inherited Component.renderer member, so this serialized reference
    /// is what every colour change uses.
    /// </summary>
    [SerializeField] private new MeshRenderer renderer;
    [SerializeField] private int maxY;
    [SerializeField] private int minY;
    [SerializeField] private float price;
    [SerializeField] private HexagonType hexType;
    /// <summary>
    /// Looked up by tag in OnNetworkSpawn, so any setter or method that uses it needs the object to
    /// be spawned first.
    /// </summary>
    private GaltedexGameManager galtedexGameManager;
    /// <summary>
    /// Holds the current phase of the on/off glow and is shared by Blink and BlueBlink.
    /// </summary>
    private bool disco = false;
    /// <summary>
    /// Rises by one on every Well capture, so each capture of this tile is worth more than the one
    /// before.
    /// </summary>
    private int wellValue = 1;
    /// <summary>
    /// The owner's colour, white until the tile is first claimed; fades that restore the tile's
    /// look move back towards it.
    /// </summary>
    private Color hexColor;
    [SerializeField] private int level;
    private Coroutine floatColorCoroutine;
    /// <summary>
    /// The per-step RGB increment that FloatColor adds, written by TransitionColorClientRpc.
    /// </summary>
    private float[] colorDifference = new float[3];

    public GameObject Owner
    {
        get { return owner; }
        set
        {
            if (IsServer)
            {
                owner = value;
                // Drops the last six characters of the owner's tag and uses what is left as the
                // colour key. Clients get the colour as three floats rather than recomputing it.
                Color color = KunfoglaloColors.GetColor(value.tag.Substring(0, value.tag.Length - 6));
                hexColor = color;
                OnOwnerChangeClientRpc(new float[]{color.r, color.g, color.b});
            }
        }
    }

    public List<Hexagon> Neighbours
    {
        get { return neighbours; }
    }

    public Vector3 Coordinates
    {
        get { return coordinates; }
        set
        {
            if (IsServer)
            {
                coordinates = value;
            }
        }
    }

    public bool Attackable
    {
        get { return attackable; }
        set
        {
            if (IsServer)
            {
                attackable = value;
                if (value == false)
                {
                    StopAllCoroutines();
                    disco = false;
                }
                else
                {
                    // Only the first human player whose ObjectSelectorController is enabled gets
                    // the golden blink; bots are skipped.
                    foreach (NetworkPlayer player in galtedexGameManager.Players)
                    {
                        if (player.GetComponent<ObjectSelectorController>().enabled && !player.IsBot)
                        {
                            StartCoroutine(Blink(player.gameObject));
                            break;
                        }
                    }
                }
                OnAttackableChangeClientRpc(value);
            }
        }
    }

    [ClientRpc]
    private void OnOwnerChangeClientRpc(float[] playerColor)
    {
        hexColor = new Color(playerColor[0], playerColor[1], playerColor[2]);
    }

    [ClientRpc]
    private void OnAttackableChangeClientRpc(bool value)
    {
        // Clients keep their own copy of the flag. Clearing it also stops any running fade and
        // snaps the material back to hexColor.
        attackable = value;
        if (value == false)
        {
            StopAllCoroutines();
            renderer.material.color = hexColor;
            // Zeroes the shared step so no leftover increment applies to a later fade.
            colorDifference = new float[3];
        }
    }

    public bool Shield
    {
        get { return shield; }
        set
        {
            if (IsServer)
            {
                shield = value;
                OnShieldChangeClientRpc(value);
            }
        }
    }
    [ClientRpc]
    private void OnShieldChangeClientRpc(bool value)
    {
        if (value)
        {
            animator.Play("EnableShield");
        }
        else
        {
            animator.Play("DisableShield");
        }
    }

    public bool IsBase
    {
        get { return isBase; }
        set
        {
            if (IsServer)
            {
                isBase = value;
            }
        }
    }

    public int Towers
    {
        get { return towers; }
        set
        {
            if (IsServer) towers = value;
        }
    }

    public bool Orszagalma
    {
        get { return orszagalma; }
        set
        {
            if (IsServer) orszagalma = value;
        }
    }

    public bool Katapult
    {
        get { return katapult; }
        set
        {
            if (IsServer) katapult = value;
        }
    }

    public bool Templom
    {
        get { return templom; }
        set
        {
            if (IsServer) templom = value;
        }
    }

    public bool Well
    {
        get { return well; }
        set
        {
            if (IsServer) well = value;
        }
    }

    public HexagonType HexType
    {
        get { return hexType; }
    }
    public int Level
    {
        get { return level; }
    }

    public override void OnNetworkSpawn()
    {
        hexColor = new Color(1, 1, 1);
        galtedexGameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GaltedexGameManager>();
    }

    public void SetNeighbours(List<Hexagon> hexagons)
    {
        if (!IsServer) return;
        // Coordinates use an offset grid. Even rows take neighbours in the rows above and below at
        // x and x+1, and odd rows at x and x-1. For example, (3,2) links to (2,2), (4,2), (3,1),
        // (4,1), (3,3) and (4,3).
        float x = Coordinates.x;
        float y = Coordinates.y;
        foreach (Hexagon item in hexagons)
        {
            float otherX = item.Coordinates.x;
            float otherY = item.Coordinates.y;
            // The same-row test matches only x±1, so the tile never adds itself.
            if (otherY == y)
            {
                if (otherX == x + 1 || otherX == x - 1)
                {
                    Neighbours.Add(item);
                    continue;
                }
            }
            if (y % 2 == 0)
            {
                if ((otherX == x || otherX == x + 1) && (otherY == y - 1 || otherY == y + 1))
                {
                    Neighbours.Add(item);
                }
            }
            else
            {
                if ((otherX == x || otherX == x - 1) && (otherY == y - 1 || otherY == y + 1))
                {
                    Neighbours.Add(item);
                }
            }
        }
    }

    public void SetType(HexagonType _type)
    {
        if (!IsServer) return;
        hexType = _type;
        switch (_type)
        {
            case HexagonType.Castle:
                // A castle starts with two towers, which DestroyTower takes down one capture at a
                // time.
                towers = 2;
                ToggleModelClientRpc("Castle", true);
                PlayAnimationClientRpc("BuildCastle");
                // Fades to the owner's colour over 2 seconds, which is 20 steps of 0.1 s.
                TransitionColorClientRpc(new float[] {hexColor.r, hexColor.g, hexColor.b}, 2);
                break;
            case HexagonType.CountryApple:
                ToggleModelClientRpc("Orszagalma", true);
                break;
            case HexagonType.Trebuchet:
                ToggleModelClientRpc("Katapult", true);
                break;
            case HexagonType.Church:
                ToggleModelClientRpc("Church", true);
                break;
            case HexagonType.Well:
                ToggleModelClientRpc("Well", true);
                break;
            default:
                break;
        }
    }

    [ClientRpc]
    private void ToggleModelClientRpc(string modelName, bool b)
    {
        transform.Find(modelName).gameObject.SetActive(b);
    }

    [ClientRpc]
    public void PlayAnimationClientRpc(string animName)
    {
        animator.Play(animName);
    }

    private void DisableCinematic()
    {
        ToggleCinematic(false, 0);
    }

    private void EnableCinematic()
    {
        ToggleCinematic(true, 0);
    }

    public void ToggleCinematic(bool b, float time = 0)
    {
        if (!IsServer) return;
        // The delay runs as a server coroutine, and the camera switch reaches every client only
        // after it has passed.
        StartCoroutine(WaitBeforeToggleCinematic(b, time));
    }

    private IEnumerator WaitBeforeToggleCinematic(bool b, float time)
    {
        yield return new WaitForSeconds(time);
        ToggleCinematicClientRpc(b);
    }

    [ClientRpc]
    private void ToggleCinematicClientRpc(bool b)
    {
        transform.Find("CinematicCam").gameObject.SetActive(b);
    }

    public void Rise()
    {
        // Cancels any pending Lower so the two movements don't alternate. Each call moves 0.1
        // units and reschedules itself about every 16 ms until it clamps at maxY. The code is not
        // gated to the server.
        CancelInvoke("Lower");
        if (transform.position.y < maxY)
        {
            transform.position += new Vector3(0, 0.1f, 0);
            Invoke("Rise", 0.016f);
        }
        else
        {
            transform.position = new Vector3(transform.position.x, maxY, transform.position.z);
        }
    }

    public void Lower()
    {
        // Mirror of Rise: it cancels Rise, steps down by 0.1 units and clamps at minY.
        CancelInvoke("Rise");
        if (transform.position.y > minY)
        {
            transform.position -= new Vector3(0, 0.1f, 0);
            Invoke("Lower", 0.016f);
        }
        else
        {
            transform.position = new Vector3(transform.position.x, minY, transform.position.z);
        }
    }

    private IEnumerator Blink(GameObject player)
    {
        if (!IsServer) yield break;
        ClientRpcParams clientRpcParams = new ClientRpcParams()
        {
            Send = new ClientRpcSendParams()
            {
                TargetClientIds = new ulong[]{player.GetComponent<NetworkObject>().OwnerClientId}
            }
        };
        // The glow goes only to the selecting player's client, while the step back to hexColor
        // goes to every client. The coroutine starts a fresh copy of itself every second until
        // StopAllCoroutines, which the Attackable setter calls when the flag goes false.
        disco = !disco;
        if (disco)
        {
            float[] values = new float[] { KunfoglaloColors.GoldenGlow.r, KunfoglaloColors.GoldenGlow.g, KunfoglaloColors.GoldenGlow.b };
            TransitionColorClientRpc(values, 1, clientRpcParams);
        }
        else
        {
            float[] values = new float[] { hexColor.r, hexColor.g, hexColor.b };
            TransitionColorClientRpc(values, 1);
        }
        yield return new WaitForSeconds(1);
        StartCoroutine(Blink(player));
    }
    
    private void BlueBlink()
    {
        if (!IsServer) return;
        // Repeats through Invoke every 0.5 s, so StopAllCoroutines does not end it.
        // WaitBeforeCreateQuestion ends it with CancelInvoke.
        disco = !disco;
        if (disco)
        {
            float[] values = new float[] { KunfoglaloColors.BlueGlow.r, KunfoglaloColors.BlueGlow.g, KunfoglaloColors.BlueGlow.b };
            TransitionColorClientRpc(values, 0.5f);
        }
        else
        {
            float[] values = new float[] { hexColor.r, hexColor.g, hexColor.b };
            TransitionColorClientRpc(values, 0.5f);
        }
        Invoke("BlueBlink", 0.5f);
    }
    
    [ClientRpc]
    private void TransitionColorClientRpc(float[] c2, float time, ClientRpcParams clientRpcParams = default)
    {
        float[] c1 = new float[] { renderer.material.color.r, renderer.material.color.g, renderer.material.color.b };
        // Splits the fade into 0.1 s steps. With time = 1 there are 10 steps, each adding a tenth
        // of the gap from the current colour to c2.
        float tick = time / 0.1f;
        colorDifference = new float[3];
        
        for (int i = 0; i < 3; i++)
        {
            colorDifference[i] = (c2[i] - c1[i]) / tick;
        }
        // Each FloatColor step replaces this handle with the next link in its chain, so stopping
        // it halts the fade that is running.
        if (floatColorCoroutine != null)
        {
            StopCoroutine(floatColorCoroutine);
        }
        floatColorCoroutine = StartCoroutine(FloatColor(tick));
    }
    
    private IEnumerator FloatColor(float tick)
    {
        Color c = renderer.material.color;
        float r = c.r;
        float g = c.g;
        float b = c.b;

        // Applies one step before checking the count. With tick = 10 the colour changes 10 times
        // and the last change comes about 0.9 s after the first.
        renderer.material.color = new Color(r + colorDifference[0], g + colorDifference[1], b + colorDifference[2]);
        if (tick <= 1) yield break;
        tick--;
        yield return new WaitForSeconds(0.1f);
        floatColorCoroutine = StartCoroutine(FloatColor(tick));
    }

    public void Claim(GameObject player, bool nextEvent)
    {
        if (!IsServer) return;
        // Each CountryApple tile in the current owner's empire gets a 1-in-7 chance
        // (Random.Range(0, 7) returns 0 to 6). The first hit plays its cinematic and ends the
        // capture.
        if (owner != null && nextEvent)
        {
            foreach (Hexagon h in owner.GetComponent<NetworkPlayer>().Empire)
            {
                if (h.HexType == HexagonType.CountryApple)
                {
                    if (UnityEngine.Random.Range(0, 7) == 0)
                    {
                        h.ToggleCinematic(true);
                        h.PlayAnimationClientRpc("Orszagalma");
                        h.ToggleCinematic(false, 4);
                        galtedexGameManager.NextEvent(4.5f);
                        return;
                    }
                }
            }
        }
        // An active shield absorbs this capture and is used up.
        if (Shield && nextEvent)
        {
            Shield = false;
            galtedexGameManager.NextEvent(3);
            return;
        }
        if(hexType == HexagonType.Well)
        {
            // The old owner loses the current value, then the claimer gains the increased one.
            // First capture: the claimer gets +2. Next capture: the previous owner loses 2 and the
            // new claimer gets +3. This scoring happens even when towers then stop the capture.
            if (owner != null) owner.GetComponent<NetworkPlayer>().Score = owner.GetComponent<NetworkPlayer>().Score - wellValue;
            wellValue++;
            player.GetComponent<NetworkPlayer>().Score = player.GetComponent<NetworkPlayer>().Score + wellValue;
        }
        if (Towers > 0)
        {
            galtedexGameManager.StopAllCoroutines();
            DestroyTower(player);
            return;
        }
        if (owner != null)
        {
            owner.GetComponent<NetworkPlayer>().Empire.Remove(this);
            owner.GetComponent<NetworkPlayer>().Score--;
        }
        player.GetComponent<NetworkPlayer>().Score++;
        // The price grows before it is paid out, so a price of 10 pays 15. Math.Round rounds
        // halves to even.
        price *= 1.5f;
        // Assigned before the fade below, so that hexColor already holds the new owner's colour.
        Owner = player;
        TransitionColorClientRpc(new float[] { hexColor.r, hexColor.g, hexColor.b }, 1);
        player.GetComponent<NetworkPlayer>().Empire.Add(this);
        player.GetComponent<NetworkPlayer>().Money += (int) Math.Round(price);
        if (nextEvent)
        {
            galtedexGameManager.NextEvent(2);
        }
    }

    private void DestroyTower(GameObject player)
    {
        EnableCinematic();
        Invoke("DisableCinematic", 3);
        // The first hit plays QueenDie and offers the owner a second tower. The last hit plays
        // KingDie, queues "ClaimEmpire", untags the owner and passes both players on with the next
        // event.
        if (Towers == 2)
        {
            DestroyTowerClientRpc(true);
            player.GetComponent<PlayerCardManager>().OfferSecondTower(owner);
            galtedexGameManager.NextEvent(4);
        }
        else
        {
            DestroyTowerClientRpc(false);
            galtedexGameManager.InsertEvent("ClaimEmpire");
            owner.tag = "Untagged";
            galtedexGameManager.NextEvent(2, new object[] { owner, player });
        }
        Towers--;
    }

    [ClientRpc]
    private void DestroyTowerClientRpc(bool b)
    {
        if (b)
        {
            animator.Play("QueenDie");
        }
        else
        {
            animator.Play("KingDie");
        }
    }

    public void Attack(GameObject attacker)
    {
        if (!IsServer) return;
        // Expects the tile to already have an owner, whose NetworkPlayer and PlayerCardManager are
        // used here.
        galtedexGameManager.SetAttackedHexagon(this, attacker.GetComponent<NetworkPlayer>(), owner.GetComponent<NetworkPlayer>());
        owner.GetComponent<PlayerCardManager>().OfferPeace();
        BlueBlink();
        StartCoroutine(WaitBeforeCreateQuestion(attacker));
    }

    private IEnumerator WaitBeforeCreateQuestion(GameObject attacker)
    {
        galtedexGameManager.StopAllCoroutines();
        // The blue blink runs for these 3 seconds. The question is then created, the blink stops
        // and the tile fades back to its owner's colour over 3 seconds (30 steps).
        yield return new WaitForSeconds(3);
        galtedexGameManager.CreateQuestion(attacker.GetComponent<NetworkPlayer>(), owner.GetComponent<NetworkPlayer>());
        CancelInvoke("BlueBlink");
        TransitionColorClientRpc(new float[]{hexColor.r, hexColor.g, hexColor.b}, 3);
    }
}
