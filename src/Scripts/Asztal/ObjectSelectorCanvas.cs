/*
 * Highlights whose turn it is with a per-colour vignette and a turn message on every client. The
 * server finds the player tagged with the colour plus Player and sends its colour, name and object
 * reference. Clients swap the global vignette for the child named after the colour and fade its
 * intensity up. EndPlayerSelect fades it back down, then hides all colour vignettes and restores
 * the global one.
 */
using System.Collections.Generic;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class ObjectSelectorCanvas : NetworkBehaviour
{
    [SerializeField]
    private GameObject globalVignette;
    [SerializeField]
    private TMP_Text turninfoText;
    [Space(10)]
    [SerializeField]
    private Animator animator;
    [SerializeField]
    private List<string> messages;

    private GameObject colorVignette;
    private Vignette vignette;


    public void StartPlayerSelect(string playerColor)
    {
        if (!IsServer)
        {
            return;
        }

        GameObject player = GameObject.FindGameObjectWithTag(playerColor + "Player");
        StartPlayerClientRpc(playerColor, player.GetComponent<NetworkPlayer>().Name, player);
    }

    [ClientRpc]
    private void StartPlayerClientRpc(string color, string name, NetworkObjectReference _player)
    {
        // Invoke and CancelInvoke use method names as strings, so renaming GrowIntensity or
        // ShrinkIntensity breaks them. Cancelling first stops a fade still running from the
        // previous turn.
        CancelInvoke("ShrinkIntensity");
        CancelInvoke("GrowIntensity");
        if (colorVignette != null)
        {
            colorVignette.SetActive(false);
        }
        colorVignette = transform.Find(color + "Vignette").gameObject;
        colorVignette.GetComponent<Volume>().profile.TryGet(out vignette);
        vignette.intensity.value = 0f;

        globalVignette.SetActive(false);
        colorVignette.SetActive(true);
        GrowIntensity();

        if (((GameObject)_player).GetComponent<NetworkObject>().IsLocalPlayer)
        {
            turninfoText.text = "Rajtad  a sor!";
        }
        else
        {
            // Each message is a format string where {0} receives the player's name.
            turninfoText.text = string.Format(messages[Random.Range(0, messages.Count)], name);
        }
        animator.Play("EnableText");
    }

    private void GrowIntensity()
    {
        if (vignette.intensity.value >= 0.3f)
        {
            vignette.intensity.value = 0.3f;
            return;
        }
        vignette.intensity.value += 0.01f;
        // Steps of 0.01 about every 0.016 seconds reach the 0.3 cap in roughly 30 calls, about
        // half a second.
        Invoke("GrowIntensity", 0.016f);
    }

    public void EndPlayerSelect()
    {
        if (!IsServer)
        {
            return;
        }

        EndPlayerSelectClientRpc();
    }

    [ClientRpc]
    private void EndPlayerSelectClientRpc()
    {
        CancelInvoke("GrowIntensity");
        // Relies on vignette set by StartPlayerClientRpc. GrowIntensity is cancelled so the two
        // loops do not fight over the value.
        ShrinkIntensity();
    }

    private void ShrinkIntensity()
    {
        if (vignette.intensity.value <= 0f)
        {
            vignette.intensity.value = 0f;
            foreach (Transform child in transform)
            {
                child.gameObject.SetActive(false);
            }
            globalVignette.SetActive(true);
            colorVignette = null;
            vignette = null;
            animator.Play("DisableText");

            return;
        }
        vignette.intensity.value -= 0.01f;
        Invoke("ShrinkIntensity", 0.016f);
    }
}
