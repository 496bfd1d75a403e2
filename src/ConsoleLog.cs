/*
 * Keeps console messages in order in a list on a lazily created shared instance.
 */
using System.Collections.Generic;

public class ConsoleLog
{
    public List<string> logHistory = new List<string>();
    private static ConsoleLog instance;

    void Awake ()
    {   
        if (logHistory == null)
        {
            logHistory = new List<string>();
        }
    }

    public static ConsoleLog Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new ConsoleLog();
            }
            return instance;
        }
    }

    /// <summary>
    /// Log writes to the shared instance's list, not this object's, so Instance must have been
    /// created first; null messages are dropped.
    /// </summary>
    public void Log (string message)
    {
        if (instance.logHistory == null)
        {
            instance.logHistory = new List<string>();
        }

        // reality check
        if (message == null)
        {
            return;
        }

        instance.logHistory.Add (message);
    }
}
