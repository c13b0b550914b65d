/// <summary>
/// Holds the base web address that request paths are appended to.
/// </summary>
public static class KunfoglaloURLs
{
    public const string calmenoNet = "https://calmeno.net";
}
