/*
 * Turns a native zero-terminated pointer array into a managed array, one factory-built element per
 * pointer; a zero array pointer gives null, not an empty array.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Nimble.Aruba
{
    class MarshalUtility
    {
        static public T[] ConvertPtrToArray<T>(IntPtr ptr, Func<IntPtr, T> factory)
        {
            if (ptr == IntPtr.Zero) return null;

            List<T> items = new List<T>();

            // read until find zero pointer
            foreach (var offsetPtr in Intptr_AsEnumerable(ptr))
            {
                if (offsetPtr ==  IntPtr.Zero)
                    break;
                items.Add(factory(offsetPtr));
            }

            return items.ToArray();
        }

        static IEnumerable<IntPtr> Intptr_AsEnumerable(IntPtr pArray)
        {
            int step = Marshal.SizeOf(typeof(IntPtr));
            // Endless by design: only the caller's zero check ends the walk, which steps one
            // pointer size at a time.
            for (int offset = 0; ; offset += step)
                yield return Marshal.ReadIntPtr(pArray, offset);
        }
    }
}
