// Stand-in for the host application's API (not the real library): only what the parts call.
using System;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.ArcGIS.Geoprocessing
{
    /// <summary>Geoprocessing helpers; the in-memory workspace is one per process.</summary>
    public class GPUtilitiesClass : GPUtilities
    {
        private static readonly InMemoryWorkspace _inMemory = new InMemoryWorkspace();

        public object GetInMemoryWorkspace()
        {
            return _inMemory;
        }

        /// <summary>The value of a parameter (or the value itself when given a value).</summary>
        public IGPValue UnpackGPValue(object param)
        {
            var p = param as IGPParameter;
            if (p != null) return p.Value;
            return param as IGPValue;
        }

        /// <summary>Sets the value of a parameter.</summary>
        public void PackGPValue(IGPValue value, object param)
        {
            var p = param as IGPParameterEdit;
            if (p != null) p.Value = value;
        }

        /// <summary>
        /// A value holding the given object: a layer or feature class becomes a feature layer value,
        /// a table a table view value, anything else a string value of its text.
        /// </summary>
        public IGPValue MakeGPValueFromObject(object inputObject)
        {
            var gpValue = inputObject as IGPValue;
            if (gpValue != null) return gpValue;
            if (inputObject is IFeatureLayer || inputObject is IFeatureClass)
                return new GPFeatureLayerClass { DataObject = inputObject };
            if (inputObject is ITable || inputObject is IStandaloneTable)
                return new GPTableViewClass { DataObject = inputObject };
            var s = new GPStringClass();
            s.Value = inputObject == null ? null : inputObject.ToString();
            return s;
        }

        /// <summary>
        /// The feature class of a layer, feature class or catalog path value, with the layer's
        /// definition query as a filter (null when there is none). Both are null when the value
        /// names nothing that can be opened.
        /// </summary>
        public void DecodeFeatureLayer(IGPValue value, out IFeatureClass featureClass, out IQueryFilter queryFilter)
        {
            featureClass = null;
            queryFilter = null;
            object data = DataObjectOf(value);
            var layer = data as IFeatureLayer;
            if (layer != null)
            {
                featureClass = layer.FeatureClass;
                queryFilter = FilterOf(layer as IFeatureLayerDefinition);
                return;
            }
            featureClass = data as IFeatureClass;
        }

        /// <summary>The table of a table view, table or catalog path value, with its definition query as a filter.</summary>
        public void DecodeTableView(IGPValue value, out ITable table, out IQueryFilter queryFilter)
        {
            table = null;
            queryFilter = null;
            object data = DataObjectOf(value);
            var standalone = data as IStandaloneTable;
            if (standalone != null)
            {
                table = standalone.Table;
                return;
            }
            var layer = data as IFeatureLayer;
            if (layer != null)
            {
                table = layer.FeatureClass as ITable;
                queryFilter = FilterOf(layer as IFeatureLayerDefinition);
                return;
            }
            table = data as ITable;
        }

        /// <summary>
        /// The layer a value holds. Throws when it holds none: when it names nothing, or a dataset
        /// rather than a layer (a catalog path or a feature class), of which the caller then makes
        /// a layer of its own.
        /// </summary>
        public ILayer DecodeLayer(IGPValue value)
        {
            var layer = DataObjectOf(value) as ILayer;
            if (layer == null)
                throw new System.Runtime.InteropServices.COMException("The value is not a layer.");
            return layer;
        }

        /// <summary>
        /// The name object of the feature class at a catalog path: the last part is the class
        /// name, the rest the workspace path.
        /// </summary>
        public IFeatureClassName CreateFeatureClassName(string catalogPath)
        {
            if (string.IsNullOrEmpty(catalogPath)) return null;
            var name = new FeatureClassNameClass();
            ((IDatasetName)name).Name = NameOf(catalogPath);
            var wsName = new WorkspaceNameClass();
            wsName.PathName = ParentOf(catalogPath);
            ((IDatasetName)name).WorkspaceName = wsName;
            return name;
        }

        /// <summary>True when the data a value names can be opened.</summary>
        public bool Exists(IGPValue value)
        {
            return value != null && !value.IsEmpty() && DataObjectOf(value) != null;
        }

        /// <summary>Deletes the dataset a value names.</summary>
        public void Delete(IGPValue value)
        {
            object data = DataObjectOf(value);
            var layer = data as IFeatureLayer;
            var ds = (layer != null ? layer.FeatureClass : data) as IDataset;
            if (ds == null)
                throw new System.Runtime.InteropServices.COMException("Nothing to delete: " + (value == null ? "" : value.GetAsText()));
            ds.Delete();
            var dv = value as GPDataValueBase;
            if (dv != null) dv.DataObject = null;
        }

        /// <summary>The object a data value holds, or else what its catalog path opens to (null if nothing).</summary>
        private object DataObjectOf(IGPValue value)
        {
            if (value == null || value.IsEmpty()) return null;
            var dv = value as GPDataValueBase;
            if (dv != null && dv.DataObject != null) return dv.DataObject;
            return OpenCatalogPath(value.GetAsText());
        }

        /// <summary>
        /// Opens the dataset at a catalog path ("workspace/name" or "workspace/dataset/name"): the
        /// in-memory workspace, or a workspace the stand-in factories made or opened at that path.
        /// Null when nothing there has that name.
        /// </summary>
        private object OpenCatalogPath(string catalogPath)
        {
            if (string.IsNullOrEmpty(catalogPath)) return null;
            string name = NameOf(catalogPath);
            for (string dir = ParentOf(catalogPath); !string.IsNullOrEmpty(dir); dir = ParentOf(dir))
            {
                IFeatureWorkspace fws = null;
                if (string.Equals(dir, _inMemory.PathName, StringComparison.OrdinalIgnoreCase))
                    fws = _inMemory;
                else
                {
                    var factory = new InMemoryWorkspaceFactoryClass();
                    if (factory.IsWorkspace(dir))
                        fws = factory.OpenFromFile(dir, 0) as IFeatureWorkspace;
                }
                if (fws == null) continue;
                try { return fws.OpenFeatureClass(name); }
                catch (Exception) { }
                try { return fws.OpenTable(name); }
                catch (Exception) { }
                return null;
            }
            return null;
        }

        /// <summary>The last part of a catalog path; the parts write catalog paths with either separator.</summary>
        internal static string NameOf(string catalogPath)
        {
            return catalogPath.Substring(catalogPath.LastIndexOfAny(Separators) + 1);
        }

        /// <summary>A catalog path without its last part; null when it has no other part.</summary>
        internal static string ParentOf(string catalogPath)
        {
            int separator = catalogPath.LastIndexOfAny(Separators);
            return separator > 0 ? catalogPath.Substring(0, separator) : null;
        }

        private static readonly char[] Separators = { '\\', '/' };

        private static IQueryFilter FilterOf(IFeatureLayerDefinition definition)
        {
            if (definition == null || string.IsNullOrEmpty(definition.DefinitionExpression)) return null;
            IQueryFilter filter = new QueryFilterClass();
            filter.WhereClause = definition.DefinitionExpression;
            return filter;
        }
    }
}
