/*
 * Lets the local player pick a board hexagon by mouse hover and click or by a touch tap, while the
 * server decides which hexagons may be picked and applies the pick. On the server, enabling the
 * component computes a target set for the current attack mode and sets Attackable on those hexes.
 * The client raises the hovered Attackable hex. A click or tap disables the component and sends
 * the hex to the server by RPC. The server rechecks the flag, clears every flag, and applies the
 * action chosen by attackMode. SetAttackMode must run before enabling for the new mode to shape
 * the targets.
 */
using System.Collections.Generic;
using UnityEngine;
using Unity.Netcode;
// Handles mouse and touch input regardless of platform.
public class ObjectSelectorController : NetworkBehaviour
{
    // Assigned on network spawn
    private Camera playerCamera;
    /// <summary>
    /// These three are found by tag only on the server, so on clients they stay null; OnEnable and
    /// SetAttackableZones return early there before touching them.
    /// </summary>
    private GaltedexGameManager galtedexGameManager;
    private ObjectSelectorCanvas objectSelectorCanvas;
    private Transform startLocation;

    // Whichever hex is currently being targeted
    private Hexagon currentHex;
    private AttackMode attackMode = AttackMode.Base;
    /// <summary>
    /// Keeps the mode that was active before the last SetAttackMode call, so AngelAttack can fall
    /// back to it after one use.
    /// </summary>
    private AttackMode backupAttackMode = AttackMode.Base;
    /// <summary>
    /// The set flagged by the last SetAttackableZones call, which the RPC later clears; it is null
    /// if WhitespaceAttack found no unclaimed hex.
    /// </summary>
    protected Hexagon[] attackableHexagons;
    public enum AttackMode
    {
        Base,
        Whitespace,
        AttackHexagon,
        Castle,
        AngelAttack,
        Shield,
        Lemur
    }
    public override void OnNetworkSpawn()
    {
        playerCamera = GetComponent<Camera>();
        if (IsServer)
        {
            galtedexGameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GaltedexGameManager>();
            startLocation = GameObject.FindGameObjectWithTag("StartLocation").transform;
            objectSelectorCanvas = GameObject.FindGameObjectWithTag("ObjectSelectorCanvas").GetComponent<ObjectSelectorCanvas>();
        }
    }
    protected void OnEnable()
    {
        currentHex = null;
        if(!IsServer)
            return;
        // Drops the last six characters of this object's tag, so the tag must be at least six
        // characters long or Substring throws; a ten-character tag passes on its first four.
        objectSelectorCanvas.StartPlayerSelect(tag.Substring(0, tag.Length - 6));
        SetAttackableZones();
    }
    void OnDisable()
    {
        // Lowers any hex left raised by hover, so it does not stay up after selection ends.
        if(!IsLocalPlayer)
            return;
        if(currentHex != null)
            {
                currentHex.Lower();
            }
    }

    public void SetAttackMode(AttackMode mode){
        if(!IsServer)
            return;

        // Two calls in a row overwrite the backup, so only the immediately previous mode is kept.
        backupAttackMode = attackMode;
        attackMode = mode;
    }
    private void SetAttackableZones(){
        if(!IsServer)
            return;

        // Base mode matches no case, so it leaves this empty and nothing is selectable.
        attackableHexagons = new Hexagon[0];
        NetworkPlayer player = GetComponent<NetworkPlayer>();
        switch(attackMode){
            case AttackMode.Castle:
                attackableHexagons = CastleAttack();
                break;
            case AttackMode.Whitespace:
                attackableHexagons = WhitespaceAttack(player);
                break;
            case AttackMode.AttackHexagon:
                attackableHexagons = HexagonAttack(player);
                break;
            case AttackMode.AngelAttack:
                attackableHexagons = AngelAttack(player);
                break;
            case AttackMode.Shield:
                attackableHexagons = ShieldAttack();
                break;
            // Lemur targets the same hexes as a normal hex attack; it differs only when applied in
            // the RPC.
            case AttackMode.Lemur:
                attackableHexagons = HexagonAttack(player);
                break;
        }
        // All flags are cleared first so hexes from an earlier selection do not stay selectable.
        foreach(Hexagon hex in galtedexGameManager.Hexagons){
            hex.Attackable = false;
        }
        // Null arrives from WhitespaceAttack when the game has ended.
        if(attackableHexagons!=null){
            foreach(Hexagon hex in attackableHexagons){
                hex.Attackable = true;
            }
        }
    }
    /// <summary>
    /// Returns Default-type hexes with no Castle neighbour, so a new castle is never placed beside
    /// an existing one.
    /// </summary>
    private Hexagon[] CastleAttack(){
        List<Hexagon> attackableZones = new List<Hexagon>();
        foreach(Hexagon hex in galtedexGameManager.Hexagons){
            if(hex.HexType == Hexagon.HexagonType.Default){
                bool touchingCastle = false;
                foreach(Hexagon neighbourhex in hex.Neighbours){
                    if(neighbourhex.HexType == Hexagon.HexagonType.Castle){
                        touchingCastle = true;
                        break;
                    }
                }
                if(!touchingCastle)
                    attackableZones.Add(hex);
            }
        }
        return attackableZones.ToArray();
    }
    public Hexagon[] WhitespaceAttack(NetworkPlayer player){
        List<Hexagon> attackableZones = new List<Hexagon>();
        // "Whitespaces" are any zones that are adjacent to a player's empire that are unclaimed.
        // OR any unclaimed hex if the player holds a trebuchet
        // If there are no whitespaces available, ALL unclaimed hexes are there
        foreach(Hexagon hex in player.Empire){
            foreach(Hexagon neighbourhex in hex.Neighbours){
                // Takes unclaimed neighbours only, skipping duplicates reached from two empire
                // hexes.
                if(neighbourhex.Owner == null && !player.Empire.Contains(neighbourhex) && !attackableZones.Contains(neighbourhex)){
                    attackableZones.Add(neighbourhex);
                }
            }
        }
        // Check trebuchet location
        if(HasTrebuchet(player)){
            foreach(Hexagon hex in galtedexGameManager.Hexagons){
                if(!attackableZones.Contains(hex) && hex.Owner == null)
                    attackableZones.Add(hex);
            }
        }
        if(attackableZones.Count == 0)
        {
            foreach(Hexagon hex in galtedexGameManager.Hexagons){
                if(hex.Owner == null){
                    attackableZones.Add(hex);
                }
            }
        }
        
        // Still empty means no unclaimed hex exists anywhere. This turns off selection and camera
        // control, disables this component and starts the battle, returning null.
        if(attackableZones.Count == 0){
            // this is a problem. the game is over.
            GetComponent<NetworkPlayer>().ToggleComponent<ObjectSelectorController>(false,0);
            GetComponent<NetworkPlayer>().ToggleComponent<CameraController>(false,0);
            enabled = false;
            galtedexGameManager.Battle();
            return null;
        }
        return attackableZones.ToArray();
    }
    private bool HasTrebuchet(NetworkPlayer player){
        foreach(Hexagon hex in player.Empire){
            if(hex.HexType == Hexagon.HexagonType.Trebuchet)
                return true;
        }
        return false;
    }
    private Hexagon[] HexagonAttack(NetworkPlayer player) {
        List<Hexagon> attackableZones = new List<Hexagon>();
        // Hex attack is any Hex owned by another player adjacent to one of the player's zones
        foreach(Hexagon hex in player.Empire){
            foreach(Hexagon neighbourhex in hex.Neighbours){
                // A null Owner also differs from the player, so unclaimed neighbours are included
                // along with enemy ones.
                if(!attackableZones.Contains(neighbourhex) && neighbourhex.Owner !=player.gameObject)
                    attackableZones.Add(neighbourhex);
            }
        }
        // Check trebuchet location
        if(HasTrebuchet(player)){
            foreach(Hexagon hex in galtedexGameManager.Hexagons){
                // Through a trebuchet, distant hexes count only when they have zero towers.
                if(!attackableZones.Contains(hex) && hex.Owner != player.gameObject && hex.Towers == 0)
                    attackableZones.Add(hex);
            }
        }
        return attackableZones.ToArray();

    }
    private Hexagon[] AngelAttack(NetworkPlayer player) {
        List<Hexagon> attackableZones = new List<Hexagon>();
        // Angel attack is any Hex owned by another player
        // Revert attack mode to prevent trebuchet from taking on this role
        foreach(Hexagon hex in galtedexGameManager.Hexagons){
            // Every hex not owned by the player qualifies, unclaimed ones included.
            if(hex.Owner != player.gameObject)
                attackableZones.Add(hex);
        }
        // Because the mode is restored here, at targeting time, the RPC later acts on the previous
        // mode. If that was AttackHexagon, the picked hex is attacked, and the AngelAttack case is
        // reached only when the backup was also AngelAttack.
        attackMode = backupAttackMode;
        return attackableZones.ToArray();
    }
    private Hexagon[] ShieldAttack() {
        List<Hexagon> attackableZones = new List<Hexagon>();
        // The hexes a player can shield are any of their hexes that are not already shielded
        foreach(Hexagon hex in GetComponent<NetworkPlayer>().Empire){
            if(!hex.Shield)
                attackableZones.Add(hex);
        }
        // If no shield targets available, become a Hex Attack instead
        if(attackableZones.Count > 0)
            return attackableZones.ToArray();
        // Switching the mode makes the RPC call Attack on the picked hex instead of setting
        // Shield.
        attackMode = AttackMode.AttackHexagon;
        return HexagonAttack(GetComponent<NetworkPlayer>());
    }

    void FixedUpdate() {
        if(!IsLocalPlayer)
            return;
        // Get all hover targets enabled and hover over them if available
        if(SystemInfo.deviceType == DeviceType.Handheld)
            return;
        RaycastHit hit;
        bool hitFound = Physics.Raycast(playerCamera.ScreenPointToRay(Input.mousePosition), out hit);
        if(hitFound){
            if(hit.transform.GetComponent<Hexagon>()!=null){
                // Acts only when the pointer moves onto a different hex: it lowers the old one and
                // raises the new one only if it is Attackable.
                if(hit.transform.GetComponent<Hexagon>()!=currentHex){
                    if(currentHex!=null){
                        currentHex.Lower();
                        currentHex = null;
                    }
                    if(hit.transform.GetComponent<Hexagon>().Attackable){
                        currentHex = hit.transform.GetComponent<Hexagon>();
                        currentHex.Rise();
                    }
                }
                return;
            }
            // The ray hit something that is not a hexagon, so any raised hex is lowered.
            if(currentHex!=null){
                currentHex.Lower();
                currentHex = null;
            }
            return;
        }
        // Nothing was hit, for example the pointer is off the board.
        if(currentHex!=null){
            currentHex.Lower();
            currentHex = null;
        }
    }
    void Update(){
        if(!IsLocalPlayer)
            return;
        if(Input.GetKeyDown(KeyCode.Mouse0) && currentHex!=null && SystemInfo.deviceType != DeviceType.Handheld){
            // Disabling before the RPC stops further clicks from sending more requests.
            enabled = false;
            AttackHexagonServerRpc(currentHex.gameObject);
        }
        if(Input.touchCount > 0){
            // A tap selects directly by its own raycast, since no hover has set currentHex on
            // handheld devices.
            if(Input.GetTouch(0).phase == TouchPhase.Began && SystemInfo.deviceType == DeviceType.Handheld){
                RaycastHit hit;
                bool hitFound = Physics.Raycast(playerCamera.ScreenPointToRay(Input.GetTouch(0).position), out hit);
                if(hitFound && hit.transform.GetComponent<Hexagon>()!=null && hit.transform.GetComponent<Hexagon>().Attackable){
                    enabled = false;
                    AttackHexagonServerRpc(hit.transform.gameObject);
                }
            }
        }
    }
    [ServerRpc]
    protected void AttackHexagonServerRpc(NetworkObjectReference _targetHex)
    {
        // The reference converts back to the hexagon's GameObject on the server.
        GameObject targetHex = _targetHex;
        // The server rechecks the flag, so a request for a hex it did not mark is ignored.
        if(!targetHex.GetComponent<Hexagon>().Attackable)
            return;
        
        objectSelectorCanvas.EndPlayerSelect();
        GetComponent<NetworkPlayer>().ToggleComponent<ObjectSelectorController>(false,0);
        // Clears only the stored set, which the flagging step made the only Attackable hexes.
        foreach(Hexagon hex in attackableHexagons){
            hex.GetComponent<Hexagon>().Attackable = false;
        }
        switch(attackMode){
            case AttackMode.Castle:
                // Placing a castle adds the hex to the empire and makes it the player's castle. It
                // also sets the owner, appends "Castle" to the player tag, changes the hex type
                // and adds 3 to the score.
                GetComponent<NetworkPlayer>().Empire.Add(targetHex.GetComponent<Hexagon>());
                GetComponent<NetworkPlayer>().Castle = targetHex.GetComponent<Hexagon>();
                targetHex.GetComponent<Hexagon>().Owner = this.gameObject;
                targetHex.tag = gameObject.tag + "Castle";
                targetHex.GetComponent<Hexagon>().SetType(Hexagon.HexagonType.Castle);
                GetComponent<NetworkPlayer>().Score += 3;
                galtedexGameManager.NextEvent(2,null);
                return;
            case AttackMode.Whitespace:
                // Unclaimed land is taken through Claim rather than Attack.
                targetHex.GetComponent<Hexagon>().Claim(this.gameObject, true);
                return;
            case AttackMode.AttackHexagon:

                targetHex.GetComponent<Hexagon>().Attack(this.gameObject);
                return;
            case AttackMode.Shield:
                targetHex.GetComponent<Hexagon>().Shield = true;
                // Shielding advances the game itself, unlike the Claim and Attack cases, which
                // call no NextEvent here.
                galtedexGameManager.NextEvent(1.5f,null);
                return;
            case AttackMode.Lemur:
                targetHex.GetComponent<Hexagon>().Attack(this.gameObject);
                // Lemur attacks the hex like AttackHexagon and also calls EnableLemur on the
                // manager.
                galtedexGameManager.EnableLemur();
                return;
            case AttackMode.AngelAttack:
                // The selection is consumed with no effect on the target.
                return;
        }
    }
}
