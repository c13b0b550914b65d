/*
 * Record of one player's answer, holding the player's object and a time. Each constructor fills
 * just one answer form: a number, several numbers or text. difference and score are not set here.
 */
using UnityEngine;

internal class PlayerAnswer
{
    public GameObject player;
    public int guess;
    public int[] guesses;
    public string textGuess;
    public double time;
    public int difference;
    public int score;

    public PlayerAnswer(GameObject player, int guess, double time)
    {
        this.player = player;
        this.guess = guess;
        this.time = time;
    }

    public PlayerAnswer(GameObject player, int[] guesses, double time)
    {
        this.player = player;
        this.guesses = guesses;
        this.time = time;
    }

    public PlayerAnswer(GameObject player, string textGuess, double time)
    {
        this.player = player;
        this.textGuess = textGuess;
        this.time = time;
    }
}
