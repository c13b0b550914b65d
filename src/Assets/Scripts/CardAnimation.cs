/*
 * Drives a shared card overlay. Server-side entry points return unless IsServer, then forward to
 * client RPCs that load a sprite from "Cards/" in Resources and play an Animator state.
 * SetCardAction reaches all clients, while PeekCard and OfferCard reach only the owning client of
 * the given player, and card actions and peeks skip bot players. Click behaviour is wired by
 * adding listeners, found by method name, to the overlay's Button, and each off path clears them
 * through RemoveCardActions.
 */
using System.Collections;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

public class CardAnimation : NetworkBehaviour
{

	[SerializeField]
	Image animCard;
	[SerializeField]
	Animator animator;

	public void SetCardAction(GameObject playerObject, string methodName){
		// Bot don't need to click card
		if(!IsServer || playerObject.GetComponent<NetworkBot>() != null){return;}
		SetCardActionClientRpc(playerObject, methodName);
	}

    [ClientRpc]
	void SetCardActionClientRpc(NetworkObjectReference _player, string methodName){
		if(NetworkManager == null || !NetworkManager.IsListening){ return; }
		// The implicit conversion resolves the reference to this client's copy of the networked
		// object.
		GameObject player = _player;
		// The named method on the player's PlayerCardManager must take no arguments and return
		// void to fit UnityAction, or CreateDelegate throws.
		animCard.GetComponent<Button>().onClick.AddListener (System.Delegate.CreateDelegate(typeof (UnityEngine.Events.UnityAction), player.GetComponent<PlayerCardManager>(), methodName) as UnityEngine.Events.UnityAction);
		// Added after the action so that one click runs it and then clears every listener, making
		// the action fire once per setup.
		animCard.GetComponent<Button>().onClick.AddListener (System.Delegate.CreateDelegate(typeof (UnityEngine.Events.UnityAction), this, "RemoveCardActions") as UnityEngine.Events.UnityAction);
	}
	public void RemoveCardActions(){
		// Clears only listeners added at runtime, such as those from the RPCs here.
		animCard.GetComponent<Button>().onClick.RemoveAllListeners ();
	}

	public void FloatCard(string cardName){
		if(!IsServer){ return; }
		FloatCardClientRpc(cardName);
	}

	[ClientRpc]
	void FloatCardClientRpc(string cardName) {
		if(NetworkManager == null || !NetworkManager.IsListening){ return; }
		animCard.sprite = Resources.Load<Sprite>("Cards/" + cardName);
		animator.Play("FloatCard");
	}

	public void PeekCard(string cardName, float duration, GameObject player){
		// Bot don't need to see cards
		if(!IsServer || player.GetComponent<NetworkBot>() != null){return;}
		// Sends only to the client that owns the player's NetworkObject, so the peeked card stays
		// private.
		ClientRpcParams clientRpcParams = new ClientRpcParams{ Send = new ClientRpcSendParams{ TargetClientIds = new ulong[]{ player.GetComponent<NetworkObject>().OwnerClientId } } };
		PeekCardClientRpc(cardName, duration, clientRpcParams);
	}

	[ClientRpc]
	void PeekCardClientRpc(string cardName, float duration, ClientRpcParams clientRpcParams = default){
		if(NetworkManager == null || !NetworkManager.IsListening){ return; }
		animCard.GetComponent<Button>().onClick.AddListener (System.Delegate.CreateDelegate(typeof (UnityEngine.Events.UnityAction), this, "PeekCardOff") as UnityEngine.Events.UnityAction);
		animCard.sprite = Resources.Load<Sprite>("Cards/" + cardName);
		animator.Play("PeekCard");
		// Closes the peek by itself after duration seconds, unless a click closes it first.
		Invoke("PeekCardOff", duration);
	}
	public void PeekCardOff(){
		// With no argument, this cancels every pending Invoke on this behaviour, including a
		// pending OfferCardOff.
		CancelInvoke();
		RemoveCardActions();
		animator.Play("PeekCardOff");
	}

	public void OfferCard(string cardName, float duration, GameObject player){
		if(!IsServer){ return; }
		ClientRpcParams clientRpcParams = new ClientRpcParams{ Send = new ClientRpcSendParams{ TargetClientIds = new ulong[]{ player.GetComponent<NetworkObject>().OwnerClientId } } };
		OfferCardClientRpc(cardName, duration, clientRpcParams);
	}

	[ClientRpc]
	void OfferCardClientRpc(string cardName, float duration, ClientRpcParams clientRpcParams = default){
		if(NetworkManager == null || !NetworkManager.IsListening){ return; }
		animCard.GetComponent<Button>().onClick.AddListener (System.Delegate.CreateDelegate(typeof (UnityEngine.Events.UnityAction), this, "OfferCardOff") as UnityEngine.Events.UnityAction);
		animCard.sprite = Resources.Load<Sprite>("Cards/" + cardName);
		animator.Play("OfferCard");
		Invoke("OfferCardOff", duration);
	}
	public void OfferCardOff(){
		CancelInvoke("OfferCardOff");
		RemoveCardActions();
		animator.SetTrigger("Off");
		// Off is a trigger, so it stays set until consumed. Resetting it stops an unconsumed Off
		// from closing a later offer.
		StartCoroutine(ResetOffTrigger());
	}
	IEnumerator ResetOffTrigger(){
		// Waits one frame so the Animator can consume the trigger first.
		yield return null;
		animator.ResetTrigger("Off");
	}
}
