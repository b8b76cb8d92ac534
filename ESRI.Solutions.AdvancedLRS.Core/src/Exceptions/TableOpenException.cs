/*
 * Reports a table that could not be opened and splits the given name at its last separator into a
 * bare TableName and a WorkspacePath. Each constructor formats a resource message from the raw
 * name, then looks for '/' before '\'. A name containing both is therefore split at its last
 * forward slash, even if a backslash comes later. The second constructor prefers the workspace's
 * PathName and takes a path from the name only when that is null or empty. GetObjectData
 * serializes both properties, and the protected constructor restores them under the same keys.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core.Properties;

namespace ESRI.Solutions.AdvancedLRS.Core.Exceptions
{
    [Serializable]
    public class TableOpenException : LrsException
    {
        public string TableName { get; private set; }

        public string WorkspacePath { get; private set; }

        /// <summary>
        /// tableName must not be null, since LastIndexOf is called on it. Example:
        /// "C:\data\roads.gdb\Routes" has no '/', so the backslash split gives TableName "Routes"
        /// and WorkspacePath "C:\data\roads.gdb".
        /// </summary>
        public TableOpenException(string tableName = "", Exception innerException = null)
            : base(string.Format(Resources.CannotOpenTable, tableName), innerException)
        {
            int idx = tableName.LastIndexOf(@"/");
            if (idx > -1)
            {
                TableName = tableName.Substring(idx + 1);
                WorkspacePath = tableName.Substring(0, idx);
                // Returning here stops the backslash search from splitting again. For "a/b\c" the
                // result stays TableName "b\c" rather than "c".
                return;
            }

            idx = tableName.LastIndexOf(@"\");

            if (idx > -1)
            {
                TableName = tableName.Substring(idx + 1);
                WorkspacePath = tableName.Substring(0, idx);
            }
            else
            {
                // With no separator, the whole name becomes the table name and WorkspacePath stays
                // null.
                TableName = tableName;
            }
        }

        /// <summary>
        /// Example: a workspace at "C:\db.gdb" and the name "dbo/Roads" give WorkspacePath
        /// "C:\db.gdb" and TableName "Roads". The "dbo" prefix is dropped because the path is
        /// already set.
        /// </summary>
        public TableOpenException(string tableName = "", IWorkspace workspace = null, Exception innerException = null)
            : base(string.Format(Resources.CannotOpenTableFromWorkspace, tableName, workspace != null ? workspace.PathName : null), innerException)
        {
            if (workspace != null)
                WorkspacePath = workspace.PathName;

            int idx = tableName.LastIndexOf(@"/");
            if (idx > -1)
            {
                TableName = tableName.Substring(idx + 1);

                if (string.IsNullOrEmpty(WorkspacePath))
                    WorkspacePath = tableName.Substring(0, idx);

                return;
            }

            idx = tableName.LastIndexOf(@"\");

            if (idx > -1)
            {
                TableName = tableName.Substring(idx + 1);

                if (string.IsNullOrEmpty(WorkspacePath))
                    WorkspacePath = tableName.Substring(0, idx);
            }
            else
            {
                TableName = tableName;
            }
        }

        protected TableOpenException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            TableName = info.GetString("TableName");
            WorkspacePath = info.GetString("WorkspacePath");
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            base.GetObjectData(info, context);
            info.AddValue("TableName", TableName);
            info.AddValue("WorkspacePath", WorkspacePath);
        }
    }
}
