// Working replacement for the NotificationCenter helper: observers registered by name hear a posted notification by SendMessage.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One shared centre. AddObserver(observer, name) registers a component for a notification name (once,
/// however often it is called); PostNotification sends the message `name` with a Notification argument to
/// the GameObject of every observer of that name (SendMessage, DontRequireReceiver). Destroyed observers are
/// dropped. An observer added with a sender only hears posts from that sender.
/// </summary>
public class NotificationCenter
{
    static NotificationCenter defaultCenter;

    class Entry
    {
        public Component observer;
        public object sender;
    }

    readonly Dictionary<string, List<Entry>> observers = new Dictionary<string, List<Entry>>();

    public static NotificationCenter DefaultCenter()
    {
        if (defaultCenter == null)
            defaultCenter = new NotificationCenter();
        return defaultCenter;
    }

    public void AddObserver(Component observer, string name)
    {
        AddObserver(observer, name, null);
    }

    public void AddObserver(Component observer, string name, object sender)
    {
        if (string.IsNullOrEmpty(name))
        {
            Debug.Log("Null name specified for notification in AddObserver.");
            return;
        }
        List<Entry> list;
        if (!observers.TryGetValue(name, out list))
            observers[name] = list = new List<Entry>();
        foreach (Entry e in list)
        {
            if (e.observer == observer && e.sender == sender)
                return;
        }
        Entry entry = new Entry();
        entry.observer = observer;
        entry.sender = sender;
        list.Add(entry);
    }

    public void PostNotification(Component sender, string name)
    {
        PostNotification(sender, name, null);
    }

    public void PostNotification(Component sender, string name, Hashtable data)
    {
        PostNotification(new Notification(sender, name, data));
    }

    public void PostNotification(Notification notification)
    {
        if (notification == null || string.IsNullOrEmpty(notification.name))
        {
            Debug.Log("Null name sent to PostNotification.");
            return;
        }
        List<Entry> list;
        if (!observers.TryGetValue(notification.name, out list))
            return;
        foreach (Entry e in list.ToArray())
        {
            if (e.observer == null)
            {
                list.Remove(e);    // destroyed since it registered
                continue;
            }
            if (e.sender != null && !ReferenceEquals(e.sender, notification.sender))
                continue;
            e.observer.gameObject.SendMessage(notification.name, notification, SendMessageOptions.DontRequireReceiver);
        }
    }
}

/// <summary>What an observer's method receives: who posted, the name, and optional data.</summary>
public class Notification
{
    public Component sender;
    public string name;
    public Hashtable data;

    public Notification(Component sender, string name) : this(sender, name, null) { }

    public Notification(Component sender, string name, Hashtable data)
    {
        this.sender = sender;
        this.name = name;
        this.data = data;
    }
}
