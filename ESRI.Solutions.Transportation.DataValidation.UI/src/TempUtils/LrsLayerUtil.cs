/*
 * Resolves the table that stores an event layer's records, opening it through the LRS feature
 * workspace unless the caller supplies another workspace, and throws rather than returning null
 * when no table can be found.
 */
using System;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.Transportation.DataValidation.UI.Model;
using ESRI.Solutions.Transportation.DataValidation.UI.Properties;

namespace ESRI.Solutions.Transportation.DataValidation.UI.TempUtils
{
    internal static class LrsLayerUtil
    {
        #region Method
        public static ITable OpenEventTable(EventLayerInfo eventLayer, IFeatureWorkspace workspace = null)
        {
            var lrs = eventLayer.LrsInfo.Lrs;

            if (workspace == null)
            {
                workspace = lrs.FeatureWorkspace;
            }

            var eventTable = eventLayer.EventTable.GetExternalTable(workspace, lrs.UserSchemaPrefix);

            // Callers never receive null from this method; the layer id goes into the exception
            // message instead.
            if (eventTable == null)
            {
                throw new Exception(
                    String.Format(Resources.CannotDetermineEventDatasetTypeForLayerIDValue, eventLayer.LayerId));
            }
            return eventTable;
        }
        #endregion
    }
}
