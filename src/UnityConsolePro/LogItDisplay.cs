/*
 * Shows messages from LogIt.LogEvent on the attached Text, newest first, cutting each message and
 * the whole history to fixed lengths.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class LogItDisplay : MonoBehaviour
{

    private Text AttachedText;
    [SerializeField]
    private int maxLengthPerMessage = 250;
    private string pastLogs = string.Empty;

    private void Awake()
    {
        AttachedText = GetComponent<Text>();
    }

    private void Start()
    {
        // Keeps the entire canvas across scene loads, so the log survives them.
        DontDestroyOnLoad(AttachedText.canvas.gameObject);
    }

    void OnEnable()
    {
        // Removing first keeps the handler from being subscribed twice.
        LogIt.LogEvent -= HandleLogEvent;
        LogIt.LogEvent += HandleLogEvent;
    }

    void OnDisable()
    {
        LogIt.LogEvent -= HandleLogEvent;
    }

    private void HandleLogEvent(string obj)
    {
        if(obj.Length > maxLengthPerMessage)
        {
            obj = obj.Substring(0, maxLengthPerMessage);
        }

        // Newest goes on top, so the trim below drops the oldest text.
        pastLogs = obj + "\n\n" + pastLogs;
        const int MaxLengthOfString = 5000;
        if (pastLogs.Length > MaxLengthOfString)
        {
            pastLogs = pastLogs.Substring(0, MaxLengthOfString);
        }
        AttachedText.text = pastLogs;
    }
}
