/*
 * Opens the Lrs_Edit_Log table under the user schema prefix, creating it first if opening fails,
 * and hands it to an EditLogData mapper that the base repository uses.
 */
using System;

namespace ESRI.Solutions.AdvancedLRS.Core.DAL
{
    public class EditLogRepository : GdbBasedRepository<EditLog>
    {
        public EditLogRepository(AdvancedLrsDataset advancedLrsDataset, string userSchemaPrefix)
        {
            if (advancedLrsDataset == null)
                throw new ArgumentNullException("advancedLrsDataset");
            if (advancedLrsDataset.FeatureWorkspace == null)
                throw new ArgumentNullException("advancedLrsDataset.FeatureWorkspace");
            EditLogData data = new EditLogData();
            // A COMException on open is taken to mean the table is absent. The table is then
            // created and opened once more, and a second failure propagates to the caller.
            try
            {
                data.DataObjectTable = advancedLrsDataset.FeatureWorkspace.OpenTable(userSchemaPrefix + "Lrs_Edit_Log");
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                advancedLrsDataset.CreateLrsEditLogTable(userSchemaPrefix);
                data.DataObjectTable = advancedLrsDataset.FeatureWorkspace.OpenTable(userSchemaPrefix + "Lrs_Edit_Log");
            }
            data.UseAllAttributes = false;
            GdbDataObject = data;
        }

        private EditLogRepository() { }
    }
}
