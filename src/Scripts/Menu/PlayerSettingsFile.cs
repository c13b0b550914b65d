/// <summary>
/// Player settings holding music volume, 1 by default, saved by SaveSystem.
/// </summary>
public class PlayerSettingsFile
{
    public float MusicVolume = 1f;
}
