using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Broadcasts the Events to their listeners, always on the main thread: a trigger on the main
/// thread calls the listeners at once, a trigger from a worker thread is queued and delivered by
/// Update at the next frame. The scene holds one EventManager.
/// </summary>
public class EventManager : MonoBehaviour
{
    private static EventManager instance;
    private static Dictionary<Event, UnityAction> listeners = new Dictionary<Event, UnityAction>();
    private static Queue<Event> pendingEvents = new Queue<Event>();
    // Replaced in Awake; until then the first thread that touches the class counts as the main one.
    private static int mainThreadId = Thread.CurrentThread.ManagedThreadId;

    void Awake()
    {
        instance = this;
        mainThreadId = Thread.CurrentThread.ManagedThreadId;
    }

    void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    void Update()
    {
        if (instance == null) instance = this;
        if (instance != this) return;
        while (true)
        {
            Event pendingEvent;
            lock (pendingEvents)
            {
                if (pendingEvents.Count == 0) break;
                pendingEvent = pendingEvents.Dequeue();
            }
            invokeListeners(pendingEvent);
        }
    }

    public static void StartListening(Event eventName, UnityAction listener)
    {
        UnityAction current;
        listeners.TryGetValue(eventName, out current);
        listeners[eventName] = current + listener;
    }

    public static void StopListening(Event eventName, UnityAction listener)
    {
        UnityAction current;
        if (listeners.TryGetValue(eventName, out current))
        {
            current -= listener;
            if (current == null) listeners.Remove(eventName);
            else listeners[eventName] = current;
        }
    }

    public static void TriggerEvent(Event eventName)
    {
        if (Thread.CurrentThread.ManagedThreadId == mainThreadId)
        {
            invokeListeners(eventName);
        }
        else
        {
            lock (pendingEvents)
            {
                pendingEvents.Enqueue(eventName);
            }
        }
    }

    private static void invokeListeners(Event eventName)
    {
        UnityAction listener;
        if (listeners.TryGetValue(eventName, out listener))
        {
            listener.Invoke();
        }
    }
}
