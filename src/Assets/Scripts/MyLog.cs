using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// On-screen log that keeps every received message and persists across scene loads.
/// </summary>
public class MyLog : MonoBehaviour
{
    [SerializeField] private GameObject background;

    private int touchCount = 0;
    //the string the debug logger will display
    string myLog;
    //The string used to queue data, so you don't replace the debug log everyone time you debug something
    Queue myLogQueue = new Queue();

    void Start()
    {
        DontDestroyOnLoad(gameObject);
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.U))
        {
            gameObject.SetActive(gameObject.activeSelf);
        }    
    }

    /// <summary>
    /// Subscribing here and unsubscribing in OnDisable means only an enabled logger collects
    /// messages.
    /// </summary>
    void OnEnable()
    {
        //subscribe our method to the debug logging functions
        Application.logMessageReceived += HandleLog;
    }

    void OnDisable()
    {
        //unsubscribe our method to the debug logging functions
        Application.logMessageReceived -= HandleLog;
        // Disabling also hides the background so it never shows without the log.
        background.SetActive(false);
    }

    //our query to receive and log error and debug information
    void HandleLog(string logString, string stackTrace, LogType type)
    {
        //display the type of error or debug and its string
        myLog = logString;
        // Each message is queued; exceptions add a second entry holding the stack trace.
        string newString = "\n [" + type + "] : " + myLog;
        myLogQueue.Enqueue(newString);
        //if the log data is an actual error, or in the console Debug.LogException, then display its stack trace 
        if (type == LogType.Exception)
        {
            newString = "\n" + stackTrace;
            myLogQueue.Enqueue(newString);
        }

        // The displayed text is rebuilt from every queued entry on each message.
        myLog = string.Empty;
        foreach (string mylog in myLogQueue)
        {
            myLog += mylog;
        }
    }

    private void OnGUI()
    {
        GUILayout.Label(myLog);
    }


    /// <summary>
    /// Cycles through three states: disabled, enabled without background, enabled with background,
    /// then back to disabled.
    /// </summary>
    public void Toggle()
    {
        if (!enabled)
        {
            enabled = true;
        }
        else if (enabled && !background.activeSelf)
        {
            background.SetActive(true);
        }
        else if (enabled && background.activeSelf)
        {
            enabled = false;
            background.SetActive(false);
        }
    }
}
