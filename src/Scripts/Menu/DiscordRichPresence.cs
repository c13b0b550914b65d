/*
 * Publishes a Discord rich-presence activity built from the inspector fields, with a start stamp
 * taken once in Start. Every frame, Update pumps the SDK callbacks and pushes the activity again.
 * The client is created lazily: whenever a call throws, the catch path tries to construct it, and
 * a failure there is swallowed so the game keeps running without Discord.
 */
using UnityEngine;

public class DiscordRichPresence : MonoBehaviour
{
    [SerializeField] private long applicationID;
    [Space()]
    [SerializeField] public string details;
    [SerializeField] public string state;
    [Space()]
    [SerializeField] public string largeImage;
    [SerializeField] public string largeText;

    private static bool instanceExists;
    private long time;

    private Discord.Discord discord;

    void Awake()
    {
        // Awake replaces any inspector value of state with a fixed main-menu text.
        state = "Élvezi az életet a fömenüben ;)";
    }

    void Start()
    {
        // Milliseconds since the Unix epoch, stored once and sent as the activity's start
        // timestamp.
        time = System.DateTimeOffset.Now.ToUnixTimeMilliseconds();
    }

    private void Update()
    {
        try
        {
            // On the first frame discord is still null, so this throws NullReferenceException and
            // control passes to the catch that creates the client.
            discord.RunCallbacks();
            UpdateStatus();
        }
        catch
        {
            try
            {
                discord = new Discord.Discord(applicationID, (ulong)Discord.CreateFlags.NoRequireDiscord);
            }
            catch
            {

            }
        }
    }

    void UpdateStatus()
    {

        var activityManager = discord.GetActivityManager();
        var activity = new Discord.Activity
        {
            Details = details,
            State = state,

            Assets =
                {
                    LargeImage = largeImage,
                    LargeText = largeText
                },

            Timestamps = { Start = time }
        };
        activityManager.UpdateActivity(activity, (result) =>
        {
        });
    }
}
