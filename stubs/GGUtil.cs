// Stand-in for the in-house utility library (GGUtil, GGUtil.Misc, GGUtil.Containers, GGUtil.Math,
// GGUtil.Serialization): the asset registry, inline value-type lists, handle containers, seeded
// random sources and the value writer and reader that systems save and load through.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Unity.Collections;

namespace GGUtil
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class DatabaseStringAttribute : Attribute
    {
        public DatabaseStringAttribute(string category) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class CreateAssetButtonAttribute : Attribute
    {
        public CreateAssetButtonAttribute(params object[] typesAndLabels) { }
    }

    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Struct)]
    public sealed class BurstVerifiableAttribute : Attribute { }

    public static class TypeUtil
    {
        public static bool Implements(Type type, Type baseType) => baseType.IsAssignableFrom(type);
    }

    public static class AssetsLoadSettings
    {
        public static readonly Dictionary<Type, Type> subassetToMainAssetTypeMap = new Dictionary<Type, Type>();
    }

    public struct AssetHandle<T> where T : class
    {
        public int id;
    }

    public struct AssetItem<T> where T : class
    {
        public int id;
        public T asset;
    }

    /// <summary>
    /// The loaded assets of one type, each under an id that is never 0. The host registers what the
    /// engine would load.
    /// </summary>
    public static class Assets<T> where T : class
    {
        private static readonly List<AssetItem<T>> _items = new List<AssetItem<T>>();

        public static AssetHandle<T> Register(T asset)
        {
            if (!TryGet(asset, out var handle))
            {
                handle.id = _items.Count + 1;
                _items.Add(new AssetItem<T> { id = handle.id, asset = asset });
            }

            return handle;
        }

        public static IEnumerable<AssetItem<T>> GetAssets() => _items.ToArray();

        public static bool TryGet(int id, out T asset)
        {
            bool found = id > 0 && id <= _items.Count;
            asset = found ? _items[id - 1].asset : null;
            return found;
        }

        public static bool TryGet(T asset, out AssetHandle<T> handle)
        {
            handle = default;
            int index = asset == null ? -1 : _items.FindIndex(item => ReferenceEquals(item.asset, asset));
            if (index < 0)
                return false;

            handle.id = _items[index].id;
            return true;
        }

        /// <summary>
        /// The host registers assets as they load, so the coroutine ends at once.
        /// </summary>
        public static IEnumerator InitializeAsync(string label, string database)
        {
            yield break;
        }
    }
}

namespace GGUtil.Misc
{
    [InlineArray(4)]
    public struct InlineBuffer4<T>
    {
        private T _element0;
    }

    [InlineArray(8)]
    public struct InlineBuffer8<T>
    {
        private T _element0;
    }

    internal static class InlineListUtil
    {
        public static T Get<T>(Span<T> items, int count, int index)
        {
            if ((uint)index >= (uint)count)
                throw new IndexOutOfRangeException();
            return items[index];
        }

        public static void Set<T>(Span<T> items, int count, int index, T value)
        {
            if ((uint)index >= (uint)count)
                throw new IndexOutOfRangeException();
            items[index] = value;
        }

        public static void Add<T>(Span<T> items, ref int count, T item)
        {
            if (count == items.Length)
                throw new InvalidOperationException($"List is full ({items.Length})");
            items[count++] = item;
        }

        public static void RemoveAt<T>(Span<T> items, ref int count, int index)
        {
            Get(items, count, index);
            items.Slice(index + 1, count - index - 1).CopyTo(items.Slice(index));
            items[--count] = default;
        }

        public static void UnstableRemoveAt<T>(Span<T> items, ref int count, int index)
        {
            Get(items, count, index);
            items[index] = items[count - 1];
            items[--count] = default;
        }

        public static int Fill<T>(Span<T> items, T[] source)
        {
            int count = source == null ? 0 : System.Math.Min(source.Length, items.Length);
            for (int i = 0; i < count; i++)
                items[i] = source[i];
            return count;
        }
    }

    /// <summary>
    /// Up to four elements held inline, so copying the list copies its elements.
    /// </summary>
    public struct ValueTypeList4<T> where T : struct
    {
        private InlineBuffer4<T> _items;
        private int _count;

        public ValueTypeList4(T[] items) : this() { _count = InlineListUtil.Fill<T>(_items, items); }

        public int Count => _count;
        public int MaxSize => 4;

        public T this[int index]
        {
            get => InlineListUtil.Get<T>(_items, _count, index);
            set => InlineListUtil.Set<T>(_items, _count, index, value);
        }

        public void Add(T item) => InlineListUtil.Add<T>(_items, ref _count, item);
        public void RemoveAt(int index) => InlineListUtil.RemoveAt<T>(_items, ref _count, index);
        public void UnstableRemoveAt(int index) => InlineListUtil.UnstableRemoveAt<T>(_items, ref _count, index);
        public void Clear() => this = default;
    }

    /// <summary>
    /// Up to eight elements held inline, so copying the list copies its elements.
    /// </summary>
    public struct ValueTypeList8<T> where T : struct
    {
        private InlineBuffer8<T> _items;
        private int _count;

        public ValueTypeList8(T[] items) : this() { _count = InlineListUtil.Fill<T>(_items, items); }

        public int Count => _count;
        public int MaxSize => 8;

        public T this[int index]
        {
            get => InlineListUtil.Get<T>(_items, _count, index);
            set => InlineListUtil.Set<T>(_items, _count, index, value);
        }

        public void Add(T item) => InlineListUtil.Add<T>(_items, ref _count, item);
        public void RemoveAt(int index) => InlineListUtil.RemoveAt<T>(_items, ref _count, index);
        public void UnstableRemoveAt(int index) => InlineListUtil.UnstableRemoveAt<T>(_items, ref _count, index);
        public void Clear() => this = default;
    }

    /// <summary>
    /// Exactly four elements held inline.
    /// </summary>
    public struct ValueTypeArray4<T> where T : struct
    {
        private InlineBuffer4<T> _items;

        public ValueTypeArray4(T[] items) : this() { InlineListUtil.Fill<T>(_items, items); }

        public int Length => 4;

        public T this[int index]
        {
            get => _items[index];
            set => _items[index] = value;
        }
    }

    /// <summary>
    /// Exactly eight elements held inline.
    /// </summary>
    public struct ValueTypeArray8<T> where T : struct
    {
        private InlineBuffer8<T> _items;

        public ValueTypeArray8(T[] items) : this() { InlineListUtil.Fill<T>(_items, items); }

        public int Length => 8;

        public T this[int index]
        {
            get => _items[index];
            set => _items[index] = value;
        }
    }

    public static class ReinterpretExtensions
    {
        public static TTo ReinterpretCast<TFrom, TTo>(this TFrom value) where TFrom : unmanaged where TTo : unmanaged
        {
            return Unsafe.As<TFrom, TTo>(ref value);
        }
    }
}

namespace GGUtil.Containers
{
    public struct UnsafeNativeList<T> : IDisposable where T : struct
    {
        internal List<T> items;

        public UnsafeNativeList(Allocator allocator)
        {
            items = new List<T>();
        }

        public bool IsCreated => items != null;
        public int Length => items.Count;

        public T this[int index]
        {
            get => items[index];
            set => items[index] = value;
        }

        public void Add(T item) => items.Add(item);
        public void Clear() => items.Clear();
        public T[] ToArray() => items.ToArray();

        public void Dispose()
        {
            items?.Clear();
        }
    }

    /// <summary>
    /// A class, not a struct: the runtime cannot load a struct whose field is a generic struct
    /// instantiated over a struct that holds the first one again (UtilityDecider and
    /// UtilityEvaluator), and a reference field breaks that cycle. Copies still share the storage.
    /// </summary>
    public class UnsafeNativeArray<T> : IDisposable where T : struct
    {
        private T[] _items;

        public UnsafeNativeArray(int length, Allocator allocator)
        {
            _items = new T[length];
        }

        public int Length => _items.Length;

        public T this[int index]
        {
            get => _items[index];
            set => _items[index] = value;
        }

        public void Dispose()
        {
            _items = new T[0];
        }
    }

    public static class UnsafeNativeArrayExtensions
    {
        /// <summary>
        /// An extension, so that the default value (null) answers false.
        /// </summary>
        extension<T>(UnsafeNativeArray<T> array) where T : struct
        {
            public bool IsCreated => array != null;
        }
    }

    public struct UnsafeNativeHashMap<TKey, TValue> : IDisposable where TKey : struct, IEquatable<TKey> where TValue : struct
    {
        internal Dictionary<TKey, TValue> map;

        public UnsafeNativeHashMap(int capacity, Allocator allocator)
        {
            map = new Dictionary<TKey, TValue>(capacity);
        }

        public TValue this[TKey key]
        {
            get => map[key];
            set => map[key] = value;
        }

        public bool TryGetValue(TKey key, out TValue value) => map.TryGetValue(key, out value);

        public void Dispose()
        {
            map?.Clear();
        }
    }
}

namespace GGUtil.Math
{
    public static class MathUtil
    {
        private static uint Mix(uint h)
        {
            h ^= h >> 16;
            h *= 0x85EBCA6Bu;
            h ^= h >> 13;
            h *= 0xC2B2AE35u;
            h ^= h >> 16;
            return h;
        }

        /// <summary>
        /// Derives one seed from two, so that different pairs give unrelated seeds.
        /// </summary>
        public static int GetRandomSeed(int seed1, int seed2)
        {
            return (int)Mix((uint)seed1 * 0x9E3779B1u ^ Mix((uint)seed2 + 0x7F4A7C15u));
        }

        public static global::Unity.Mathematics.Random GetRandom(int seed)
        {
            uint state = Mix((uint)seed);
            return new global::Unity.Mathematics.Random(state == 0 ? 1u : state);
        }

        public static global::Unity.Mathematics.Random GetRandom(int seed1, int seed2) => GetRandom(GetRandomSeed(seed1, seed2));
    }
}

namespace GGUtil.Serialization
{
    public interface ISerializationWriter
    {
        void WriteValue<T>(T value) where T : unmanaged;
    }

    public interface ISerializationReader
    {
        T ReadValue<T>() where T : unmanaged;
    }

    /// <summary>
    /// Writes unmanaged values as their raw bytes, one after another.
    /// </summary>
    internal class BinaryValueWriter : ISerializationWriter
    {
        private readonly MemoryStream _stream = new MemoryStream();

        public void WriteValue<T>(T value) where T : unmanaged
        {
            _stream.Write(MemoryMarshal.AsBytes(new ReadOnlySpan<T>(ref value)));
        }

        public byte[] ToArray() => _stream.ToArray();
    }

    internal class BinaryValueReader : ISerializationReader
    {
        private readonly byte[] _data;
        private int _position;

        public BinaryValueReader(byte[] data)
        {
            _data = data;
        }

        public T ReadValue<T>() where T : unmanaged
        {
            T value = MemoryMarshal.Read<T>(_data.AsSpan(_position));
            _position += Unsafe.SizeOf<T>();
            return value;
        }
    }
}
