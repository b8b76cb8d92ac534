// Stand-in for the host application's API (not the real library): only what the parts call.
using System.Collections.Generic;
using ESRI.ArcGIS.SystemUI;
namespace ESRI.ArcGIS.ADF.BaseClasses
{

    /// <summary>
    /// Base of the host's menus: a caption and the command ids the menu lists, in order.
    /// </summary>
    public abstract class BaseMenu : IMenuDef
    {
        private readonly List<string> _items = new List<string>();
        private readonly List<bool> _beginGroup = new List<bool>();

        public virtual string Caption { get { return string.Empty; } }
        public virtual string Name { get { return string.Empty; } }
        public int ItemCount { get { return _items.Count; } }

        protected void AddItem(string id)
        {
            AddItem(id, 0);
        }

        protected void AddItem(string id, int subType)
        {
            _items.Add(subType == 0 ? id : id + ":" + subType);
            _beginGroup.Add(false);
        }

        protected void BeginGroup()
        {
            if (_beginGroup.Count > 0)
                _beginGroup[_beginGroup.Count - 1] = true;
        }

        public void GetItemInfo(int pos, IItemDef itemDef)
        {
            itemDef.ID = _items[pos];
            itemDef.Group = pos > 0 && _beginGroup[pos - 1];
        }
    }
}
