/*
 * Keeps up to 100 disposable thumbnail objects per collection in three static lists, each ordered
 * from least to most recently used. A lookup moves a hit to the end of its list, and an insert
 * evicts the front entry when the list is full. Evicted objects are released through the optional
 * custom disposer hook.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Linq;

namespace Lorvevo.Services
{
    public static class ThumbsCache
    {
        public static object GetFromCache(string id, CacheCollection collection)
        {
            List<Tuple<string, IDisposable>> cache = null;

            if (collection == CacheCollection.Gallery)
                cache = _cacheGallery;
            else if (collection == CacheCollection.SpaceAlbum)
                cache = _cacheSpaceAlbum;
            else if (collection == CacheCollection.Transfers)
                cache = _cacheTransfers;

            var info = cache.FirstOrDefault(x => x.Item1.Equals(id));
            // An entry stored with a null object counts as a miss.
            if (info?.Item2 != null)
            {
                // Removing and re-adding moves the hit to the end. If the hook reports it already
                // disposed, it stays removed and null is returned.
                cache.Remove(info);

                if (CustomIsDisposed?.Invoke(info.Item2) == true)
                    return null;

                cache.Add(info);

                return info.Item2;
            }

            return null;
        }

        public static void AddToCache(string id, IDisposable obj, CacheCollection collection)
        {
            // A duplicate id keeps the existing object, which the lookup also refreshes, and the
            // passed object is not disposed here.
            if (id == null || GetFromCache(id, collection) != null)
                return;

            List<Tuple<string, IDisposable>> cache = null;
            if (collection == CacheCollection.Gallery)
                cache = _cacheGallery;
            else if (collection == CacheCollection.SpaceAlbum)
                cache = _cacheSpaceAlbum;
            else if (collection == CacheCollection.Transfers)
                cache = _cacheTransfers;

            // Index 0 is the least recently used entry, so evicting it first keeps the count at or
            // below 100.
            if (cache.Count >= CACHE_SIZE)
            {
                var elem = cache[0];
                cache.Remove(elem);
                if (CustomDisposer != null)
                    CustomDisposer(elem.Item2);
                else
                    elem.Item2?.Dispose();
            }

            cache.Add(new Tuple<string, IDisposable>(id, obj));
        }

        private const int CACHE_SIZE = 100;

        static List<Tuple<string, IDisposable>> _cacheGallery = new List<Tuple<string, IDisposable>>(CACHE_SIZE);
        static List<Tuple<string, IDisposable>> _cacheSpaceAlbum = new List<Tuple<string, IDisposable>>(CACHE_SIZE);
        static List<Tuple<string, IDisposable>> _cacheTransfers = new List<Tuple<string, IDisposable>>(CACHE_SIZE);

        public delegate void CustomImageDispose(IDisposable obj);

        public delegate bool CustomImageIsDisposed(IDisposable obj);
        /// <summary>
        /// These hooks are optional: when set, CustomDisposer replaces Dispose for evicted objects,
        /// and CustomIsDisposed lets lookups drop objects already freed.
        /// </summary>
        public static CustomImageDispose CustomDisposer = null;
        public static CustomImageIsDisposed CustomIsDisposed = null;

        public enum CacheCollection { Gallery, SpaceAlbum, Transfers };
    }
}
