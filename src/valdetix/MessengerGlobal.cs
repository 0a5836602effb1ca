using System.Collections.Generic;

public delegate void Callback();
public delegate void Callback<T>(T arg1);
public delegate void Callback<T, U>(T arg1, U arg2);
public delegate void Callback<T, U, V>(T arg1, U arg2, V arg3);

/// <summary>
/// Global messages by key. Each set of type arguments keeps its own table, so a broadcast reaches
/// only the listeners added with the same key and the same type arguments.
/// </summary>
public static class MessengerGlobal<T>
{
    private static readonly Dictionary<string, Callback<T>> _listeners = new Dictionary<string, Callback<T>>();

    public static void AddListener(string eventType, Callback<T> handler)
    {
        Callback<T> listeners;
        _listeners.TryGetValue(eventType, out listeners);
        _listeners[eventType] = listeners + handler;
    }

    /// <summary>
    /// A delegate built anew from the same method and target removes the listener.
    /// </summary>
    public static void RemoveListener(string eventType, Callback<T> handler)
    {
        Callback<T> listeners;
        if (_listeners.TryGetValue(eventType, out listeners))
            _listeners[eventType] = listeners - handler;
    }

    /// <summary>
    /// Calls the listeners registered when the broadcast starts; with none it does nothing.
    /// </summary>
    public static void Broadcast(string eventType, T arg1)
    {
        Callback<T> listeners;
        if (_listeners.TryGetValue(eventType, out listeners) && listeners != null)
            listeners(arg1);
    }
}

public static class MessengerGlobal<T, U>
{
    private static readonly Dictionary<string, Callback<T, U>> _listeners = new Dictionary<string, Callback<T, U>>();

    public static void AddListener(string eventType, Callback<T, U> handler)
    {
        Callback<T, U> listeners;
        _listeners.TryGetValue(eventType, out listeners);
        _listeners[eventType] = listeners + handler;
    }

    public static void RemoveListener(string eventType, Callback<T, U> handler)
    {
        Callback<T, U> listeners;
        if (_listeners.TryGetValue(eventType, out listeners))
            _listeners[eventType] = listeners - handler;
    }

    public static void Broadcast(string eventType, T arg1, U arg2)
    {
        Callback<T, U> listeners;
        if (_listeners.TryGetValue(eventType, out listeners) && listeners != null)
            listeners(arg1, arg2);
    }
}

public static class MessengerGlobal<T, U, V>
{
    private static readonly Dictionary<string, Callback<T, U, V>> _listeners = new Dictionary<string, Callback<T, U, V>>();

    public static void AddListener(string eventType, Callback<T, U, V> handler)
    {
        Callback<T, U, V> listeners;
        _listeners.TryGetValue(eventType, out listeners);
        _listeners[eventType] = listeners + handler;
    }

    public static void RemoveListener(string eventType, Callback<T, U, V> handler)
    {
        Callback<T, U, V> listeners;
        if (_listeners.TryGetValue(eventType, out listeners))
            _listeners[eventType] = listeners - handler;
    }

    public static void Broadcast(string eventType, T arg1, U arg2, V arg3)
    {
        Callback<T, U, V> listeners;
        if (_listeners.TryGetValue(eventType, out listeners) && listeners != null)
            listeners(arg1, arg2, arg3);
    }
}
