/*
 * Bundles a progress dialog, a step progressor and a cancel tracker, so that long operations can
 * receive all three as one argument.
 */
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.RoadsAndHighways.Core.Helpers;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.RoadsAndHighways.Core.ExtensionMethods.ArcGIS;
using NLog;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geometry;

namespace ESRI.Solutions.RoadsAndHighways.Core.Classes
{
    public class ProgDialogObjects
    {
        /// <summary>
        /// All three fields start null; this class neither creates nor releases the objects they
        /// refer to.
        /// </summary>
        public IProgressDialog2 ProgDialog;
        public IStepProgressor StepProg;
        public ITrackCancel TrkCancel;
    }
}
