/*
 * Translates events from one linear referencing method to another as a COM-visible geoprocessing
 * tool that defers all logic to LrmTranslatorController. The framework reads ParameterInfo to lay
 * out the dialog, then calls UpdateParameters and UpdateMessages while the user edits, and Execute
 * to run. Execute checks the license, lets a controller turn the parameter array into layers,
 * output locations, field names, a match mode and two field lengths, and passes them in the same
 * order to TranslateEventsToAnotherLRM. Each member makes a new controller, so state lives only in
 * the parameter array.
 */
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.esriSystem;
using ESRI.Solutions.Transportation.DataValidation.UI.Controllers;
using ESRI.Solutions.Transportation.DataValidation.UI.Properties;
using System;
using System.Runtime.InteropServices;


namespace ESRI.Solutions.Transportation.DataValidation.UI
{
    [Guid("73B2CE5E-1B46-48B7-A44E-2FDAF12D2663")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("ESRI.Solutions.AdvancedLRS.UI.LrmTranslator")]
    [ComVisible(true)]
    public class LrmTranslator : BaseGPFunction, IGPFunction2
    {
        public static string GPName = "TranslateEventsFromLRMToLRM";
        public static string GPDisplayName = Resources.TranslateEventLayer;

        /// <summary>
        /// Name, display name and the numeric argument are handed to the base class as they are;
        /// DisplayName comes back from it for the license error.
        /// </summary>
        public LrmTranslator() : base(GPName, GPDisplayName, 23000008)
        {

        }

        #region "IGPFunction2 Implementation"
        public static string Description { get { return Resources.TranslateEventLayerDescription; } }

        public IArray ParameterInfo
        {
            get
            {
                // Each read builds a new controller and returns its CreateParameterInfo result.
                var controller = new LrmTranslatorController();
                return controller.CreateParameterInfo();
            }
        }

        public void Execute(IArray paramvalues, ITrackCancel trackCancel, IGPEnvironmentManager envMgr, IGPMessages message)
        {
            if (!IsLicensed())
            {
                // Reported before any parsing, so an unlicensed run never opens the input layers
                // or touches the output location.
                message.AddError(0, string.Format(Resources.ToolNameNotLicensedToRun, DisplayName));
                return;
            }
            var translator = new LrmTranslatorController();
            IFeatureLayer fromEventsLayer, toNetworkLayer;
            string outputPath;
            IWorkspace outputWorkspace;
            IFeatureDataset outputFeatureDataset;
            string outputWorkspacePath, outputFeatureClassName;
            string routeIdField, routeId2Field;
            string fromMeasureField;
            string toMeasureField, multiMatchMode;
            int eventRouteIdFieldLength, networkRouteIdFieldLength;

            // The out values, from the two layers through both route id field lengths, are valid only
            // when this returns true.
            if (!translator.ParseParameters(paramvalues, message, out fromEventsLayer, out toNetworkLayer, 
                                            out outputPath, 
                                            out outputWorkspace, out outputFeatureDataset, 
                                            out outputWorkspacePath, out outputFeatureClassName, out routeIdField, out routeId2Field,
                                            out fromMeasureField, 
                                            out toMeasureField, out multiMatchMode,
                                            out eventRouteIdFieldLength, out networkRouteIdFieldLength))
            {
                // Any errors the controller already added through message stay in place; this adds
                // a generic one after them and skips translation.
                message.AddError(0, Resources.CannotParseParameters);
                return;
            }

            // Both the workspace objects and their path strings go to the controller, along with
            // the two route id fields and both route id field lengths, which it uses to match
            // routes between the event layer and the target network.
            var success = translator.TranslateEventsToAnotherLRM(message, trackCancel,
                                                                fromEventsLayer, toNetworkLayer,
                                                                outputPath, 
                                                                outputWorkspace, outputFeatureDataset,
                                                                outputWorkspacePath, outputFeatureClassName, routeIdField, routeId2Field,
                                                                fromMeasureField,
                                                                toMeasureField, multiMatchMode,
                                                                eventRouteIdFieldLength, networkRouteIdFieldLength);

            if (!success)
            {
                // The controller reports details through message; this only adds a summary error,
                // and the success message below is skipped.
                message.AddError(0, Resources.CannotTranslateEventsToAnotherLRM);
                return;
            }

            message.AddMessage(Resources.ToolCompletedSuccessfully);
        }

        public override void UpdateMessages(IArray paramValues, IGPEnvironmentManager envMgr, IGPMessages messages)
        {
            var translator = new LrmTranslatorController();
            // Unlike UpdateParameters, message validation receives the environment manager and the
            // framework's message list, so the controller can flag parameters itself.
            translator.UpdateMessages(paramValues, envMgr, messages);
        }

        public override void UpdateParameters(IArray paramValues, IGPEnvironmentManager envMgr)
        {
            var translator = new LrmTranslatorController();
            // Only the parameter values are passed; the environment is not consulted when updating
            // parameters.
            translator.UpdateParameters(paramValues);
        }
        #endregion
    }
}
