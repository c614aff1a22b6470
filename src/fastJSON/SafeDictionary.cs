/*
 * Wraps a Dictionary so every lookup, count, indexer access and add runs under one private lock
 * object, serializing access from several threads. Add keeps the first value for a key, while the
 * indexer setter overwrites it.
 */
namespace fastJSON
{
    using System.Collections.Generic;

    public sealed class SafeDictionary<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> _Dictionary;
        private readonly object _Padlock = new object();

        /// <summary>
        /// Capacity only presizes the inner dictionary; it does not cap the entry count.
        /// </summary>
        public SafeDictionary(int capacity) => this._Dictionary = new Dictionary<TKey, TValue>(capacity);

        public SafeDictionary() => this._Dictionary = new Dictionary<TKey, TValue>();

        public bool TryGetValue(TKey key, out TValue value)
        {
            lock (this._Padlock)
            {
                return this._Dictionary.TryGetValue(key, out value);
            }
        }

        public int Count
        {
            get
            {
                lock (this._Padlock)
                {
                    return this._Dictionary.Count;
                }
            }
        }

        public TValue this[TKey key]
        {
            get
            {
                lock (this._Padlock)
                {
                    // A missing key throws here; TryGetValue returns false instead.
                    return this._Dictionary[key];
                }
            }
            set
            {
                lock (this._Padlock)
                {
                    this._Dictionary[key] = value;
                }
            }
        }

        public void Add(TKey key, TValue value)
        {
            lock (this._Padlock)
            {
                // A duplicate key is silently ignored, so the earlier value stays.
                if (!this._Dictionary.ContainsKey(key))
                {
                    this._Dictionary.Add(key, value);
                }
            }
        }
    }
}
