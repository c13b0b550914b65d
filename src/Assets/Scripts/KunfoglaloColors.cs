/*
 * Shared colours for glows, correct answers and the four players' tints. GetColor turns a colour
 * name such as "Red" into its tint and returns white for any other name, an empty one included.
 */
using UnityEngine;

public static class KunfoglaloColors
{
    public static readonly Color GoldenGlow = new Color(1f, 0.84f, 0.25f);
    public static readonly Color BlueGlow = new Color(0.3f, 0.6f, 1f);
    public static readonly Color CorrectAnswer = new Color(0.35f, 0.85f, 0.35f);

    // playerColor is a player's tag without "Player"
    public static Color GetColor(string playerColor)
    {
        switch (playerColor)
        {
            case "Red":
                return new Color(0.9f, 0.2f, 0.2f);
            case "Green":
                return new Color(0.2f, 0.75f, 0.25f);
            case "Blue":
                return new Color(0.2f, 0.4f, 0.9f);
            case "Yellow":
                return new Color(0.95f, 0.85f, 0.2f);
            default:
                return Color.white;
        }
    }
}
