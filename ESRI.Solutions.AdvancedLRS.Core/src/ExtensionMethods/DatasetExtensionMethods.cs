/*
 * Extension methods on geodatabase datasets that register them as versioned and take or test
 * schema locks. Each method casts the dataset to the ArcObjects interface it needs. The
 * schema-lock helpers report failure as false instead of throwing.
 */
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods
{
    public static class DatasetExtensionMethods
    {
        public static void RegisterDatasetAsVersioned(this IDataset dataset)
        {
            IVersionedObject3 object3 = dataset as IVersionedObject3;
            if (object3 == null)
            {
                // A dataset that does not implement IVersionedObject3 is left unchanged.
                return;
            }

            // versioning only works with these DBMS (this is by design and won't be changed)
            if (dataset.Workspace.GetDBMSType() > DBMSType.SqlServer)
            {
                // Any DBMS type ordered after SqlServer in the enum returns here, so this test
                // depends on the enum's declaration order.
                return;
            }

            bool isRegistered, isDatasetTrue;
            object3.GetVersionRegistrationInfo(out isRegistered, out isDatasetTrue);

            if (isRegistered)
            {
                if (isDatasetTrue)
                {
                    // When the dataset is already registered and the second flag is set, it is
                    // unregistered and then registered again.
                    object3.UnRegisterAsVersioned3(false);
                    object3.RegisterAsVersioned3(false);
                }
            }
            else
            {
                object3.RegisterAsVersioned3(false);
            }
        }

        public static bool CanGetExclusiveSchemaLock(this IDataset dataset)
        {
            try
            {
                ISchemaLock schemaLock = (ISchemaLock)dataset;
                // If the exclusive request throws, the method returns false and the lock is left
                // as it was.
                schemaLock.ChangeSchemaLock(esriSchemaLock.esriExclusiveSchemaLock);
                // On success the dataset is left with a shared lock, not the lock it had before
                // the call.
                schemaLock.ChangeSchemaLock(esriSchemaLock.esriSharedSchemaLock);
                return true;
            }
            catch (System.Exception) { return false; }
        }

        public static bool ChangeSchemaLock(this IDataset dataset, esriSchemaLock schemaLockType)
        {
            try
            {
                ((ISchemaLock)dataset).ChangeSchemaLock(schemaLockType);
                return true;
            }
            catch (System.Exception) { return false; }
        }
    }
}
