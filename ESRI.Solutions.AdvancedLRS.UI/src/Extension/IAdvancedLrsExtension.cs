/*
 * Defines what an Advanced LRS extension exposes to callers: the host application, a handler for
 * ArcMap document events, and a settable IDisposable property named SharedObject.
 */
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.ADF.BaseClasses;
using System;
using ESRI.ArcGIS.Display;
using ESRI.Solutions.AdvancedLRS.Core;
using System.Windows.Forms;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using NLog;

namespace ESRI.Solutions.AdvancedLRS.UI.Extension
{
    public interface IAdvancedLrsExtension
    {
        IDisposable SharedObject { get; set; }
        MxDocumentEventsHandler MxDocumentEventsHandler { get; }
        IApplication Application { get; }
    }
}
