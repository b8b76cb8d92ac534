/*
 * Lists the LRS records of a geodatabase as children in the ArcGIS catalog tree, and registers
 * itself under the GxDatabaseExtensions component category so the catalog loads it. When the
 * catalog asks whether a workspace has children, or asks for them, the extension reads every LRS
 * from the feature workspace through LrsRepository and wraps each one in an LrsGxObject. One
 * shared _children list is cleared and refilled on every such call. Load errors are logged rather
 * than thrown, and errors escaping the public methods are shown in a message box, so the catalog
 * only ever sees null or an empty result.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.Catalog;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.UI.Properties;
using NLog;

namespace ESRI.Solutions.AdvancedLRS.UI
{
    /// <summary>
    /// The registration functions build the CLSID registry key from this GUID.
    /// </summary>
    [Guid("66d9e127-7e27-4c74-8f67-667e0960de19")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("ESRI.Solutions.AdvancedLRS.UI.LrsGxDatabaseExtension")]
    [ComVisible(true)]
    public class LrsGxDatabaseExtension : IGxDatabaseExtension, IDisposable
    {
        /// <summary>
        /// Filled by the Catalog setter and cleared in Dispose.
        /// </summary>
        IGxCatalog _catalog;

        static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Stays null until the first load of a feature workspace; after that the same list
        /// instance is cleared and refilled rather than replaced.
        /// </summary>
        private List<LrsGxObject> _children;

        #region COM Registration Function(s)

        [ComRegisterFunction]
        [ComVisible(false)]
        static void RegisterFunction(Type registerType)
        {
            // Required for ArcGIS Component Category Registrar support
            ArcGISCategoryRegistration(registerType);
        }

        [ComUnregisterFunction]
        [ComVisible(false)]
        static void UnregisterFunction(Type registerType)
        {
            // Required for ArcGIS Component Category Registrar support
            ArcGISCategoryUnregistration(registerType);
        }

        #region ArcGIS Component Category Registrar generated code

        /// <summary>
        /// Required method for ArcGIS Component Category registration -
        /// Do not modify the contents of this method with the code editor.
        /// </summary>
        static void ArcGISCategoryRegistration(Type registerType)
        {
            // The doubled braces emit literal braces, so the key becomes
            // HKEY_CLASSES_ROOT\CLSID\{66d9e127-7e27-4c74-8f67-667e0960de19}.
            string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            GxDatabaseExtensions.Register(regKey);
        }
        /// <summary>
        /// Required method for ArcGIS Component Category unregistration -
        /// Do not modify the contents of this method with the code editor.
        /// </summary>
        static void ArcGISCategoryUnregistration(Type registerType)
        {
            string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
            // Removes the same key from the category that registration added it to.
            GxDatabaseExtensions.Unregister(regKey);
        }

        #endregion
        #endregion


        /// <summary>
        /// Uses the same release path as Dispose; Dispose(bool) touches only managed fields, so
        /// both paths do the same work.
        /// </summary>
        ~LrsGxDatabaseExtension()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // Suppress finalization of this disposed instance.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            ReleaseChildren();
            _children = null;
            _catalog = null;
        }

        public IGxCatalog Catalog
        {
            set { _catalog = value; }
        }

        /// <summary>
        /// Any catalog request to sort through this extension logs an error and gets
        /// NotSupportedException.
        /// </summary>
        public int Compare(IGxObject gxObject1, IGxObject gxObject2, bool ascending)
        {
            Logger.Error("Compare methods is called!");
            throw new NotSupportedException();
        }

        public IEnumGxObject GetChildren(IWorkspace workspace)
        {
            try
            {
                // Reloads on every call, so the result reflects the workspace passed now, not an
                // earlier one.
                LoadChildren(workspace);
                // Null or an empty list tells the catalog there is nothing to show; the same null
                // is returned after an error is displayed.
                if (_children == null || _children.Count == 0)
                    return null;

                return GxHelper.ConvertGxObjectList(_children);
            }
            catch (Exception exc)
            {
                MessageBoxHelper.ShowErrorMesssageBox(Logger, exc, null, null);
            }
            return null;
        }

        /// <summary>
        /// One list serves every workspace, and it is reloaded here for the workspace asked about.
        /// </summary>
        public bool HasChildren(IWorkspace workspace)
        {
            try
            {
                // Clearing first matters when the workspace is not a feature workspace:
                // LoadChildren then returns without touching the list, and the count of zero
                // yields false.
                ReleaseChildren();
                LoadChildren(workspace);
            }
            catch (Exception exc)
            {
                MessageBoxHelper.ShowErrorMesssageBox(Logger, exc, null, null);
            }

            return _children != null && _children.Count > 0;
        }

        public string Name
        {
            get { return Resources.DatabaseLRS; }
        }

        /// <summary>
        /// Returns true only for a feature workspace whose AdvancedLrsDataset reports the LRS
        /// tables present; any exception is logged and gives false, and the dataset is disposed on
        /// every path.
        /// </summary>
        private bool TableExists(IWorkspace workspace)
        {
            AdvancedLrsDataset repo = null;
            try
            {
                var ws = workspace as IFeatureWorkspace;
                if (ws == null)
                {
                    return false;
                }
                repo = new AdvancedLrsDataset(ws);
                return repo.IsLrsTablesExist();
            }
            catch (Exception ex)
            {
                Logger.ErrorException(ex.Message, ex);
            }
            finally
            {
                if (repo != null)
                    repo.Dispose();
            }
            return false;
        }

        /// <summary>
        /// A workspace that is not an IFeatureWorkspace leaves the list untouched; otherwise the
        /// list is created or emptied and then filled with one LrsGxObject per LRS.
        /// </summary>
        private void LoadChildren(IWorkspace workspace)
        {
            var workspace2 = workspace as IFeatureWorkspace;
            if (workspace2 == null)
            {
                return;
            }


            if (_children == null)
            {
                _children = new List<LrsGxObject>();
            }
            else
            {
                ReleaseChildren();
            }

            try
            {
                var allLRS = LrsRepository.GetMultipleAsList(workspace2, null);
                foreach (var lrs in allLRS)
                {
                    var gxObject = new LrsGxObject();
                    gxObject.Lrs = lrs;
                    // The prefix and name are joined with no separator, so a prefix of "dbo." and
                    // a name of "Highways" give "dbo.Highways", and an empty prefix gives just the
                    // name.
                    gxObject.Name = lrs.UserSchemaPrefix + lrs.Name;

                    _children.Add(gxObject);
                }
            }
            catch (COMException e)
            {
                // -2147220655: No LRS NETWORKS TABLE-There is no LRS NETWORK table in this geodatabase.
                if (e.ErrorCode == -2147220655)
                {
                    // Logged only as a warning, and any children added before the exception remain
                    // in the list.
                    Logger.Warn("Unable to load the LRS metadata. " + e.Message);
                }
                else
                {
                    Logger.ErrorException(e.Message, e);
                }
            }
            catch (Exception exc)
            {
                Logger.ErrorException(exc.Message, exc);
            }
        }

        /// <summary>
        /// Empties the list but keeps the instance, so a null list stays null.
        /// </summary>
        private void ReleaseChildren()
        {
            if (_children == null) return;

            _children.Clear();
        }

    }
}
