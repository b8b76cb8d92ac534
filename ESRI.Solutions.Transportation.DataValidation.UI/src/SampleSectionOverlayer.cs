/*
 * Overlays events onto sample sections as a COM-visible geoprocessing tool backed by
 * SampleSectionOverlayController. Execute checks the license, lets a controller parse the event
 * table with its query filter, the sample section feature class, the route id and from and to
 * measure field names on each side, and the output location and table name, then passes all of
 * them to DoOverlay. ParameterInfo builds its parameter list through a separate controller, so the
 * two calls share only the parameter array.
 */
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.esriSystem;
using ESRI.Solutions.Transportation.DataValidation.UI.Controllers;
using ESRI.Solutions.Transportation.DataValidation.UI.Properties;
using System;
using System.Runtime.InteropServices;


namespace ESRI.Solutions.Transportation.DataValidation.UI
{
    [Guid("46441D25-4D41-4CC1-B10D-5BA79C2DF46E")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("ESRI.Solutions.AdvancedLRS.UI.SampleSectionOverlayer")]
    [ComVisible(true)]
    public class SampleSectionOverlayer : BaseGPFunction, IGPFunction2
    {
        public static string GPName = "OverlaySampleSections";
        public static string GPDisplayName = Resources.OverlaySampleSections;

        /// <summary>
        /// Unlike the other tools, zero is passed as the numeric base constructor argument; name
        /// and display name come from the static fields.
        /// </summary>
        public SampleSectionOverlayer() : base(GPName, GPDisplayName, 0)
        {

        }

        #region "IGPFunction2 Implementation"
        public static string Description { get { return Resources.OverlaySampleSectionsDescription; } }

        public IArray ParameterInfo
        {
            get
            {
                // Each read creates a new controller and returns its CreateParameterInfo result.
                var controller = new SampleSectionOverlayController();
                return controller.CreateParameterInfo();
            }
        }

        public void Execute(IArray paramvalues, ITrackCancel trackCancel, IGPEnvironmentManager envMgr, IGPMessages message)
        {
            if (!IsLicensed())
            {
                message.AddError(0, string.Format(Resources.ToolNameNotLicensedToRun, DisplayName));
                return;
            }
            var sampleSectionOverlayer = new SampleSectionOverlayController();
            ITable layerTable;
            IQueryFilter queryFilter;
            IFeatureClass sampleSectionFC;
            string eventRouteIdFieldName, eventFromMeasureFieldName, eventToMeasureFieldName, sampleSectionRouteIdFieldName;
            string sampleSectionFromMeasureFieldName, sampleSectionToMeasureFieldName, outputPath, outputTableName;
            IWorkspace outputWorkspace;
            // The event side is read as an ITable plus an IQueryFilter, while the sample sections
            // arrive as a feature class; on false, errors the controller added stay in message and
            // the overlay is skipped.
            if (!sampleSectionOverlayer.ParseParameters(paramvalues, message, out layerTable, out queryFilter, out sampleSectionFC,
                                                        out eventRouteIdFieldName, out eventFromMeasureFieldName, out eventToMeasureFieldName, out sampleSectionRouteIdFieldName,
                                                        out sampleSectionFromMeasureFieldName, out sampleSectionToMeasureFieldName,
                                                        out outputPath,
                                                        out outputWorkspace, out outputTableName))
            {
                message.AddError(0, Resources.CannotParseParameters);
                return;
            }

            // The event field names and the sample section field names are given as three matching
            // pairs, route id then from and to measure, and DoOverlay pairs events with sections
            // through them; outputPath and outputWorkspace both describe the destination of
            // outputTableName.
            var success = sampleSectionOverlayer.DoOverlay(message, trackCancel,
                                                           layerTable, queryFilter, sampleSectionFC,
                                                           eventRouteIdFieldName, eventFromMeasureFieldName, eventToMeasureFieldName, sampleSectionRouteIdFieldName,
                                                           sampleSectionFromMeasureFieldName, sampleSectionToMeasureFieldName, 
                                                           outputPath,
                                                           outputWorkspace, outputTableName);

            if (!success)
            {
                // Added after any detailed errors from DoOverlay, and the method returns before
                // reporting success.
                message.AddError(0, Resources.CannotOverlaySampleSections);
                return;
            }

            message.AddMessage(Resources.ToolCompletedSuccessfully);
        }
        #endregion
    }
}
