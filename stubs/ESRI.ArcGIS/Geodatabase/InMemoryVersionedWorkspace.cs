// Stand-in for the host application's API (not the real library): only what the parts call.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.DataSourcesGDB;

namespace ESRI.ArcGIS.Geodatabase
{
    /// <summary>
    /// An enterprise (remote) geodatabase, a PostgreSQL one, as opened on one named version: its
    /// tables, rows and edit sessions live in memory as in any stand-in workspace. A version other
    /// than the default one has the default version as parent, which the workspace factory opens;
    /// reconciling and posting versions are the server's and are not done.
    /// </summary>
    public class InMemoryVersionedWorkspace : InMemoryWorkspace, IWorkspace, IVersion2, IVersionedWorkspace, IDatabaseConnectionInfo2
    {
        public const string DefaultVersionName = "sde.DEFAULT";

        public InMemoryVersionedWorkspace(string pathName, string versionName)
            : base(pathName)
        {
            VersionName = string.IsNullOrEmpty(versionName) ? DefaultVersionName : versionName;
            ConnectionProperties.SetProperty("VERSION", VersionName);
        }

        public new esriWorkspaceType Type
        {
            get { return esriWorkspaceType.esriRemoteDatabaseWorkspace; }
        }

        public new IWorkspaceFactory WorkspaceFactory
        {
            get { return new SdeWorkspaceFactoryClass(); }
        }

        #region IVersion

        public string VersionName { get; set; }
        public string Description { get; set; }

        private bool IsDefault
        {
            get { return string.Equals(VersionName, DefaultVersionName, StringComparison.OrdinalIgnoreCase); }
        }

        public IVersionInfo VersionInfo
        {
            get { return new Info(VersionName, Description, IsDefault ? null : new Info(DefaultVersionName, null, null)); }
        }

        public bool HasParent()
        {
            return !IsDefault;
        }

        /// <summary>The version is the one in memory: there is nothing newer to read.</summary>
        public void RefreshVersion()
        {
        }

        /// <summary>No other connection shares the version, so it holds no locks.</summary>
        public IEnumLockInfo VersionLocks
        {
            get { return new NoLocks(); }
        }

        /// <summary>A version's common ancestor with itself is itself; no other version is open here.</summary>
        public IVersion GetCommonAncestor(IVersion version)
        {
            return FindVersion(version.VersionName);
        }

        #endregion

        #region IVersionedWorkspace

        /// <summary>The version opened; any other is not found here (COMException, as for a missing version).</summary>
        public IVersion FindVersion(string name)
        {
            if (string.Equals(name, VersionName, StringComparison.OrdinalIgnoreCase))
                return this;
            throw new COMException("The version " + name + " is not open in the stand-in.", unchecked((int)0x80040216));
        }

        /// <summary>This workspace when it is on the default version; else the database opened on its default version.</summary>
        public IVersion DefaultVersion
        {
            get { return IsDefault ? this : (IVersion)WorkspaceFactory.OpenFromFile(PathName, 0); }
        }

        /// <summary>The version and its parent.</summary>
        public IEnumVersionInfo Versions
        {
            get
            {
                var infos = new List<IVersionInfo>();
                for (IVersionInfo info = VersionInfo; info != null; info = info.Parent)
                    infos.Add(info);
                return new InfoEnum(infos);
            }
        }

        #endregion

        #region IDatabaseConnectionInfo2

        public esriConnectionDBMS ConnectionDBMS
        {
            get { return esriConnectionDBMS.esriDBMS_PostgreSQL; }
        }

        public string ConnectedDatabase
        {
            get { return PathName; }
        }

        /// <summary>The stand-in connects as the user of the operating system.</summary>
        public string ConnectedUser
        {
            get { return Environment.UserName; }
        }

        /// <summary>The database runs on this machine: its clock.</summary>
        public object ConnectionCurrentDateTime
        {
            get { return DateTime.Now; }
        }

        #endregion

        private class Info : IVersionInfo
        {
            public Info(string name, string description, IVersionInfo parent)
            {
                VersionName = name;
                Description = description;
                Parent = parent;
            }

            public IVersionInfo Parent { get; private set; }
            public string VersionName { get; private set; }
            public string Description { get; private set; }
        }

        private class InfoEnum : IEnumVersionInfo
        {
            private readonly List<IVersionInfo> _items;
            private int _next;

            public InfoEnum(List<IVersionInfo> items)
            {
                _items = items;
            }

            public IVersionInfo Next()
            {
                return _next < _items.Count ? _items[_next++] : null;
            }

            public void Reset()
            {
                _next = 0;
            }
        }

        private class NoLocks : IEnumLockInfo
        {
            public void Reset()
            {
            }

            public ILockInfo Next()
            {
                return null;
            }
        }
    }
}
