/*
 * Carries managed callbacks through native code and back onto the main thread. MakeCallbackData keeps
 * an object under a new opaque key that is handed to native code as callback data; GetData finds it
 * again from the key. Keys are never released, because listeners, conductors and providers call back
 * with the same key many times. RunOnMainThread queues an action, whatever thread native code calls
 * from, and the helper's object runs the queue in order on the next Update.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class NimbleBridge_CallbackHelper : MonoBehaviour
{
    private static NimbleBridge_CallbackHelper _instance;
    private static readonly Dictionary<IntPtr, object> _data = new Dictionary<IntPtr, object>();
    private static readonly Queue<Action> _mainThreadActions = new Queue<Action>();
    private static long _lastKey = 0;

    /// <summary>
    /// Creates the helper's object on first use; that first call comes from the main thread, since a
    /// callback can only arrive after MakeCallbackData.
    /// </summary>
    public static NimbleBridge_CallbackHelper Get()
    {
        if (_instance == null)
        {
            var helperObject = new GameObject("NimbleBridge_CallbackHelper");
            DontDestroyOnLoad(helperObject);
            _instance = helperObject.AddComponent<NimbleBridge_CallbackHelper>();
        }
        return _instance;
    }

    public IntPtr MakeCallbackData(object data)
    {
        lock (_data)
        {
            var key = new IntPtr(++_lastKey);
            _data[key] = data;
            return key;
        }
    }

    public object GetData(IntPtr callbackData)
    {
        lock (_data)
        {
            object data;
            _data.TryGetValue(callbackData, out data);
            return data;
        }
    }

    public void RunOnMainThread(IntPtr callbackData, Action action)
    {
        lock (_mainThreadActions)
        {
            _mainThreadActions.Enqueue(action);
        }
    }

    private void Update()
    {
        while (true)
        {
            Action action;
            lock (_mainThreadActions)
            {
                if (_mainThreadActions.Count == 0)
                {
                    return;
                }
                action = _mainThreadActions.Dequeue();
            }

            action();
        }
    }
}
