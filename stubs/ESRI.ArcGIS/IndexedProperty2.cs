// Stand-in for the host application's API (not the real library): only what the parts call.
using System;

namespace ESRI.ArcGIS
{
    /// <summary>
    /// A COM indexed property with two indices as C# callers write it (map.Layers[uid, true]):
    /// reading goes straight to the owner's get_X.
    /// </summary>
    public sealed class IndexedProperty<TIndex1, TIndex2, TValue>
    {
        private readonly Func<TIndex1, TIndex2, TValue> _get;

        public IndexedProperty(Func<TIndex1, TIndex2, TValue> get)
        {
            _get = get;
        }

        public TValue this[TIndex1 index1, TIndex2 index2]
        {
            get { return _get(index1, index2); }
        }
    }
}
