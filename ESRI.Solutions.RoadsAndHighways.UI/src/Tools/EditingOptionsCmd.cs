using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Framework;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI;
using ESRI.Solutions.AdvancedLRS.UI.Extension;
using ESRI.Solutions.AdvancedLRS.UI.ExtensionMethods;
using ESRI.Solutions.RoadsAndHighways.Core;
using ESRI.Solutions.RoadsAndHighways.UI.ExtensionMethods;
using ESRI.Solutions.RoadsAndHighways.UI.Forms;
using ESRI.Solutions.RoadsAndHighways.UI.Properties;
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ESRI.Solutions.RoadsAndHighways.UI.Tools
{
    /// <summary>
    /// A command that edits the editing options.
    /// </summary>
    /// <seealso cref="T:ESRI.ArcGIS.ADF.BaseClasses.BaseCommand"/>
    [Guid("A6A1B393-462B-4C60-82DF-24FE7ADC1D22"), ClassInterface(ClassInterfaceType.None), ProgId("ESRI.Solutions.RoadsAndHighways.UI.Tools.EditingOptionsCmd")]
    [ComVisible(true)]
    public sealed class EditingOptionsCmd : BaseCommand
    {
        #region Private Members

        /// <summary>
        /// Hold the application
        /// </summary>
        // To be initialized in OnCreate()
        private IApplication _application;

        // Hold the Highways Extension
        private IHighwaysToolsShared _highwayToolsExtension;

        // Get the Advanced LRS extension implementation
        private IAdvancedLrsExtension _advancedLrsExtenson;

        #endregion Members

        #region Component Category Registration

        /// <summary>
        /// COM registration hook for the Editing Options command.
        /// </summary>
        [ComRegisterFunction()]
        [ComVisible(false)]
        private static void RegisterFunction(Type registerType)
        {
            // Required for ArcGIS Component Category Registrar support
            ArcGISCategoryRegistration(registerType);
        }

        [ComUnregisterFunction()]
        [ComVisible(false)]
        private static void UnregisterFunction(Type registerType)
        {
            // Required for ArcGIS Component Category Registrar support
            ArcGISCategoryUnregistration(registerType);
        }

        #region ArcGIS Component Category Registrar generated code
        /// <summary>
        /// Required method for ArcGIS Component Category registration -
        /// Do not modify the contents of this method with the code editor.
        /// </summary>
        private static void ArcGISCategoryRegistration(Type registerType)
        {
            // This key is built from the class Guid. The format must stay identical in the
            // unregister method.
            string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            // Registers the command in the ArcMap command category.
            MxCommands.Register(regKey);
        }

        /// <summary>
        /// Required method for ArcGIS Component Category unregistration -
        /// Do not modify the contents of this method with the code editor.
        /// </summary>
        private static void ArcGISCategoryUnregistration(Type registerType)
        {
            // This must mirror the registration key exactly so unregistration removes the same
            // entry.
            string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            // Removes the command from the ArcMap command category.
            MxCommands.Unregister(regKey);
        }

        #endregion
        #endregion Component Category Registration

        #region Properties

        /// <summary>
        /// Gets the highways tools extension.
        /// </summary>
        /// <value>
        /// The highways tools extension.
        /// </value>
        private IHighwaysToolsShared HighwaysToolsExtension
        {
            // Lazily resolved and cached once non-null. A null result is retried on the next
            // access.
            get
            {
                // _application is set only in OnCreate, so reading this before OnCreate throws.
                if (_highwayToolsExtension == null)
                    _highwayToolsExtension = _application.GetHighwaysToolsSharedExt();

                return _highwayToolsExtension;
            }

        }

        /// <summary>
        /// Gets the advanced lrs extension.
        /// </summary>
        /// <value>
        /// The advanced lrs extension.
        /// </value>
        private IAdvancedLrsExtension AdvancedLrsExtension
        {
            get
            {
                // The Advanced LRS extension is resolved independently of the Highways extension.
                // It can be null even when the Highways extension is present.
                if (_advancedLrsExtenson == null)
                {
                    // The result is passed straight to EditingOptionsForm and is not null-checked
                    // here.
                    _advancedLrsExtenson = _application.GetAdvancedLrsExtension();
                }

                return _advancedLrsExtenson;
            }

        }

        #endregion Properties

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="EditingOptionsCmd"/> class.
        /// </summary>
        public EditingOptionsCmd()
        {
            // Localize the base class properties

            base.m_category = "Roads and Highways";
            // Localized strings for the caption, status bar message and tooltip.
            base.m_caption = Resources.EditingOptions;
            base.m_message = Resources.EditingOptionsMessage;
            base.m_toolTip = Resources.ALRSEditingOptions;
            // This stable command name is what saved toolbar customizations refer to.
            base.m_name = "Roads and HighwaysEditingOptionsCmd";
            base.m_bitmap = Resources.EditingOptions16;
        }

        #endregion Constructor

        #region Base class overrides

        /// <summary>
        /// Overridden. Re-calculates if the command is enabled every time the extension is updated.
        /// </summary>
        public override bool Enabled
        {
            // Enabled needs a map, an ArcMap host, the Roads and Highways extension turned on, and
            // the tools extension resolved. Unlike the deselect command, no centerline selection
            // is required.
            get
            {
                // Enabled if ArcMap, Highways extensions are available
                return ((_application.GetMap() != null) &&
                        _application is IMxApplication &&
                        _application.IsRoadsAndHighwaysExtensionEnabled() &&
                        HighwaysToolsExtension != null);
            }
        }

        /// <summary>
        /// Occurs when this command is created.
        /// </summary>
        /// <param name="hook">Instance of the application</param>
        public override void OnCreate(object hook)
        {
            // Set the application
            _application = hook as IApplication;
            // Non-ArcMap hosts start disabled.
            m_enabled = hook is IMxApplication;
        }

        /// <summary>
        /// Overridden. Occurs when this command is clicked.
        /// </summary>
        public override void OnClick()
        {
            // Guards against a click arriving after the extension has become unavailable.
            if (HighwaysToolsExtension == null)
            {
                // Nothing is shown or saved when the extension is missing.
                return;
            }

            // The form is seeded only with the current KeepCenterlinesSelected value. The other
            // options shown in the form are sourced through the Advanced LRS extension.
            var editingOptionsForm = new EditingOptionsForm(HighwaysToolsExtension.KeepCenterlinesSelected, AdvancedLrsExtension);

            // Open the form as modal with setting the dialog window to be the parent and
            // store the DialogResult value in 'DialogResult' local variable
            var dialogResult =
                editingOptionsForm.ShowDialog(new Win32WindowWrapper(new IntPtr(_application.hWnd)));

            // If the dialog result is OK
            if (dialogResult == DialogResult.OK)
            {
                // Get the selected values
                HighwaysToolsExtension.KeepCenterlinesSelected = editingOptionsForm.KeepCenterlinesSelected;
                // WarnAboutGaps, the two control-point flags and KeepCenterlinesSelected are
                // written to the extension only on OK. Cancel leaves every option unchanged.
                HighwaysToolsExtension.WarnAboutGaps = editingOptionsForm.WarnAboutGaps;
                // The form property and the extension property have different names; the two must
                // stay paired.
                HighwaysToolsExtension.DoNotApplyEventBehaviorsForManualCPChanges = editingOptionsForm.DoNotApplyBehaviorsForManualCPChanges;
                // Set only on the extension, so it is not persisted to the registry by this
                // command.
                HighwaysToolsExtension.DoNotUpdateCPsInCartoRealign = editingOptionsForm.DoNotUpdateCPsInCartoRealign;

                // Save selection to the registry
                RegistryHelper.SetRegistryKey("SOFTWARE\\EsriLocationReferencing", "KeepCenterlinesSelected",
                    editingOptionsForm.KeepCenterlinesSelected ? 1 : 0);
            }
        }

        #endregion Base class overrides
    }
}
