/*
 * Shows Unity log messages as on-screen entries while toggled on with Ctrl+Shift+D, and keeps one
 * logger across scene loads. Start removes this object if another object tagged GaltedexLogger
 * exists, then marks it persistent. ToggleLogger subscribes or unsubscribes HandleLog on
 * Application.logMessageReceived. Each received log pushes existing entries up and adds a new
 * entry from the p_message prefab, which GaltedexLoggerMessage fills and later removes.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
public class GaltedexLogger : MonoBehaviour
{
    [SerializeField]
    private GameObject p_message;

    private bool _active = false;

    private void Start()
    {
        DestroyIfDuplicate();

        DontDestroyOnLoad(gameObject);
    }

    private void DestroyIfDuplicate()
    {
        GameObject[] loggers = GameObject.FindGameObjectsWithTag("GaltedexLogger");

        if (loggers.Length > 1)
        {
            Destroy(this.gameObject);
        }
    }

    private void Update()
    {
        // GetKeyDown on D fires once per press, so holding the keys does not toggle repeatedly.
        if (Input.GetKey(KeyCode.LeftControl) && Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.D))
        {
            ToggleLogger();
        }
    }

    public void ToggleLogger()
    {
        // The disable message is logged before unsubscribing and the start message after
        // subscribing, so both show up on screen.
        if (_active)
        {
            Debug.Log("Galtedex Logger disabled.");

            Application.logMessageReceived -= HandleLog;
        }
        else
        {
            Application.logMessageReceived += HandleLog;

            Debug.Log("Started Galtedex Logger. Disable with CTRL + SHIFT + D");
        }

        _active = !_active;
    }

    private void HandleLog(string logString, string stackTrace, LogType type)
    {
        foreach (Transform text in transform)
        {
            RectTransform rect = text.GetComponent<RectTransform>();

            // Each existing entry moves up 125 units, so the newest entry takes the bottom slot.
            rect.anchoredPosition = new Vector3(rect.anchoredPosition.x, rect.anchoredPosition.y + 125, 0f);
        }

        RectTransform msg = Instantiate(p_message).GetComponent<RectTransform>();

        msg.GetComponent<GaltedexLoggerMessage>().SetData(type, logString);
        msg.SetParent(transform);
    }

    private void OnDestroy()
    {
        Application.logMessageReceived -= HandleLog;
    }
}
