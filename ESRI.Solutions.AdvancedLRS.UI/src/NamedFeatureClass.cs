/*
 * Pairs a feature class or table with a display name.
 */
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.Solutions.AdvancedLRS.UI
{
    class NamedFeatureClass
    {
        public string Name { get; set; }
        public IFeatureClass FeatureClass { get; set; }

        public NamedFeatureClass() { }

        /// <summary>
        /// A class in a feature dataset gets the name dataset\alias, so Roads in dataset Base
        /// becomes Base\Roads. A null argument leaves both properties null.
        /// </summary>
        public NamedFeatureClass(IFeatureClass featureClass)
        {
            if (featureClass == null) return;

            FeatureClass = featureClass;
            if (FeatureClass.FeatureDataset == null)
            {
                Name = FeatureClass.AliasName;
            }
            else
            {
                Name = FeatureClass.FeatureDataset.Name + "\\" + FeatureClass.AliasName;
            }
        }
    }

    class NamedTable
    {
        public string Name { get; set; }
        public ITable Table { get; set; }

        public NamedTable() { }

        /// <summary>
        /// Casts the table to IDataset for its name, so the table must implement IDataset. A null
        /// table leaves both properties null.
        /// </summary>
        public NamedTable(ITable table)
        {
            if (table == null) return;

            Table = table;
            Name = ((IDataset)table).Name;
        }
    }
}
