// Stand-in for the host application's API (not the real library): only what the parts call.
using System.Collections.Generic;
using ESRI.ArcGIS.SystemUI;
namespace ESRI.ArcGIS.ADF.BaseClasses
{

    /// <summary>
    /// Base of the host's toolbars: a caption and the command ids the toolbar shows, in order,
    /// each BeginGroup starting a new separator-delimited group.
    /// </summary>
    public abstract class BaseToolbar : IToolBarDef
    {
        private readonly List<string> _items = new List<string>();
        private readonly List<int> _subTypes = new List<int>();
        private readonly List<bool> _group = new List<bool>();
        private bool _beginGroup;

        public virtual string Caption { get { return string.Empty; } }
        public virtual string Name { get { return string.Empty; } }
        public int ItemCount { get { return _items.Count; } }

        protected void AddItem(string id)
        {
            AddItem(id, 0);
        }

        protected void AddItem(string id, int subType)
        {
            _items.Add(id);
            _subTypes.Add(subType);
            _group.Add(_beginGroup && _items.Count > 1);
            _beginGroup = false;
        }

        protected void BeginGroup()
        {
            _beginGroup = true;
        }

        public void GetItemInfo(int pos, IItemDef itemDef)
        {
            itemDef.ID = _items[pos];
            itemDef.SubType = _subTypes[pos];
            itemDef.Group = _group[pos];
        }
    }
}
