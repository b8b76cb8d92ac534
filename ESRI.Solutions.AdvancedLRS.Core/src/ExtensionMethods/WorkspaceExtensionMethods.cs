/*
 * Adds helpers to ArcGIS geodatabase workspaces: classifying the storage type, building a hashed
 * key, comparing two workspaces, deleting datasets by name, detecting version changes and locks,
 * and reading SQL syntax details. The version checks first pass both versions through
 * RefreshVersion, which skips versions in an edit session. They then compare state IDs with the
 * versions' common ancestor. Most helpers answer null input with a neutral result such as false,
 * Unknown or no action. COM errors in the deletion and version helpers are logged through the
 * shared logger, not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using NLog;
using ESRI.Solutions.AdvancedLRS.Core.Exceptions;
using ESRI.Solutions.AdvancedLRS.Core.Utils;

namespace ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods
{
	public static class WorkspaceExtensionMethods
	{
		#region Private Attributes

		/// <summary>
		/// Shared by all methods here; deletion and version errors are written to it and then
		/// swallowed.
		/// </summary>
		private static Logger _logger = LogManager.GetCurrentClassLogger();

		#endregion

		#region Public Methods

		/// <summary>
		/// Classifies a workspace by its factory's COM class ID. For SDE it asks the connection for
		/// its DBMS, and for OLE DB it parses the connection string. A null workspace gives
		/// Unknown.
		/// </summary>
		public static DBMSType GetDBMSType(this IWorkspace workspace)
		{
			if (workspace == null)
			{
				return DBMSType.Unknown;
			}

			// Uppercasing makes the switch match the uppercase literals whatever case the class
			// ID's string form uses.
			string workspaceFactoryClsid = workspace.WorkspaceFactory.GetClassID().Value.ToString().ToUpper();
			switch (workspaceFactoryClsid)
			{
				// PGDB
				case @"{DD48C96A-D92A-11D1-AA81-00C04FA33A15}":
					return DBMSType.PGDB;
				// FileGDB
				case @"{71FE75F0-EA0C-4406-873E-B7D53748AE7E}":
					return DBMSType.FileGDB;
				// SDE
				case @"{D9B4FA40-D6D9-11D1-AA81-00C04FA33A15}":
					// A connection without IDatabaseConnectionInfo2 can't report its DBMS, so it
					// is classed SDE_Unknown.
					var dbmsType = workspace as IDatabaseConnectionInfo2;
					if (dbmsType == null)
					{
						return DBMSType.SDE_Unknown;
					}
					switch (dbmsType.ConnectionDBMS)
					{
						case esriConnectionDBMS.esriDBMS_Oracle:
							return DBMSType.SDE_Oracle;
						case esriConnectionDBMS.esriDBMS_Informix:
							return DBMSType.SDE_Informix;
						case esriConnectionDBMS.esriDBMS_SQLServer:
							return DBMSType.SDE_SQLServer;
						case esriConnectionDBMS.esriDBMS_DB2:
							return DBMSType.SDE_DB2;
						case esriConnectionDBMS.esriDBMS_PostgreSQL:
							return DBMSType.SDE_PostgreSQL;
						case esriConnectionDBMS.esriDBMS_Unknown:
						default:
							return DBMSType.SDE_Unknown;
					}
				// ShapeFile
				case @"{A06ADB96-D95C-11D1-AA81-00C04FA33A15}":
					return DBMSType.Shapefile;
				// Cover
				case @"{1D887452-D9F2-11D1-AA81-00C04FA33A15}":
					return DBMSType.Coverage;
				// OLEDB
				case @"{59158055-3171-11D2-AA94-00C04FA37849}":
					// Only OLEDBWorkspaceFactory instances have their connection string read; any
					// other factory with this ID falls through to OLEDB_Unknown.
					if (workspace.WorkspaceFactory is ESRI.ArcGIS.DataSourcesOleDB.OLEDBWorkspaceFactory)
					{
						string connectionString = null;
						// If CONNECTSTRING is missing or not a string, the failure is swallowed,
						// connectionString stays null, parsing is skipped and the result is
						// OLEDB_Unknown.
						try
						{
							connectionString = workspace.ConnectionProperties.GetProperty("CONNECTSTRING") as string;
							connectionString = connectionString.ToUpper();
						}
						catch
						{
						}
						if (connectionString != null)
						{
							// Only the first DATA SOURCE= pair and the first PROVIDER= pair are
							// examined. Example: "PROVIDER=SQLNCLI10;DATA SOURCE=SRV" has a data
							// source that is not Access, so the provider decides and the result is
							// OLEDB_SQLServer2008.
							string[] pairs = connectionString.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
							string strTmp = pairs.FirstOrDefault(pair => pair.TrimStart().StartsWith("DATA SOURCE="));
							if (!string.IsNullOrEmpty(strTmp))
							{
								// 12 is the length of "DATA SOURCE=", so only the value is kept.
								strTmp = strTmp.TrimStart().Substring(12).TrimStart();
								if (strTmp.StartsWith("MS ACCESS DATABASE"))
								{
									return DBMSType.OLEDB_Access;
								}
							}
							strTmp = pairs.FirstOrDefault(pair => pair.TrimStart().StartsWith("PROVIDER="));
							if (!string.IsNullOrEmpty(strTmp))
							{
								// 9 is the length of "PROVIDER=". The tests below are
								// order-sensitive: SQLNCLI10 must be tested before SQLNCLI, since
								// "SQLNCLI10" also starts with "SQLNCLI" and would otherwise be
								// classed as 2005.
								strTmp = strTmp.TrimStart().Substring(9).TrimStart();
								// SQL Server native client 10.0
								if (strTmp.StartsWith("SQLNCLI10"))
								{
									return DBMSType.OLEDB_SQLServer2008;
								}
								// SQL Server native client 9.0
								if (strTmp.StartsWith("SQLNCLI"))
								{
									return DBMSType.OLEDB_SQLServer2005;
								}
								// SQL Server OLE DB Provider
								if (strTmp.StartsWith("SQLOLEDB"))
								{
									return DBMSType.OLEDB_SQLServer2000;
								}
								// Microsoft SqlServer Compact 3.1, 3.5 OLE DB Provider
								if (strTmp.StartsWith("MICROSOFT.SQLSERVER."))
								{
									return DBMSType.OLEDB_SQLServerMobile;
								}
								// ORACLE
								if (strTmp.StartsWith("MSDAORA") || strTmp.StartsWith("ORAOLEDB.ORACLE"))
								{
									return DBMSType.OLEDB_Oracle;
								}
								// DB2
								if (strTmp.StartsWith("DB2OLEDB") || strTmp.StartsWith("IBMDADB2"))
								{
									return DBMSType.OLEDB_DB2;
								}
								// Informix
								if (strTmp.StartsWith("IFXOLEDBC"))
								{
									return DBMSType.OLEDB_Informix;
								}
								// Postgre
								if (strTmp.StartsWith("POSTGRESQL OLE DB PROVIDER"))
								{
									return DBMSType.OLEDB_Postgre;
								}
								// Microsoft Office 2007+ workbooks, xlsx,xlsb, xlsm, xlam
								if (strTmp.StartsWith("MICROSOFT.ACE.OLEDB."))
								{
									return DBMSType.OLEDB_Office2007;
								}
								// Microsoft Office workbooks. xls
								if (strTmp.StartsWith("MICROSOFT.JET.OLEDB."))
								{
									return DBMSType.OLEDB_Office;
								}
							};
						}
					}
					return DBMSType.OLEDB_Unknown;
				// SDC
				case @"{34DAE34F-DBE2-409C-8F85-DDBB46138011}":
					return DBMSType.SDC;
				// In Memory
				case @"{7F2BC55C-B902-43D0-A566-AA47EA9FDA2C}":
					return DBMSType.InMemory;
				default:
					return DBMSType.Unknown;
			}
		}

		/// <summary>
		/// Builds an MD5 hex key from the lowercased path, else the lowercased browse name, else
		/// the object's hash code, so paths that differ only in case give the same key. The
		/// workspace must be an IDataset whose FullName is an IWorkspaceName, or the first line
		/// throws.
		/// </summary>
		public static string GetWorkspaceUID(this IWorkspace workspace)
		{
			var workspaceName = (workspace as IDataset).FullName as IWorkspaceName;
			string key;
			if (!string.IsNullOrEmpty(workspaceName.PathName))
			{
				key = workspaceName.PathName.ToLower();
			}
			else if (!string.IsNullOrEmpty(workspaceName.BrowseName))
			{
				key = workspaceName.BrowseName.ToLower();
			}
			else
			{
				key = workspace.GetHashCode().ToString();
			}
			return Utils.ExtensionMethods.GetMD5HashAsHex(key);
		}

		/// <summary>
		/// Returns true only when PathName, connection properties and full-name connection strings
		/// all match. At each check two nulls count as equal and a single null as different. A null
		/// workspace on either side always gives false, even when both are null.
		/// </summary>
		public static bool IsSameWorkspace(IWorkspace ws1, IWorkspace ws2)
		{
			if (ws1 == null || ws2 == null)
			{
				return false;
			}

			// Check the workspace pathname
			if (!string.Equals(ws1.PathName, ws2.PathName))
			{
				return false;
			}

			// Check the connection properties
			IPropertySet ps1 = ws1.ConnectionProperties;
			IPropertySet ps2 = ws2.ConnectionProperties;
			if (ps1 != null && ps2 != null)
			{
				if (!ps1.IsEqual(ps2))
				{
					return false;
				}
			}
			else if (ps1 != ps2)
			{
				return false;
			}

			// Check the dataset names
			IDataset ds1 = ws1 as IDataset;
			IDataset ds2 = ws2 as IDataset;
			if (ds1 != null && ds2 != null)
			{
				IWorkspaceName2 name1 = ds1.FullName as IWorkspaceName2;
				IWorkspaceName2 name2 = ds2.FullName as IWorkspaceName2;
				if (name1 != null && name2 != null)
				{
					if (!string.Equals(name1.ConnectionString, name2.ConnectionString))
					{
						return false;
					}
				}
				else if (name1 != name2)
				{
					return false;
				}
			}
			else if (ds1 != ds2)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Each name is handled in its own try, so one failure is logged and the remaining names
		/// are still processed. Blank names, names that exist as neither feature class nor table,
		/// and workspaces without IWorkspace2 are skipped without logging.
		/// </summary>
		public static void DeleteDatasets(this IFeatureWorkspace featureWorkspace, List<string> datasetNames)
		{
			if (featureWorkspace == null || datasetNames.IsEmpty()) return;
			foreach (var dsName in datasetNames)
			{
				try
				{
					if (string.IsNullOrWhiteSpace(dsName)) continue;
					var workspace = featureWorkspace as IWorkspace2;
					if (workspace == null) continue;
					if ((!workspace.get_NameExists(esriDatasetType.esriDTFeatureClass, dsName)) &&
						(!workspace.get_NameExists(esriDatasetType.esriDTTable, dsName)))
						continue;
					var tableToDelete = featureWorkspace.OpenTable(dsName);
					if (tableToDelete == null) continue;
					// The stack trace is logged so each deletion can be traced to its caller.
					_logger.Info(string.Format("Delete dataset:{0}. StackTrace:{1}", dsName, Environment.StackTrace));
					tableToDelete.Delete();
				}
				catch (Exception exc)
				{
					_logger.ErrorException(string.Format("Unable to delete {0}", dsName), exc);
				}
			}
		}

		/// <summary>
		/// Determine whether the parent version is updated since the checkout of a child version.
		/// </summary>
		public static bool IsParentVersionChanged(this IVersionedWorkspace versionedWorkspace, string parentVersionName, string childVersionName)
		{
			if (versionedWorkspace == null || string.IsNullOrEmpty(parentVersionName) || string.IsNullOrEmpty(childVersionName))
			{
				return false;
			}

			IVersion2 parentVersion;
			IVersion2 childVersion;
			try
			{
				// A COMException from either lookup is logged and turned into false, the same
				// result as for blank names.
				parentVersion = versionedWorkspace.FindVersion(parentVersionName) as IVersion2;
				childVersion = versionedWorkspace.FindVersion(childVersionName) as IVersion2;
			}
			catch (COMException exc)
			{
				string message = string.Format("Either parent({0}) or child({1}) version is not found", parentVersionName, childVersionName);
				_logger.ErrorException(message, exc);
				return false;
			}

			return IsParentVersionChanged( parentVersion, childVersion );
		}

		/// <summary>
		/// Example: with the common ancestor at state 40 and the parent now at 55, the parent has
		/// moved on since the child branched, so the result is true. Equal states give false, and
		/// so does a version that isn't an IVersionImpl.
		/// </summary>
		public static bool IsParentVersionChanged(IVersion2 parentVersion, IVersion2 childVersion)
		{
			if (parentVersion == null || childVersion == null)
				return false;

			// Refreshing first makes both state IDs current; a version in an edit session is not
			// refreshed and keeps its cached state.
			RefreshVersion(parentVersion);
			RefreshVersion(childVersion);

			var childVersionImpl = childVersion.GetCommonAncestor(parentVersion) as IVersionImpl;
			var parentVersionImpl = parentVersion as IVersionImpl;
			return childVersionImpl != null && parentVersionImpl != null && parentVersionImpl.StateID > childVersionImpl.StateID;
		}

		/// <summary>
		/// Determine whether the child version is updated since the checkout of a parent version.
		/// </summary>
		public static bool IsChildVersionChanged(this IVersionedWorkspace versionedWorkspace, string parentVersionName, string childVersionName)
		{
			if (versionedWorkspace == null || string.IsNullOrEmpty(parentVersionName) || string.IsNullOrEmpty(childVersionName))
			{
				return false;
			}

			IVersion2 parentVersion;
			IVersion2 childVersion;
			try
			{
				parentVersion = versionedWorkspace.FindVersion(parentVersionName) as IVersion2;
				childVersion = versionedWorkspace.FindVersion(childVersionName) as IVersion2;
			}
			catch (COMException exc)
			{
				string message = string.Format("Either parent({0}) or child({1}) version is not found", parentVersionName, childVersionName);
				_logger.ErrorException(message, exc);
				return false;
			}

			return IsChildVersionChanged(parentVersion, childVersion);
		}

		/// <summary>
		/// Same as the parent check but compares the child's own state with the common ancestor.
		/// Example: child at 62 and ancestor at 40 gives true.
		/// </summary>
		public static bool IsChildVersionChanged(IVersion2 parentVersion, IVersion2 childVersion)
		{
			if (parentVersion == null || childVersion == null)
				return false;

			RefreshVersion(parentVersion);
			RefreshVersion(childVersion);

			var childVersionImpl = childVersion.GetCommonAncestor(parentVersion) as IVersionImpl;
			var childVersionImpl2 = childVersion as IVersionImpl;
			return childVersionImpl != null && childVersionImpl2 != null && childVersionImpl2.StateID > childVersionImpl.StateID;
		}

		/// <summary>
		/// Refresh failures are logged and swallowed, so callers continue with the version's last
		/// known state.
		/// </summary>
		public static void RefreshVersion(IVersion version)
		{
			try
			{
				// Don't refresh if the version is being edited
				var wsEdit = version as IWorkspaceEdit;
				if (wsEdit != null && wsEdit.IsBeingEdited())
					return;

				version.RefreshVersion();
			}
			catch (COMException exc)
			{
				_logger.ErrorException("Cannot refresh the state of version " + version.VersionName, exc);
			}
		}

		/// <summary>
		/// Falls back to "%" when the workspace lacks ISQLSyntax, which includes a null workspace.
		/// </summary>
		public static string GetWildcardManyMatchCharacter(this IWorkspace workspace)
		{
			var wss = workspace as ISQLSyntax;
			return wss != null
				? wss.GetSpecialCharacter(esriSQLSpecialCharacters.esriSQL_WildcardManyMatch)
				: "%";
		}

		/// <summary>
		/// Falls back to "UPPER" when the workspace lacks ISQLSyntax, which includes a null
		/// workspace.
		/// </summary>
		public static string GetSqlUpperFunctionName(this IWorkspace workspace)
		{
			var wss = workspace as ISQLSyntax;
			return wss != null
				? wss.GetFunctionName(esriSQLFunctionName.esriSQL_UPPER)
				: "UPPER";
		}

		/// <summary>
		/// True only for a multiuser-editable workspace whose session is in non-versioned mode; any
		/// other workspace, or null, gives false.
		/// </summary>
		public static bool IsInNonVersionedEditSessionMode(this IWorkspace workspace)
		{
			if (workspace == null) return false;
			var meWorkspaceEdit = workspace as IMultiuserWorkspaceEdit;
			return (meWorkspaceEdit != null) &&
			       (meWorkspaceEdit.MultiuserEditSessionMode.Equals(
					esriMultiuserEditSessionMode.esriMESMNonVersioned));
		}

		/// <summary>
		/// Check if the version is being edited by another user other than the current login account.
		/// </summary>
		/// <param name="workspace"></param>
		/// <param name="editors">The output arguments. Return who are editing the version</param>
		/// <returns></returns>
		public static bool IsVersionBeingEditedByAnotherUser(this IWorkspace workspace, out List<string> editors)
		{
			// editors stays null when the workspace isn't a version or its locks can't be read;
			// otherwise it becomes a list, which may be empty.
			editors = null;
			var version = workspace as IVersion;
			if (workspace == null || version == null)
				return false;

			IEnumLockInfo lockInfos = null;
			try
			{
				version.RefreshVersion();
				lockInfos = version.VersionLocks;
			}
			catch (Exception exc)
			{
				_logger.ErrorException("Unable to get version locks of " + version.VersionName, exc);
				return false;
			}

			// Reset rewinds the enumerator so Next starts at the first lock, and a null from Next
			// ends the loop.
			lockInfos.Reset();
			editors = new List<string>();
			while (true)
			{
				var lockInfo = lockInfos.Next();
				if (lockInfo == null) break;
				editors.Add(lockInfo.UserName);
			}

			// If the current user is the one who is editing the version
			if (editors.Count == 1 && (workspace as IWorkspaceEdit).IsBeingEdited())
				return false;

			// Example: one lock while this workspace is being edited gave false above, since that
			// lock is taken as the caller's own. One lock without an edit session, or two or more
			// locks, gives true.
			return editors.Count > 0;
		}

		#endregion
	}
}
