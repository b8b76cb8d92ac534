/*
 * Lets ArcMap users set the temporal date filter on LRS layers through SetDateFilterForm, and
 * reports the current filter in the command's message. OnCreate keeps a hook helper only when the
 * hook has an active view, and caches the application and the Advanced LRS extension. Message
 * scans the extension's LRS layers, recomputes each layer's TemporalDate and stores the shared
 * date in _mxdDateFilter, or DateTime.MinValue when the layers disagree. OnClick passes that value
 * and the layer list to the form, so it uses whatever Message last computed, and refreshes the
 * document when the form returns OK.
 */
namespace ESRI.Solutions.AdvancedLRS.UI.Commands
{

    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using ArcGIS.ADF.CATIDs;

    using NLog;

    using ESRI.ArcGIS.ADF.BaseClasses;
    using ESRI.ArcGIS.ArcMapUI;
    using ESRI.ArcGIS.Controls;
    using ESRI.ArcGIS.Framework;

    using Extension;

    using Core;
    using Core.Utils;

    using Forms;

    using Properties;

    using UI.ExtensionMethods;
    using UI.Utils;

    /// <summary>
    /// Registered as an ArcMap command; its ProgId ends in SetDateFilterCommand rather than the
    /// class name.
    /// </summary>
    [Guid("BFAD6056-F8CA-4DA6-B9DE-6BEC68D93F15")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("ESRI.Solutions.AdvancedLRS.UI.SetDateFilterCommand")]
    [ComVisible(true)]
    public sealed class SetDateTimeFilterCommand : BaseCommand
    {
        #region COM Registration Function(s)

        [ComRegisterFunction]
        [ComVisible(false)]
        private static void RegisterFunction(Type registerType)
        {
            // Required for ArcGIS Component Category Registrar support
            ArcGISCategoryRegistration(registerType);
        }

        [ComUnregisterFunction]
        [ComVisible(false)]
        private static void UnregisterFunction(Type registerType)
        {
            // Required for ArcGIS Component Category Registrar support
            ArcGISCategoryUnregistration(registerType);
        }

        private static void ArcGISCategoryRegistration(Type registerType)
        {
            string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            // Registers in the ArcMap (Mx) command category.
            MxCommands.Register(regKey);
        }

        private static void ArcGISCategoryUnregistration(Type registerType)
        {
            string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            MxCommands.Unregister(regKey);
        }

        #endregion

        // Constructor
        public SetDateTimeFilterCommand()
        {
            var resources = Resources.ResourceManager;
            m_category = "Roads and Highways";
            m_caption = resources.GetString("SetDateFilter");         //localizable text
            m_message = resources.GetString("SetDateFilter_Message"); //localizable text 
            m_toolTip = resources.GetString("SetDateFilter");         //localizable text 
            m_name = "AdvancedLRS_SetDateFilter";                     // unique id, non-localizable (e.g. "MyCategory_MyMap_MyName")
            m_bitmap = Resources.SetDateFilter16;
        }

        #region Overridden Class Methods

        public override void OnCreate(object hook)
        {
            try
            {
                // The hook helper resolves the active view from the hook; a missing view, or an
                // exception while setting the hook, leaves the command disabled and skips the rest
                // of OnCreate.
                _hookHelper = new HookHelperClass  {Hook = hook};
                if (_hookHelper.ActiveView == null)
                    _hookHelper = null;
            }
            catch
            {
                _hookHelper = null;
            }

            m_enabled = (_hookHelper != null);
            if (!m_enabled)
                return;

            // _application is assigned only for an ArcMap application hook.
            if (hook is IMxApplication)
                _application = (IApplication) hook;

            // Cached here; Message repeats the lookup while the cached value is still null.
            _advancedLrsExtension = _application.GetAdvancedLrsExtension();
        }

        public override string Message
        {
            get
            {
                if (_advancedLrsExtension == null)
                    _advancedLrsExtension = _application.GetAdvancedLrsExtension();

                List<LrsFeatureLayer> lrsFeatureLayers = null;
                if (_advancedLrsExtension != null)
                    lrsFeatureLayers = _advancedLrsExtension.MxDocumentEventsHandler.LrsLayers;

                // With no LRS layers the generic message is returned, and _mxdDateFilter keeps its
                // previous value.
                if (lrsFeatureLayers.IsEmpty())
                    return Resources.SetDateFilter_Message;

                _mxdDateFilter = null;
                bool firstDateInd = true;
                bool commonInd = true;

                for (int i = 0; i < lrsFeatureLayers.Count; ++i)
                {
                    LrsFeatureLayer lrsFeatureLayer = lrsFeatureLayers[i];
                    // Event and bound event layers are skipped, so only the remaining layers
                    // decide the common date.
                    if (lrsFeatureLayer.EntityType == LrsEntityType.Event ||
                        lrsFeatureLayer.EntityType == LrsEntityType.BoundEvent)
                        continue;

                    // Stores a freshly computed filter date on the layer each time Message is
                    // read.
                    lrsFeatureLayer.TemporalDate = HelperMethods.GetDateFilter(lrsFeatureLayer);

                    // A null or MinValue date marks a layer without a usable filter, which rules
                    // out a common date.
                    if (lrsFeatureLayer.TemporalDate == null || (DateTime) lrsFeatureLayer.TemporalDate == DateTime.MinValue)
                        commonInd = false;           // some layers not time aware

                    if (firstDateInd) // use the first feature layer as a base
                    {
                        firstDateInd = false;
                        _mxdDateFilter = lrsFeatureLayer.TemporalDate;
                    }

                    // This is a nullable comparison: two nulls count as equal, and null against a
                    // date counts as different. Example: dates D and D keep commonInd true, while
                    // D and E, or D and null, clear it.
                    if (_mxdDateFilter != lrsFeatureLayer.TemporalDate) // no common base
                        commonInd = false;
                }

                if (commonInd)
                {
                    // Reached only when every layer was skipped as an event layer, because a null
                    // date on any scanned layer has already cleared commonInd.
                    if (_mxdDateFilter == null)
                        return Resources.SetDateFilter_SystemDate;    // none are temporal

                    // Example: two layers both filtered to the same date give the common-date
                    // message formatted with that date.
                    return String.Format(Resources.SetDateFilter_CommonDate, _mxdDateFilter.Value);
                }
                    
                //DateTime.MinValue is used to indicate custom date selection, not a valid filter
                _mxdDateFilter = DateTime.MinValue;

                // _mxdDateFilter now holds the MinValue marker, which OnClick passes to the form.
                return Resources.SetDateFilter_CustomDate;
            }
        }

        /// <summary>
        /// Enabled property: Sub-classes should override to update enabled state.
        /// </summary>
        public override bool Enabled
        {
            get
            {
                // The command needs the extension to be enabled and to report at least one LRS
                // layer.
                if (!_application.IsAdvancedLrsExtensionEnabled())
                    return false;

                if (_advancedLrsExtension == null ||
                    _advancedLrsExtension.MxDocumentEventsHandler.LrsLayers.IsEmpty())
                    return false;

                return true;
            }
        }

        public override void OnClick()
        {
            try
            {
                var lrsFeatureLayers = _advancedLrsExtension.MxDocumentEventsHandler.LrsLayers;
                // Passes whatever Message last stored: a shared date, DateTime.MinValue for mixed
                // filters, or null.
                var setDateFilterForm = new SetDateFilterForm(lrsFeatureLayers, _mxdDateFilter);
                var dialogResult = setDateFilterForm.ShowDialog();
                // Any result other than OK leaves the map untouched.
                if (dialogResult != DialogResult.OK)
                    return;

                var mxDocument = _application.Document as IMxDocument;
                if (mxDocument == null)
                    return;

                // Updates the table of contents and then redraws the active view after the dialog
                // is accepted.
                mxDocument.UpdateContents();

                mxDocument.ActiveView.Refresh();
            }
            catch (Exception ex)
            {
                // Failures are only logged; no message box is shown.
                Logger.ErrorException("SetDateFilter_OnClick() failed: ", ex);
            }
        }

        #endregion

        #region Private Members
        private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();

        private IApplication _application;
        private IHookHelper _hookHelper;
        private IAdvancedLrsExtension _advancedLrsExtension;

        /// <summary>
        /// Null, a shared date or DateTime.MinValue, as computed by Message; OnClick reads it.
        /// </summary>
        private DateTime? _mxdDateFilter;

        #endregion
    }
}
