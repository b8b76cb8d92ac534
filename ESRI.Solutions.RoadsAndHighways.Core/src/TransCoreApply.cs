using System.Drawing.Drawing2D;

namespace ESRI.Solutions.RoadsAndHighways.Core
{

    public class TransCoreApply
    {
        /// <summary>
        /// Dispatches on the shared tools' ActivityKey. The selected strategy does the edit and
        /// decides the return value. When it does not succeed (or throws), the caller aborts the
        /// edit operation, so the edit operations and edit logs it queued are taken back out of
        /// the shared lists too.
        /// </summary>
        public Helpers.EnumTransCoreApplyReturnValues Apply(IHighwaysToolsShared highwaysToolsShared, Classes.ActivityDataObject dataObject)
        {
            int editOperationCount = highwaysToolsShared.EditOperations.Count, editLogCount = highwaysToolsShared.EditLogs.Count;
            var result = Helpers.EnumTransCoreApplyReturnValues.Failed;
            try
            {
                result = ApplyStrategies.ApplyStrategies.DoAlgorithm(highwaysToolsShared.ActivityKey, highwaysToolsShared, dataObject);
                return result;
            }
            finally
            {
                if (result != Helpers.EnumTransCoreApplyReturnValues.Success)
                {
                    highwaysToolsShared.EditOperations.RemoveRange(editOperationCount, highwaysToolsShared.EditOperations.Count - editOperationCount);
                    highwaysToolsShared.EditLogs.RemoveRange(editLogCount, highwaysToolsShared.EditLogs.Count - editLogCount);
                }
            }
        }
    }
}
