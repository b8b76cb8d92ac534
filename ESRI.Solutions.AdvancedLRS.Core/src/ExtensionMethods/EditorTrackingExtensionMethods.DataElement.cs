using ESRI.ArcGIS.Geodatabase;

namespace ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods
{
    public static partial class EditorTrackingExtensionMethods
    {
        /// <summary>
        /// The data element describing the dataset (which carries its editor tracking settings),
        /// or null for a dataset that has none or when it cannot be read.
        /// </summary>
        private static IDEDataset GetDataElementDataset(IDataset dataset)
        {
            try
            {
                return (dataset as IDatasetComponent)?.DataElement;
            }
            catch (System.Exception exc)
            {
                _logger.Warn("Unable to read the data element of the dataset: " + exc.Message);
                return null;
            }
        }
    }
}
