/*
 * Keeps one player's hand of cards on the server and mirrors it to that player's card UI over
 * Netcode RPCs. The server draws random names from registeredCards into cards: three at the start
 * and one per AddCard. Client RPCs load the matching sprite from Resources "Cards/<name>" and play
 * animator states, mostly only on the owning client. Opening the menu binds each slot button by
 * reflection to the public method named after its card. That method calls a ServerRpc which
 * rechecks that the card is held, applies its effect through the game manager or selector, and
 * removes one copy. Peace, SecondTower, SecondChance, Split and Ruler are instead offered by the
 * server at set moments, and defender, peekingCard and the stored split and ruler values carry
 * state from the offer to the later RPC.
 */
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

  public class PlayerCardManager : NetworkBehaviour {
    /// <summary>
    /// Server-side hand; draws are with replacement, so a name can appear more than once and each
    /// Remove drops only one copy. Position i in this list is shown in cardDisplays[i].
    /// </summary>
    [SerializeField] private List<string> cards = new List<string>();

    [Header("References")]
    [SerializeField] private GameObject cardCanvas;
    [SerializeField] private GameObject cardMenuToggle;
    /// <summary>
    /// Menu slots, indexed by the card's position in cards.
    /// </summary>
    [SerializeField] private GameObject[] cardDisplays;
    
    [Space]
    [SerializeField] private GameObject[] bigcards;
    [SerializeField] private Image animCard;
    [SerializeField] private Animator animator;

    [Space]
    [Header("Statistics")]
    [SerializeField] private List<string> registeredCards;

    private GaltedexGameManager galtedexGameManager;
    private CardAnimation cardAnimation;
    /// <summary>
    /// secondTowerEnabled opens the SecondTower window and secondTower records that it was
    /// accepted; CreateQuestion resets both.
    /// </summary>
    private bool cardMenu, peekingCard, secondTower, secondTowerEnabled;
    /// <summary>
    /// Opponent stored by OfferSecondTower or OfferSecondChance and read later by CreateQuestion.
    /// </summary>
    private GameObject defender;
    private bool secondChance;
    /// <summary>
    /// Filled by OfferSplit and OfferRuler and sent to the client only when the card is played.
    /// </summary>
    private int[] splittedAnswers;
    private int rulerMin, rulerMax;

    /// <summary>
    /// The game manager and card animation are found by tag at spawn, so both must be in the scene
    /// before any card method runs.
    /// </summary>
    public override void OnNetworkSpawn() {
      galtedexGameManager = GameObject.FindGameObjectWithTag("GameManager").GetComponent<GaltedexGameManager>();
      cardAnimation = GameObject.FindGameObjectWithTag("CardAnimation").GetComponent<CardAnimation>();
    }

    /// <summary>
    /// Server only. Random.Range with int bounds excludes the maximum, so each pick is an index
    /// from 0 to Count-1, and the pool must not be empty. The colour argument drops the last six
    /// characters of the tag, so a tag such as "BluePlayer" gives "Blue".
    /// </summary>
    public void RollFirstCards() {
      if(!IsServer) return;
      cards.Add(registeredCards[Random.Range(0, registeredCards.Count)]);
      cards.Add(registeredCards[Random.Range(0, registeredCards.Count)]);
      cards.Add(registeredCards[Random.Range(0, registeredCards.Count)]);
      RollFirstCardsClientRpc(cards[0], cards[1], cards[2], gameObject.tag.Substring(0, gameObject.tag.Length - 6));
    }

    [ClientRpc]
    private void RollFirstCardsClientRpc(string first, string second, string third, string playerColor) {
      if(!NetworkManager.IsListening) return;
      if(!IsLocalPlayer) return;
      
      cardCanvas.transform.Find("Background").GetComponent<Image>().color = KunfoglaloColors.GetColor(playerColor);

      bigcards[0].GetComponent<Image>().sprite = Resources.Load<Sprite>("Cards/" + first);
      bigcards[1].GetComponent<Image>().sprite = Resources.Load<Sprite>("Cards/" + second);
      bigcards[2].GetComponent<Image>().sprite = Resources.Load<Sprite>("Cards/" + third);

      animator.Play("RollFirstCards");
      
      foreach(GameObject card in bigcards){
        card.SetActive(true);
      }

      Invoke("DisableFirstCards", 8f);
    }

    private void DisableFirstCards() {
      foreach(GameObject card in bigcards){
        card.SetActive(false);
      }
      cardMenuToggle.SetActive(true);
    }

    /// <summary>
    /// cardMenu is local to this client. Opening asks the server to rebuild the slots, and closing
    /// asks it to animate them away and clear them.
    /// </summary>
    public void ToggleCardMenu() {
      cardMenu = !cardMenu;
      if(cardMenu){
        EnableCardMenuServerRpc();
      } else {
        DisableCardDisplaysServerRpc();
      }
    }

    [ServerRpc]
    private void EnableCardMenuServerRpc() {
      DisableAllCardDisplaysClientRpc();

      for(int i = 0; i < cards.Count; i++){
        EnableCardDisplayClientRpc(i, cards[i]);
        ToggleCardDisplayInteractableClientRpc(i, false);

        switch(cards[i]) {
          case "Angel":
            if(GetComponent<ObjectSelectorController>().enabled && galtedexGameManager.IsBattle) {
              ToggleCardDisplayInteractableClientRpc(i, true);
            }
            break;
          case "QueenResurrection":
            if(GetComponent<ObjectSelectorController>().enabled && GetComponent<NetworkPlayer>().Castle != null && GetComponent<NetworkPlayer>().Castle.Towers == 1) {
              ToggleCardDisplayInteractableClientRpc(i, true);
            }
            break;
          case "Shield":
            if(GetComponent<ObjectSelectorController>().enabled) {
              ToggleCardDisplayInteractableClientRpc(i, true);
            }
            break;
          case "Lemur":
            if(GetComponent<ObjectSelectorController>().enabled && galtedexGameManager.IsBattle) {
              ToggleCardDisplayInteractableClientRpc(i, true);
            }
            break;
            case "XQ":
            ToggleCardDisplayInteractableClientRpc(i, true);
            break;
          case "X":
            ToggleCardDisplayInteractableClientRpc(i, true);
            break;
        }
      }
    }

    [ClientRpc]
    private void DisableAllCardDisplaysClientRpc() {
      if(!NetworkManager.IsListening) return;

      foreach(GameObject card in cardDisplays){
        card.SetActive(false);
        card.GetComponent<Button>().onClick.RemoveAllListeners();
        card.GetComponent<Button>().interactable = false;
      }
    }

    [ClientRpc]
    private void EnableCardDisplayClientRpc(int i, string cardType) {
      if(!NetworkManager.IsListening) return;
      if(!IsLocalPlayer) return;

      animator.Play("EnableCards");

      cardDisplays[i].GetComponent<Image>().sprite = Resources.Load<Sprite>("Cards/" + cardType);
      cardDisplays[i].GetComponent<Button>().onClick.AddListener(System.Delegate.CreateDelegate(typeof(UnityEngine.Events.UnityAction), this, cardType) as UnityEngine.Events.UnityAction);
      cardDisplays[i].SetActive(true);
    }

    [ClientRpc]
    private void ToggleCardDisplayInteractableClientRpc(int i, bool b) {
      if(!NetworkManager.IsListening) return;
      cardDisplays[i].GetComponent<Button>().interactable = b;
    }

    [ServerRpc]
    private void DisableCardDisplaysServerRpc() {
      DisableCardDisplaysAnimationClientRpc();
      Invoke("DisableAllCardDisplaysClientRpc", 0.25f);
    }

    [ClientRpc]
    private void DisableCardDisplaysAnimationClientRpc() {
      if(!NetworkManager.IsListening) return;
      if(!IsLocalPlayer) return;

      animator.Play("DisableCards");
    }

    [ClientRpc]
    public void PlayXAnimationClientRpc(string playerTag) {
      if(!NetworkManager.IsListening) return;
      if(!IsLocalPlayer) return;

      bigcards[0].GetComponent<Image>().sprite = Resources.Load<Sprite>("Cards/X_" + playerTag);
      animator.Play("X");
    }
    
    /// <summary>
    /// The card joins the hand at once; only the cinematic and offer animation wait for the given
    /// delay.
    /// </summary>
    public void AddCard(Hexagon magicBuilding, float time = 0f) {
      if(!IsServer) return;
      string cardName = registeredCards[Random.Range(0, registeredCards.Count)];
      cards.Add(cardName);
      StartCoroutine(WaitBeforeAddCard(magicBuilding, cardName, time));
    }

    /// <summary>
    /// Opens the building cinematic and schedules it to close at 4.7 seconds, clears pending card
    /// actions, and shows the new card for 4.7 seconds. After 5 seconds the game moves to its next
    /// event.
    /// </summary>
    private IEnumerator WaitBeforeAddCard(Hexagon magicBuilding, string cardName, float time) {
      yield return new WaitForSeconds(time);
      magicBuilding.ToggleCinematic(true, 0f);
      magicBuilding.ToggleCinematic(false, 4.7f);
      cardAnimation.RemoveCardActions();
      cardAnimation.OfferCard(cardName, 4.7f, this.gameObject);
      yield return new WaitForSeconds(5f);
      galtedexGameManager.NextEvent();
    }

    [ClientRpc]
    private void AddCardClientRpc(string cardName) {
      if(!NetworkManager.IsListening) return;
      if(!IsLocalPlayer) return;

      bigcards[1].GetComponent<Image>().sprite = Resources.Load<Sprite>("Cards/" + cardName);
      animator.Play("AddCard");
    }

    /// <summary>
    /// These public methods are the targets bound by name to slot buttons and peek buttons, so
    /// renaming one cuts off its card. Angel, QueenResurrection and Shield close the menu before
    /// the server call; Lemur, X and XQ close it through a client RPC after the server accepts.
    /// </summary>
    public void Angel() {
      if(!IsLocalPlayer) return;

      ToggleCardMenu();
      AngelServerRpc();
    }

    public void Peace() {
      if(!IsLocalPlayer) return;

      PeaceServerRpc();
    }

    public void Lemur() {
      if(!IsLocalPlayer) return;

      LemurServerRpc();
    }

    public void QueenResurrection() {
      if(!IsLocalPlayer) return;

      ToggleCardMenu();

      QueenResurrectionServerRpc();
    }

    public void Split() {
      if(!IsLocalPlayer) return;

      SplitServerRpc();
    }

    public void Ruler() {
      if(!IsLocalPlayer) return;

      RulerServerRpc();
    }

    public void SecondTower() {
      if(!IsLocalPlayer) return;
      SecondTowerServerRpc();
    }

    public void Shield() {
      if(!IsLocalPlayer) return;

      ToggleCardMenu();

      ShieldServerRpc();
    }

    public void X() {
      if(!IsLocalPlayer) return;
      
      XServerRpc();
    }

    /// <summary>
    /// Only opens the local choice canvas; the chosen colour is then sent through XQServerRpc.
    /// </summary>
    public void XQ() {
      if(!IsLocalPlayer) return;

      ShowLeftOutCanvas();
    }

    public void SecondChance() {
      if(!IsLocalPlayer) return;

      SecondChanceServerRpc();
    }

    /// <summary>
    /// peekingCard makes this act once per Split or Ruler offer, even if called again.
    /// </summary>
    public void PeekCardOff() {
      if(peekingCard) {
        peekingCard = false;
        PeekCardOffClientRpc();
      }
    }

    [ClientRpc]
    private void PeekCardOffClientRpc() {
      if(!NetworkManager.IsListening) return;
      if(!IsLocalPlayer) return;

      // Unbinding BigCard1 stops a second click from sending the card's ServerRpc again.
      transform.Find("CardCanvas").Find("BigCard1").GetComponent<Button>().onClick.RemoveAllListeners();
      animator.Play("CardPeek_Off");
    }

    [ServerRpc]
    private void AngelServerRpc() {
      if(!cards.Contains("Angel")) return;

      if(!GetComponent<ObjectSelectorController>().enabled) return;

      if(!galtedexGameManager.IsBattle) return;
      
      GetComponent<ObjectSelectorController>().enabled = false;
      GetComponent<ObjectSelectorController>().SetAttackMode(ObjectSelectorController.AttackMode.AngelAttack);
      GetComponent<ObjectSelectorController>().enabled = true;
      
      cards.Remove("Angel");
      cardAnimation.FloatCard("Angel");
    }

    /// <summary>
    /// Only shows and registers Peace for 2 seconds; the card leaves the hand only when
    /// PeaceServerRpc runs.
    /// </summary>
    public void OfferPeace() {
      if(!IsServer) return;

      if(cards.Contains("Peace")) {
        cardAnimation.SetCardAction(this.gameObject, "Peace");
        cardAnimation.PeekCard("Peace", 2f, this.gameObject);
      }
    }

    [ServerRpc]
    private void PeaceServerRpc() {
      if(!cards.Contains("Peace")) return;

      galtedexGameManager.EnablePeace();
      cards.Remove("Peace");
    }

    [ServerRpc]
    private void LemurServerRpc() {
      if(!cards.Contains("Lemur")) return;

      if(!GetComponent<ObjectSelectorController>().enabled) return;

      if(!galtedexGameManager.IsBattle) return;
      
      GetComponent<ObjectSelectorController>().enabled = false;
      GetComponent<ObjectSelectorController>().SetAttackMode(ObjectSelectorController.AttackMode.Lemur);
      GetComponent<ObjectSelectorController>().enabled = true;

      cards.Remove("Lemur");

      LemurClientRpc();
    }

    [ClientRpc]
    private void LemurClientRpc() {
      if(!NetworkManager.IsListening) return;

      if(IsLocalPlayer) {
        ToggleCardMenu();
      }
      
      Invoke("LemurAnimation", 0.75f);
    }

    private void LemurAnimation() {
      // Plays on the CardCanvas child's Animator rather than the serialized animator field.
      bigcards[0].GetComponent<Image>().sprite = Resources.Load<Sprite>("Cards/Lemur");
      transform.Find("CardCanvas").GetComponent<Animator>().Play("FloatCard");
    }

    [ServerRpc]
    private void QueenResurrectionServerRpc() {
      if(!cards.Contains("QueenResurrection")) return;
      if(!GetComponent<ObjectSelectorController>().enabled) return;
      if(GetComponent<NetworkPlayer>().Castle.Towers == 2) return;

      Hexagon castle = GetComponent<NetworkPlayer>().Castle;
      cards.Remove("QueenResurrection");

      castle.ToggleCinematic(true, 0f);
      castle.ToggleCinematic(false, 4f);
      castle.Towers++;
      castle.Owner.GetComponent<NetworkPlayer>().Score += 1;

      QueenResurrectionClientRpc(castle.gameObject);
    }

    [ClientRpc]
    private void QueenResurrectionClientRpc(NetworkObjectReference _castle) {
      if(!NetworkManager.IsListening) return;
      ((GameObject)_castle).GetComponent<Animator>().Play("QueenResurrect");
    }

    [ServerRpc]
    private void SecondTowerServerRpc() {
      if(!secondTowerEnabled) return;
      secondTower = true;
      galtedexGameManager.StopAllCoroutines();
      cards.Remove("SecondTower");
    }

    /// <summary>
    /// Shows the offer for 2 seconds and checks 3.9 seconds later whether the player accepted.
    /// </summary>
    public void OfferSecondTower(GameObject defender) {
      if(!IsServer) return;
      if(!cards.Contains("SecondTower")) return;

      this.defender = defender;
      secondTowerEnabled = true;

      cardAnimation.SetCardAction(this.gameObject, "SecondTower");
      cardAnimation.OfferCard("SecondTower", 2f, this.gameObject);
      Invoke("ExecuteSecondTower", 3.9f);
    }

    /// <summary>
    /// If the player accepted, the card floats and a question between this player and the defender
    /// is created one second later.
    /// </summary>
    private void ExecuteSecondTower() {
      if(!secondTower) return;
      cardAnimation.FloatCard("SecondTower");
      Invoke("CreateQuestion", 1f);
    }

    /// <summary>
    /// Shared by SecondTower and SecondChance, and it clears the state that both offers set.
    /// </summary>
    void CreateQuestion() {
      galtedexGameManager.CreateQuestion(GetComponent<NetworkPlayer>(), defender.GetComponent<NetworkPlayer>());
      secondTower = false;
      defender = null;
      secondTowerEnabled = false;
    }

    [ServerRpc]
    private void XServerRpc() {
      if(!cards.Contains("X")) return;

      galtedexGameManager.LeaveOutRandomPlayer();
      cards.Remove("X");

      XClientRpc();
    }

    [ClientRpc]
    private void XClientRpc() {
      if(!NetworkManager.IsListening) return;
      if(IsLocalPlayer) {
        ToggleCardMenu();
      }
    }

    private void ShowLeftOutCanvas() {
      animator.Play("ShowLeftOutCanvas");
    }

    public void HideLeftOutCanvas() {
      animator.Play("HideLeftOutCanvas");
    }

    [ServerRpc]
    public void XQServerRpc(string color) {
      if(!cards.Contains("XQ")) return;

      galtedexGameManager.LeaveOutPlayer(color);
      cards.Remove("XQ");

      XQClientRpc();
    }

    [ClientRpc]
    private void XQClientRpc() {
      if(!NetworkManager.IsListening) return;
      if(IsLocalPlayer) {
        HideLeftOutCanvas();
        ToggleCardMenu();
      }
    }

    [ServerRpc]
    private void SecondChanceServerRpc() {
      if(!cards.Contains("SecondChance")) return;

      secondChance = true;
      galtedexGameManager.StopAllCoroutines();
      galtedexGameManager.InsertEvent("Wait");
      cards.Remove("SecondChance");
    }

    /// <summary>
    /// The card is peeked for 2 seconds, and the acceptance flag is checked at 6 seconds.
    /// </summary>
    public void OfferSecondChance(GameObject defender) {
      if(!IsServer) return;
      if(!cards.Contains("SecondChance")) return;

      this.defender = defender;
      cardAnimation.SetCardAction(this.gameObject, "SecondChance");
      cardAnimation.PeekCard("SecondChance", 2f, this.gameObject);
      Invoke("ExcecuteSecondChance", 6f);
    }

    /// <summary>
    /// The flag is cleared first so that a later offer does not reuse this acceptance.
    /// </summary>
    private void ExcecuteSecondChance() {
      if(!secondChance) return;
      secondChance = false;
      galtedexGameManager.StopAllCoroutines();
      cardAnimation.FloatCard("SecondChance");
      Invoke("CreateQuestion", 1f);
    }

    /// <summary>
    /// The answer indexes are stored on the server and sent to the client only when Split is
    /// played.
    /// </summary>
    public void OfferSplit(int[] splittedAnswers) {
      if(!IsServer) return;

      if(cards.Contains("Split")){
        peekingCard = true;

        OfferSplitClientRpc();
        
        this.splittedAnswers = splittedAnswers;
      }
    }

    [ClientRpc]
    private void OfferSplitClientRpc() {
      if(!NetworkManager.IsListening) return;
      if(!IsLocalPlayer) return;

      transform.Find("CardCanvas").transform.Find("BigCard1").GetComponent<Image>().sprite = Resources.Load<Sprite>("Cards/Split");
      transform.Find("CardCanvas").transform.Find("BigCard1").GetComponent<Button>().onClick.RemoveAllListeners();
      transform.Find("CardCanvas").transform.Find("BigCard1").GetComponent<Button>().onClick.AddListener(System.Delegate.CreateDelegate(typeof(UnityEngine.Events.UnityAction), this, "Split") as UnityEngine.Events.UnityAction);
      transform.Find("CardCanvas").GetComponent<Animator>().Play("CardPeek_On");
    }

    [ServerRpc]
    private void SplitServerRpc() {
      if(!cards.Contains("Split")) return;
      cards.Remove("Split");

      SplitClientRpc(splittedAnswers);
      PeekCardOff();
    }

    [ClientRpc]
    private void SplitClientRpc(int[] splittedAnswers) {
      if(!NetworkManager.IsListening) return;
      if(!IsLocalPlayer) return;

      for(int i = 0; i < 4; i++){
        GameObject.FindGameObjectWithTag("QuizCanvas").transform.Find("Background").Find("F_Answer" + i).GetComponent<Button>().enabled = splittedAnswers.Contains(i);
      }
    }

    /// <summary>
    /// The range is stored when offered and shown only when Ruler is played.
    /// </summary>
    public void OfferRuler(int min, int max) {
      if(!IsServer) return;
      if(!cards.Contains("Ruler")) return;

      rulerMin = min;
      rulerMax = max;
      peekingCard = true;

      OfferRulerClientRpc();
    }

    [ClientRpc]
    private void OfferRulerClientRpc() {
      if(!NetworkManager.IsListening) return;
      if(!IsLocalPlayer) return;

      transform.Find("CardCanvas").transform.Find("BigCard1").GetComponent<Image>().sprite = Resources.Load<Sprite>("Cards/Ruler");
      transform.Find("CardCanvas").transform.Find("BigCard1").GetComponent<Button>().onClick.RemoveAllListeners();
      transform.Find("CardCanvas").transform.Find("BigCard1").GetComponent<Button>().onClick.AddListener(System.Delegate.CreateDelegate(typeof(UnityEngine.Events.UnityAction), this, "Ruler") as UnityEngine.Events.UnityAction);
      transform.Find("CardCanvas").GetComponent<Animator>().Play("CardPeek_On");
    }

    [ServerRpc]
    private void RulerServerRpc() {
      if(!cards.Contains("Ruler")) return;

      RulerClientRpc(rulerMin, rulerMax);

      cards.Remove("Ruler");
      PeekCardOff();
    }

    [ClientRpc]
    private void RulerClientRpc(int min, int max) {
      if(!NetworkManager.IsListening) return;
      if(!IsLocalPlayer) return;

      GameObject.FindGameObjectWithTag("QuizCanvas").transform.Find("Background").Find("Hint").Find("Text").GetComponent<TMP_Text>().text = min + " - " + max;
      GameObject.FindGameObjectWithTag("QuizCanvas").transform.Find("Background").Find("Hint").gameObject.SetActive(true);
      GameObject.FindGameObjectWithTag("QuizCanvas").GetComponent<Animator>().Play("RulerHint");
    }

    [ServerRpc]
    private void ShieldServerRpc() {
      if(!cards.Contains("Shield")) return;
      if(!GetComponent<ObjectSelectorController>().enabled) return;
      
      GetComponent<ObjectSelectorController>().enabled = false;
      GetComponent<ObjectSelectorController>().SetAttackMode(ObjectSelectorController.AttackMode.Shield);
      GetComponent<ObjectSelectorController>().enabled = true;

      cards.Remove("Shield");
    }
  }
