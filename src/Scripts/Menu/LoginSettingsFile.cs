/// <summary>
/// Username and login key pair that SaveSystem stores one value per line.
/// </summary>
public class LoginSettingsFile
{
    public string username;
    public string loginKey;

    public LoginSettingsFile(string username, string loginKey)
    {
        this.username = username;
        this.loginKey = loginKey;
    }
}
