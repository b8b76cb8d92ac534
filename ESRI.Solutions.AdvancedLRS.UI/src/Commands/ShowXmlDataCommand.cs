/*
 * Defines an ArcMap command that opens the EditData blob of the current row in the Lrs_Edit_Log
 * table window, decodes it as UTF-8 text and shows it in EditLogPropertiesForm. OnCreate keeps the
 * application and enables the command only under ArcMap. Enabled enables it only while the active
 * table window shows a table named Lrs_Edit_Log. OnClick walks from the active table window to its
 * table control, the current row, the table, the row and the EditData field, and returns silently
 * at the first missing piece. Exceptions are logged and shown in a message box.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.GeoDatabaseUI;
using ESRI.ArcGIS.Location;
using ESRI.ArcGIS.esriSystem;
using ESRI.Solutions.AdvancedLRS.UI.Forms;
using NLog;

namespace ESRI.Solutions.AdvancedLRS.UI.Commands
{
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("802A3D99-EA7E-4A7D-8998-DB488B7A182E")]
    [ProgId("ESRI.Solutions.AdvancedLRS.UI.ShowXmlDataCommand")]
    [ComVisible(true)]
    public sealed class ShowXmlDataCommand : BaseCommand
    {
        /// <summary>
        /// Set in OnCreate and left null when the hook is not an IApplication; OnClick then returns
        /// at its first check.
        /// </summary>
        IApplication _application;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        #region COM Registration Function(s)
        [ComRegisterFunction()]
        [ComVisible(false)]
        static void RegisterFunction(Type registerType)
        {
            // Required for ArcGIS Component Category Registrar support
            ArcGISCategoryRegistration(registerType);
        }

        [ComUnregisterFunction()]
        [ComVisible(false)]
        static void UnregisterFunction(Type registerType)
        {
            // Required for ArcGIS Component Category Registrar support
            ArcGISCategoryUnregistration(registerType);
        }

        private static void ArcGISCategoryRegistration(Type registerType)
        {
            // The doubled braces in the format string are literal braces, so the key is
            // HKEY_CLASSES_ROOT\CLSID\{802A3D99-EA7E-4A7D-8998-DB488B7A182E}.
            string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            // Registers the class in the ArcMap commands component category, which is how ArcMap
            // finds the command.
            MxCommands.Register(regKey);
        }

        private static void ArcGISCategoryUnregistration(Type registerType)
        {
            string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            MxCommands.Unregister(regKey);

        }

        #endregion

        #region Overrides

        public ShowXmlDataCommand()
        {
            m_category = "Roads and Highways";
            
            m_caption = Properties.Resources.ShowXMLData; 
            m_message = Properties.Resources.ShowsXMLDataFromBlobField;
            m_toolTip = Properties.Resources.ShowsXMLDataFromBlobField;
            m_name = "AdvancedLRS_ShowXmlData";
        }

        public override void OnCreate(object hook)
        {
            // A null hook leaves _application null and m_enabled at its default value.
            if (hook == null)
                return;

            _application = hook as IApplication;

            // Disable if it is not ArcMap
            m_enabled = hook is IMxApplication;
        }

        public override void OnClick()
        {
            try
            {
                // This only works for ArcMap
                if (_application is IMxApplication == false)
                    return;

                // Get the table window
                var tableWindow = new TableWindowClass().ActiveTableWindow;
                if (tableWindow == null)
                    return;

                ITableControl tableControl = tableWindow.TableControl;
                if (tableControl == null)
                    return;

                // The returned number is passed to table.GetRow below, so it is used as the row's
                // object ID; zero or a negative value means there is no usable current row, and
                // the click does nothing.
                int selectedRow = tableControl.GetCurrentRow(true);
                if (selectedRow <= 0)
                    return;

                // Get table of selected row
                ITable table = tableWindow.Table;
                if (table == null)
                    return;

                // Get selected row
                IRow row = table.GetRow(selectedRow);
                if (row == null)
                    return;

                // Get the index of the field containing edit data
                int fieldIndex = row.Fields.FindField("EditData");
                // FindField returns -1 when the table has no EditData field.
                if (fieldIndex == -1)
                    return;

                // Get the actual value (not formatted!)
                object rowValue = row.get_Value(fieldIndex);

                // Do nothing if there is no value
                if (rowValue == DBNull.Value)
                    return;

                // Cast the row value to an IMemoryBlobStreamVariant and access the
                // byte array containing the edit data for the row
                var memoryStream = rowValue as IMemoryBlobStreamVariant;
                object exportResult;
                memoryStream.ExportToVariant(out exportResult);
                var locData = (byte[])exportResult;

                var form = new EditLogPropertiesForm();
                // The exported variant is a byte array, read as UTF-8 text before the form shows
                // it.
                form.XML = Encoding.UTF8.GetString(locData);
                form.ShowDialog();
            }
            catch (Exception ex)
            {
                // Any failure anywhere in the click path is written to Logger and shown to the
                // user instead of being passed up to the host.
                MessageBoxHelper.ShowErrorMesssageBox(Logger, ex);
            }
        }

        /// <summary>
        /// Checks the active table window each time the value is read, so the state follows
        /// whichever table window is active; the table name alone decides the result.
        /// </summary>
        public override bool Enabled
        {
            get
            {
                // Get the table window
                var tableWindow = new TableWindowClass().ActiveTableWindow;
                if (tableWindow == null)
                    return false;

                var table = tableWindow.Table as IDataset;
                if (table == null)
                    return false;

                // Both sides of the comparison are lowercased, so the match ignores case.
                string tableName = table.Name.ToLower();
                if (string.IsNullOrEmpty(tableName) == false)
                    // Strip off database owner (if exists)
                {
                    // Everything up to the last dot is dropped, so "sde.owner.LRS_EDIT_LOG"
                    // becomes "lrs_edit_log" and still matches.
                    int ownerIndex = tableName.LastIndexOf('.');
                    if (ownerIndex > -1)
                        tableName = tableName.Substring(ownerIndex + 1);
                }
                if (tableName != "Lrs_Edit_Log".ToLower())
                    return false;

                return true;
            }
        }

        #endregion
    }
}
