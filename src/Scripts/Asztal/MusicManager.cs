/*
 * Plays background music and a question jingle on every client, driven by calls made on the
 * server. Each public method returns unless it runs on the server, then forwards to a ClientRpc
 * that does the audio work. The paused flag lets FixedUpdate start a new random track from the
 * hoditas or csata list whenever the current one ends, and keeps it from doing so while music is
 * paused or stopped.
 */
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

public class MusicManager : NetworkBehaviour
{
    [SerializeField]
    private AudioSource audioSource, questionSource;
    [SerializeField]
    private List<AudioClip> csata, hoditas;
    [SerializeField]
    private AudioClip question;

    private bool isCsata, paused = true;

    public void PlayMusic(string eventName)
    {
        if (!IsServer)
        {
            return;
        }

        PlayMusicClientRpc(eventName);
    }

    [ClientRpc]
    private void PlayMusicClientRpc(string eventName)
    {
        switch (eventName)
        {
            case "Hódítás":
                audioSource.clip = RandomizeHoditas();
                audioSource.Play();
                break;
            case "Csata":
                audioSource.clip = RandomizeCsata();
                audioSource.Play();
                break;
        }
        paused = false;
    }

    public void PlayQuestion()
    {
        if (!IsServer)
        {
            return;
        }

        PlayQuestionClientRpc();
    }

    [ClientRpc]
    private void PlayQuestionClientRpc()
    {
        // Pause keeps the track position for ResumeMusic. A paused source reports isPlaying false,
        // so paused must be set or FixedUpdate would start a new track.
        paused = true;
        audioSource.Pause();
        questionSource.Play();
    }

    public void StopMusic()
    {
        if (!IsServer)
        {
            return;
        }

        StopMusicClientRpc();
    }

    [ClientRpc]
    private void StopMusicClientRpc()
    {
        paused = true;
        audioSource.Pause();
        questionSource.Stop();
    }

    public void ResumeMusic()
    {
        if (!IsServer)
        {
            return;
        }

        ResumeMusicClientRpc();
    }

    [ClientRpc]
    private void ResumeMusicClientRpc()
    {
        questionSource.Stop();
        audioSource.UnPause();
        // Cleared only after UnPause, so FixedUpdate sees the resumed clip as playing and does not
        // replace it.
        paused = false;
    }

    private AudioClip RandomizeCsata()
    {
        // Random.Range with int arguments excludes the maximum, giving an index from 0 to Count -
        // 1. An empty list makes the indexer throw.
        return csata[Random.Range(0, csata.Count)];
    }

    private AudioClip RandomizeHoditas()
    {
        return hoditas[Random.Range(0, hoditas.Count)];
    }

    public void StartBattle()
    {
        if (!IsServer)
        {
            return;
        }

        StartBattleClientRpc();
    }

    [ClientRpc]
    private void StartBattleClientRpc()
    {
        isCsata = true;
    }

    private void FixedUpdate()
    {
        if (paused)
        {
            return;
        }

        if (!audioSource.isPlaying)
        {
            if (isCsata)
            {
                audioSource.clip = RandomizeCsata();
            }
            else
            {
                audioSource.clip = RandomizeHoditas();
            }
            audioSource.Play();
        }
    }
}
