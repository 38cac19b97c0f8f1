/*
 * Keeps cached items of one kind reachable by two keys: every item is stored under its CacheGuid,
 * and items whose ServiceGuid is non-empty are also stored under that ServiceGuid. Items enter
 * through AddBaseType, which builds them from a T, or through Add, which takes them already built.
 * Uploaded indexes an item under a service guid it gained after it was added. Removal and lookup
 * accept either key and try the cache guid first. Changes to the two dictionaries, and most reads,
 * happen under a lock on the instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace EvernoteLib
{
    public class CacheDictionary<Value, T> where Value : CacheType<T>, new()
    {
        public Value AddBaseType(T t, EvernoteCache cache)
        {
            var c = new Value();
            c.EvernoteCache = cache;
            // The keys are read only after Initialize(t) has filled the new instance;
            // Dictionary.Add throws ArgumentException if either guid is already indexed.
            c.Initialize(t);
            lock (this)
            {
                _cacheDic.Add(c.CacheGuid, c);
                if (!string.IsNullOrEmpty(c.ServiceGuid))
                {
                    _serviceDic.Add(c.ServiceGuid, c);
                    // Only items that carry a service guid get UpdateServiceToCache, and it runs
                    // while the lock is still held.
                    c.UpdateServiceToCache(cache);
                }
            }
            return c;
        }
        /// <summary>
        /// Unlike AddBaseType, this indexes the item as given: neither Initialize nor
        /// UpdateServiceToCache is called.
        /// </summary>
        public void Add(Value c, EvernoteCache cache)
        {
            c.EvernoteCache = cache;
            lock (this)
            {
                _cacheDic.Add(c.CacheGuid, c);
                if (!string.IsNullOrEmpty(c.ServiceGuid))
                {
                    _serviceDic.Add(c.ServiceGuid, c);
                }
            }
        }
        /// <summary>
        /// Indexes an item already held under its cache guid by the service guid it now has; the
        /// cache index is not touched, and a guid already present makes Add throw.
        /// </summary>
        public void Uploaded(Value c)
        {
            lock (this)
            {
                _serviceDic.Add(c.ServiceGuid, c);
            }
        }
        /// <summary>
        /// The guid is tried first as a cache guid, then as a service guid; either match removes
        /// the item from both indexes, and an unknown guid does nothing.
        /// </summary>
        public void RemoveFromGuid(string guid)
        {
            Value c;
            lock (this)
            {
                if (TryGetValueFromCacheGuid(guid, out c))
                {
                    _cacheDic.Remove(guid);
                    if (!String.IsNullOrEmpty(c.ServiceGuid))
                        _serviceDic.Remove(c.ServiceGuid);
                }
                else if (TryGetValueFromServiceGuid(guid, out c))
                {
                    _serviceDic.Remove(guid);
                    _cacheDic.Remove(c.CacheGuid);
                }
            }
        }
        void RemoveFromCacheGuid(string cacheGuid)
        {
            Value c;
            lock (this)
            { 
                if (TryGetValueFromCacheGuid(cacheGuid, out c))
                {
                    _cacheDic.Remove(cacheGuid);
                    if (!String.IsNullOrEmpty(c.ServiceGuid))
                        _serviceDic.Remove(c.ServiceGuid);
                }
            }
        }
        public void RemoveFromServiceGuid(string serviceGuid)
        {
            Value c;
            lock (this)
            {
                if (TryGetValueFromServiceGuid(serviceGuid, out c))
                {
                    _serviceDic.Remove(serviceGuid);
                    _cacheDic.Remove(c.CacheGuid);
                }
            }
        }
        /// <summary>
        /// Unlike TryGetValueFromGuid, a guid that matches neither index throws
        /// InvalidOperationException with the guid in its message.
        /// </summary>
        public Value ValueFromGuid(string guid)
        {
            Value c;
            if (TryGetValueFromCacheGuid(guid, out c)) 
                return c;
            if (TryGetValueFromServiceGuid(guid, out c)) 
                return c;
            throw new InvalidOperationException("ValueFromGuid: guid not found " + guid);
        }
        public bool TryGetValueFromGuid(string guid, out Value value)
        {
            if (TryGetValueFromCacheGuid(guid, out value))
                return true;
            if (TryGetValueFromServiceGuid(guid, out value))
                return true;
            return false;
        }
        /// <summary>
        /// The indexer throws KeyNotFoundException for a missing key, so callers that are not sure
        /// the key exists should use the Try variants.
        /// </summary>
        Value ValueFromCacheGuid(string cacheGuid)
        {
            Value c;
            lock (this)
            {
                c = _cacheDic[cacheGuid];
            }
            return c;
        }
        public Value ValueFromServiceGuid(string serviceGuid)
        {
            Value c;
            lock (this)
            {
                c = _serviceDic[serviceGuid];
            }
            return c;
        }
        bool TryGetValueFromCacheGuid(string cacheGuid, out Value value)
        {
            bool ret;
            lock (this)
            {
                ret = _cacheDic.TryGetValue(cacheGuid, out value);
            }
            return ret;
        }
        public bool TryGetValueFromServiceGuid(string serviceGuid, out Value value)
        {
            bool ret;
            lock (this)
            {
                ret = _serviceDic.TryGetValue(serviceGuid, out value);
            }
            return ret;
        }
        public IEnumerable<Value> Values
        {
            get
            {
                Value[] valueArray;
                lock (this)
                {
                    // The values are copied to an array under the lock, so callers enumerate a
                    // snapshot while other threads add or remove items.
                    valueArray = _cacheDic.Values.ToArray();
                }
                return valueArray;
            }
        }
        public int Count { get { return _cacheDic.Count; }  } 
        Dictionary<string, Value> _cacheDic = new Dictionary<string, Value>();
        Dictionary<string, Value> _serviceDic = new Dictionary<string, Value>();

    }
}
