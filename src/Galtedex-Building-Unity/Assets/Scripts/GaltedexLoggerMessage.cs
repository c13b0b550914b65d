/*
 * Fills one on-screen log entry with its text and a background colour chosen by log type, and
 * removes the entry after 25 seconds or when RemoveMessage is called.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GaltedexLoggerMessage : MonoBehaviour
{
    [SerializeField]
    private TMP_Text msgText;

    [SerializeField]
    private Image image;

    [Space(10)]
    [SerializeField]
    private Color ExeptionColor;
    [Space(10)]
    [SerializeField]
    private Color WarningColor;

    private void Start()
    {
        Destroy(this.gameObject, 25);
    }

    public void SetData(LogType type, string logString)
    {
        msgText.text = logString;

        // Log and Assert types leave the image's existing colour unchanged.
        if (type == LogType.Error || type == LogType.Exception)
        {
            image.color = ExeptionColor;
        }
        else if (type == LogType.Warning)
        {
            image.color = WarningColor;
        }
    }

    public void RemoveMessage()
    {
        Destroy(this.gameObject);
    }
}
