/*
 * Declares the handler signature for network feature class change notifications, and the ways an
 * event can get its data: a new feature class, an imported schema, an existing feature class or an
 * external event.
 */
using System.Windows.Forms;
using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Catalog;
using ESRI.ArcGIS.CatalogUI;
using ESRI.ArcGIS.DataSourcesRaster;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.DataManagementTools;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geoprocessor;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.GeoprocessingUI;
using ESRI.ArcGIS.SystemUI;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.UI.Controls;
using ESRI.Solutions.AdvancedLRS.UI.Forms;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.UI.Utils;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using NLog;

namespace ESRI.Solutions.AdvancedLRS.UI
{
    public delegate void NetworkFeatureClassChangedHandler(object sender, NetworkFCChangedArgs e);

    /// <summary>
    /// The members after NewFeatureClass take 1, 2 and 3 in order, while None shares 0 with
    /// NewFeatureClass, so a value read back as None cannot be told apart from NewFeatureClass.
    /// </summary>
    enum EventSource
    {
        NewFeatureClass = 0,
        ImportSchema,
        UseExistingFeatureClass,
        ExternalEvent,
        // No existing source (0): the event gets a new feature class.
        None = NewFeatureClass
    }
}
