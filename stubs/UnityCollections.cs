// Stand-in for Unity's Collections package (Unity.Collections and its LowLevel.Unsafe): native
// containers are handles, so every copy of one shares the same storage, as the real ones do.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Unity.Jobs;

namespace Unity.Collections
{
    public enum Allocator
    {
        Temp,
        TempJob,
        Persistent,
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ReadOnlyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class NativeDisableParallelForRestrictionAttribute : Attribute { }

    public struct NativeArray<T> : IDisposable where T : struct
    {
        internal T[] items;

        /// <summary>
        /// The stub keeps the given array itself, so writes through either one show in both,
        /// whereas Unity's constructor from an array copies it into newly allocated native memory.
        /// </summary>
        public NativeArray(T[] items)
        {
            this.items = items;
        }

        public int Length => items.Length;

        public T this[int index]
        {
            get => items[index];
            set => items[index] = value;
        }

        /// <summary>
        /// Only this copy loses its storage and other copies keep reading the elements, whereas
        /// Unity frees the memory shared by every copy.
        /// </summary>
        public void Dispose()
        {
            items = null;
        }
    }

    public struct NativeList<T> : IDisposable where T : struct
    {
        internal List<T> items;

        public NativeList(Allocator allocator) : this(0, allocator) { }

        public NativeList(int capacity, Allocator allocator)
        {
            items = new List<T>(capacity);
        }

        public int Length => items.Count;

        public T this[int index]
        {
            get => items[index];
            set => items[index] = value;
        }

        public void Add(T item) => items.Add(item);

        public void AddRange(NativeArray<T> array) => items.AddRange(array.items);

        public void Dispose()
        {
            items?.Clear();
        }

        public JobHandle Dispose(JobHandle inputDeps)
        {
            Dispose();
            return inputDeps;
        }
    }

    public struct NativeHashMap<TKey, TValue> : IDisposable where TKey : struct, IEquatable<TKey> where TValue : struct
    {
        internal Dictionary<TKey, TValue> map;

        public NativeHashMap(int capacity, Allocator allocator)
        {
            map = new Dictionary<TKey, TValue>(capacity);
        }

        public TValue this[TKey key]
        {
            get => map[key];
            set => map[key] = value;
        }

        public bool ContainsKey(TKey key) => map.ContainsKey(key);

        public bool TryGetValue(TKey key, out TValue value)
        {
            return map.TryGetValue(key, out value);
        }

        public NativeArray<TValue> GetValueArray(Allocator allocator)
        {
            var values = new TValue[map.Count];
            map.Values.CopyTo(values, 0);
            return new NativeArray<TValue>(values);
        }

        public void Dispose()
        {
            map?.Clear();
        }
    }
}

namespace Unity.Collections.LowLevel.Unsafe
{
    public static unsafe class UnsafeUtility
    {
        public static void* AddressOf<T>(ref T output) where T : struct => System.Runtime.CompilerServices.Unsafe.AsPointer(ref output);
    }
}
