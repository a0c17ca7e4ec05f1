// Stand-in for Unity's Unity.Collections (native containers, allocators): not Unity's code, written from the game's calls.
// The containers are managed; copies of a container share its storage as Unity's do.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Unity.Collections
{
    public enum Allocator { Invalid = 0, None = 1, Temp = 2, TempJob = 3, Persistent = 4 }

    public struct NativeArray<T> : IDisposable, IEnumerable<T> where T : struct
    {
        T[] items;
        /// <summary>
        /// The allocator argument is ignored in this stub, which uses managed arrays, unlike Unity,
        /// which allocates native memory from the chosen allocator.
        /// </summary>
        public NativeArray(int length, Allocator allocator) { items = new T[length]; }
        public NativeArray(T[] array, Allocator allocator) { items = (T[])array.Clone(); }

        public bool IsCreated => items != null;
        public int Length => items.Length;
        public T this[int index] { get => items[index]; set => items[index] = value; }
        public T[] ToArray() => (T[])items.Clone();
        /// <summary>
        /// Dispose here clears only this copy's reference, so other copies keep working, unlike
        /// Unity, where disposing invalidates every copy.
        /// </summary>
        public void Dispose() { items = null; }

        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)items).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public struct NativeList<T> : IDisposable, IEnumerable<T> where T : struct
    {
        List<T> items;
        public NativeList(Allocator allocator) : this(0, allocator) { }
        public NativeList(int initialCapacity, Allocator allocator) { items = new List<T>(initialCapacity); }

        public bool IsCreated => items != null;
        public int Length => items.Count;
        public T this[int index] { get => items[index]; set => items[index] = value; }
        public void Add(in T value) => items.Add(value);
        public void Clear() => items.Clear();
        public void Sort<U>(U comparer) where U : IComparer<T> => items.Sort(comparer);
        public void Dispose() { items = null; }

        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Key to many values.</summary>
    public struct NativeParallelMultiHashMap<TKey, TValue> : IDisposable
        where TKey : struct, IEquatable<TKey> where TValue : struct
    {
        Dictionary<TKey, List<TValue>> map;
        public NativeParallelMultiHashMap(int capacity, Allocator allocator) { map = new Dictionary<TKey, List<TValue>>(capacity); }

        public bool IsCreated => map != null;
        public void Add(TKey key, TValue value)
        {
            if (!map.TryGetValue(key, out var list)) map[key] = list = new List<TValue>();
            list.Add(value);
        }
        public void Dispose() { map = null; }
    }

    /// <summary>Small list kept inside a component (EntityTracking.candidateTargets); only declared by the game.</summary>
    public struct FixedList64Bytes<T> where T : unmanaged { }
}
