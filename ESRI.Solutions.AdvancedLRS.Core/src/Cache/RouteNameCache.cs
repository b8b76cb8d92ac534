/*
 * Maps route ids to route names, filled up front from the routes passed to Add or on demand from
 * the backing route cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ESRI.Solutions.AdvancedLRS.Core.Cache
{
    /// <summary>
    /// Read-through cache of event route names.
    /// </summary>
    public class RouteNameCache
    {
        //State
        private readonly RouteFeatureCache _backingStore;
        private readonly IDictionary<string, string> _cache = new Dictionary<string, string>();

        public RouteNameCache(RouteFeatureCache backingStore)
        {
            if (backingStore == null) throw new ArgumentNullException("backingStore");
            _backingStore = backingStore;
        }

        public void Add(IEnumerable<NetworkRoute> routes)
        {
            foreach (NetworkRoute route in routes)
            {
                string routeId = route.RouteId;
                if (string.IsNullOrEmpty(routeId)) continue;

                string routeName = route.RouteName;
                // An empty name never replaces a known one, while a non-empty name always
                // overwrites it, so the last non-empty name wins.
                if (string.IsNullOrEmpty(routeName) && _cache.ContainsKey(routeId)) continue;

                _cache[routeId] = routeName ?? "";
            }
        }

        public string Get(string routeId)
        {
            if (string.IsNullOrEmpty(routeId)) return "";

            string name;
            if (_cache.TryGetValue(routeId, out name)) return name;

            // Takes the first non-empty name among the id's routes; for example, names null, "",
            // "Main" give "Main". A miss is stored as "" so the backing store is not asked again.
            name = _backingStore.Get(routeId)
                .Select(route => route.RouteName)
                .FirstOrDefault(s => !string.IsNullOrEmpty(s)) ?? "";

            _cache[routeId] = name;
            return name;
        }
    }
}
