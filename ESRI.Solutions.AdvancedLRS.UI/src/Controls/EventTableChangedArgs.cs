/*
 * Event data carrying an event table's field collection, set only by the constructor and read-only
 * to handlers.
 */
using System;
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.Solutions.AdvancedLRS.UI.Controls
{
    public class EventTableChangedArgs : EventArgs
    {
        public IFields Fields { get; private set; }

        public EventTableChangedArgs(IFields fields)
        {
            Fields = fields;
        }
    }
}
