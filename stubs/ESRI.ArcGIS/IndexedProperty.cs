// Stand-in for the host application's API (not the real library): only what the parts call.
using System;

namespace ESRI.ArcGIS
{
    /// <summary>
    /// A COM indexed property as C# callers write it (row.Value[i], fields.Field[i]): reading and
    /// writing an index goes straight to the owner's get_X / set_X.
    /// </summary>
    public sealed class IndexedProperty<TIndex, TValue>
    {
        private readonly Func<TIndex, TValue> _get;
        private readonly Action<TIndex, TValue> _set;

        public IndexedProperty(Func<TIndex, TValue> get, Action<TIndex, TValue> set = null)
        {
            _get = get;
            _set = set;
        }

        public TValue this[TIndex index]
        {
            get { return _get(index); }
            set
            {
                if (_set == null)
                    throw new NotSupportedException("The property is read-only.");
                _set(index, value);
            }
        }
    }
}
