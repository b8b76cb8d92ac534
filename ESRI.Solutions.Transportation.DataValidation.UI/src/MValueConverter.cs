/*
 * Converts the units of the M values on a route layer's shapes as a COM-visible geoprocessing tool
 * whose work lives in MValueConverterController. Execute checks the license, has a controller
 * parse the route layer, source and target esriUnits and a decimal count, then passes them to
 * ProcessShapes. ParameterInfo and UpdateParameters each use a fresh controller, so only the
 * parameter array links the calls.
 */
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.Solutions.Transportation.DataValidation.UI.Controllers;
using ESRI.Solutions.Transportation.DataValidation.UI.Properties;
using System;
using System.Runtime.InteropServices;


namespace ESRI.Solutions.Transportation.DataValidation.UI
{
    [Guid("4EDF3E70-46F7-4A3A-AD7C-12315E9A4EFA")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("ESRI.Solutions.AdvancedLRS.UI.MValueConverter")]
    [ComVisible(true)]
    public class MValueConverter : BaseGPFunction, IGPFunction2
    {
        public static string GPName = "ConvertMValueUnitsOfMeasure";
        public static string GPDisplayName = Resources.ConvertMValueUnits;

        public MValueConverter() : base(GPName, GPDisplayName, 23000001)
        {

        }

        #region "IGPFunction2 Implementation"
        public static string Description { get { return Resources.ConvertMValueUnitsDescription; } }

        public IArray ParameterInfo
        {
            get
            {
                var controller = new MValueConverterController();
                return controller.CreateParameterInfo();
            }
        }

        public void Execute(IArray paramvalues, ITrackCancel trackCancel, IGPEnvironmentManager envMgr, IGPMessages message)
        {
            if (!IsLicensed())
            {
                // The license check comes first, so nothing is parsed or edited when it fails.
                message.AddError(0, string.Format(Resources.ToolNameNotLicensedToRun, DisplayName));
                return;
            }
            var converter = new  MValueConverterController();
            IFeatureLayer inputRouteLayer;
            esriUnits inputMeasureUnit, outputMeasureUnit;
            short numDecimals;
            // On false the controller may already have written errors to message; the generic
            // parse error is added and no shape is processed.
            if (!converter.ParseParameters(paramvalues, message,
                                 out inputRouteLayer, out inputMeasureUnit, out outputMeasureUnit, out numDecimals))
            {
                message.AddError(0, Resources.CannotParseParameters);
                return;
            }

            // The decimal count arrives as a short and is used by ProcessShapes; cancellation
            // through trackCancel is also handled there.
            var success = converter.ProcessShapes(message, trackCancel,
                                      inputRouteLayer, inputMeasureUnit, outputMeasureUnit, numDecimals);
            if (!success)
            {
                message.AddError(0, Resources.CannotConvertMValues);
                return;
            }

            // Written only when both parsing and ProcessShapes returned true.
            message.AddMessage(Resources.ToolCompletedSuccessfully);
        }

        public override void UpdateParameters(IArray paramValues, IGPEnvironmentManager envMgr)
        {
            // The environment manager is not passed on; updates depend only on the parameter
            // values.
            var calibrator = new MValueConverterController();
            calibrator.UpdateParameters(paramValues);
        }
        #endregion
    }
}
