/*
 * Converts between managed collections and the native shapes the bridge passes: zero-terminated
 * pointer lists (strings or native objects), counted arrays of structs, and NimbleBridge_Map key/value
 * lists. The marshal type says who owns native memory handed to managed code: a ReturnValue belongs to
 * the caller, so it is freed here once copied; a CallbackParam stays owned by the native side. The lists
 * and maps built for native calls are allocated here and handed over to the native side. A zero pointer
 * always gives an empty result, never null. Nimble.Aruba keeps its own MarshalUtility, which gives null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SimpleJSON;

public static class MarshalUtility
{
    public enum MarshalType
    {
        ReturnValue,
        CallbackParam
    }

    /// <summary>
    /// Reads a zero-terminated list of native strings.
    /// </summary>
    public static string[] ConvertPtrToStringArray(IntPtr ptr, MarshalType marshalType)
    {
        var strings = new List<string>();
        if (ptr == IntPtr.Zero)
        {
            return strings.ToArray();
        }

        foreach (var stringPtr in ReadPointerList(ptr))
        {
            strings.Add(Marshal.PtrToStringUTF8(stringPtr));
            if (marshalType == MarshalType.ReturnValue)
            {
                Marshal.FreeCoTaskMem(stringPtr);
            }
        }
        if (marshalType == MarshalType.ReturnValue)
        {
            Marshal.FreeCoTaskMem(ptr);
        }
        return strings.ToArray();
    }

    /// <summary>
    /// Reads a zero-terminated list of native object pointers, wrapping each one through the factory;
    /// the wrappers take ownership of the objects.
    /// </summary>
    public static T[] ConvertPtrToArray<T>(IntPtr ptr, Func<IntPtr, T> factory)
    {
        var items = new List<T>();
        if (ptr == IntPtr.Zero)
        {
            return items.ToArray();
        }

        foreach (var itemPtr in ReadPointerList(ptr))
        {
            items.Add(factory(itemPtr));
        }
        return items.ToArray();
    }

    /// <summary>
    /// Reads a native array of length structs (or ints) laid out one after another.
    /// </summary>
    public static T[] ConvertPtrToArray<T>(int length, IntPtr ptr, MarshalType marshalType)
    {
        if (ptr == IntPtr.Zero || length <= 0)
        {
            return new T[0];
        }

        var items = new T[length];
        int size = Marshal.SizeOf<T>();
        for (int i = 0; i < length; i++)
        {
            IntPtr itemPtr = IntPtr.Add(ptr, i * size);
            items[i] = Marshal.PtrToStructure<T>(itemPtr);
            if (marshalType == MarshalType.ReturnValue && !typeof(T).IsPrimitive)
            {
                Marshal.DestroyStructure<T>(itemPtr);
            }
        }
        if (marshalType == MarshalType.ReturnValue)
        {
            Marshal.FreeCoTaskMem(ptr);
        }
        return items;
    }

    /// <summary>
    /// Builds a zero-terminated native string list; the native call that receives it owns it.
    /// </summary>
    public static IntPtr ConvertArrayToPtr(IEnumerable<string> strings)
    {
        var list = strings == null ? new List<string>() : new List<string>(strings);
        int step = IntPtr.Size;
        IntPtr ptr = Marshal.AllocCoTaskMem((list.Count + 1) * step);
        for (int i = 0; i < list.Count; i++)
        {
            Marshal.WriteIntPtr(ptr, i * step, Marshal.StringToCoTaskMemUTF8(list[i]));
        }
        Marshal.WriteIntPtr(ptr, list.Count * step, IntPtr.Zero);
        return ptr;
    }

    /// <summary>
    /// Builds a native map of the dictionary's pairs; the native call that receives it owns its lists.
    /// </summary>
    public static NimbleBridge_Map ConvertDictionaryToMap(Dictionary<string, string> dictionary)
    {
        var map = new NimbleBridge_Map();
        if (dictionary == null)
        {
            return map;
        }

        map.length = dictionary.Count;
        map.keys = ConvertArrayToPtr(dictionary.Keys);
        map.values = ConvertArrayToPtr(dictionary.Values);
        return map;
    }

    public static Dictionary<string, string> ConvertMapToDictionary(NimbleBridge_Map map, MarshalType marshalType)
    {
        return ConvertMapToDictionary<string, string>(map, marshalType);
    }

    /// <summary>
    /// Reads the map's keys and values as strings and converts each to the requested type.
    /// </summary>
    public static Dictionary<TKey, TValue> ConvertMapToDictionary<TKey, TValue>(NimbleBridge_Map map, MarshalType marshalType)
    {
        var dictionary = new Dictionary<TKey, TValue>();
        string[] keys = ConvertPtrToStringArray(map.keys, marshalType);
        string[] values = ConvertPtrToStringArray(map.values, marshalType);
        int count = Math.Min(map.length, Math.Min(keys.Length, values.Length));
        for (int i = 0; i < count; i++)
        {
            dictionary[(TKey)Convert.ChangeType(keys[i], typeof(TKey))] = (TValue)Convert.ChangeType(values[i], typeof(TValue));
        }
        return dictionary;
    }

    /// <summary>
    /// Objects become dictionaries, arrays lists, and every other value its text; a null object gives
    /// an empty dictionary.
    /// </summary>
    public static Dictionary<string, object> ConvertJsonToDictionary(JSONObject json)
    {
        var dictionary = new Dictionary<string, object>();
        if (json == null)
        {
            return dictionary;
        }

        foreach (var pair in json)
        {
            dictionary[pair.Key] = ConvertJsonToObject(pair.Value);
        }
        return dictionary;
    }

    private static object ConvertJsonToObject(JSONNode node)
    {
        if (node is JSONObject)
        {
            return ConvertJsonToDictionary((JSONObject)node);
        }
        if (node is JSONArray)
        {
            var list = new List<object>();
            foreach (JSONNode item in (JSONArray)node)
            {
                list.Add(ConvertJsonToObject(item));
            }
            return list;
        }
        if (node is JSONNull)
        {
            return null;
        }
        return node.Value;
    }

    private static IEnumerable<IntPtr> ReadPointerList(IntPtr ptr)
    {
        for (int offset = 0; ; offset += IntPtr.Size)
        {
            IntPtr item = Marshal.ReadIntPtr(ptr, offset);
            if (item == IntPtr.Zero)
            {
                yield break;
            }
            yield return item;
        }
    }
}
