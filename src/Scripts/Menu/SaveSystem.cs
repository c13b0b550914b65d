/*
 * Persists the login pair and the player settings as two plain-text files under Unity's persistent
 * data folder. Each loader falls back to defaults when its file is absent. Login data is written
 * one value per line, username first. The volume is written and parsed with the invariant culture,
 * so a file saved under one locale still loads under another.
 */
using System.Globalization;
using System.IO;
using UnityEngine;

public static class SaveSystem
{
    private static string LoginPath { get { return Application.persistentDataPath + "/lib"; } }
    private static string SettingsPath { get { return Application.persistentDataPath + "/settings"; } }

    public static void Save(LoginSettingsFile file)
    {
        File.WriteAllLines(LoginPath, new string[] { file.username, file.loginKey });
    }

    public static LoginSettingsFile LoadLoginSettings()
    {
        if (!File.Exists(LoginPath))
        {
            return new LoginSettingsFile("", "");
        }

        string[] lines = File.ReadAllLines(LoginPath);
        // A file with fewer than two lines still loads, because each missing line becomes an empty
        // string; a one-line file gives its username and an empty key.
        return new LoginSettingsFile(lines.Length > 0 ? lines[0] : "", lines.Length > 1 ? lines[1] : "");
    }

    public static void Save(PlayerSettingsFile file)
    {
        File.WriteAllText(SettingsPath, file.MusicVolume.ToString(CultureInfo.InvariantCulture));
    }

    public static PlayerSettingsFile LoadPlayerSettings()
    {
        PlayerSettingsFile file = new PlayerSettingsFile();
        float volume;

        // A missing, empty or unparsable file leaves MusicVolume at 1, and a parsed value is used
        // as is, without clamping.
        if (File.Exists(SettingsPath) && float.TryParse(File.ReadAllText(SettingsPath), NumberStyles.Float, CultureInfo.InvariantCulture, out volume))
        {
            file.MusicVolume = volume;
        }

        return file;
    }
}
