using System.Drawing.Drawing2D;

namespace ESRI.Solutions.RoadsAndHighways.Core
{

    public class TransCoreApply
    {
        /// <summary>
        /// Dispatches on the shared tools' ActivityKey. The selected strategy does the edit and
        /// decides the return value.
        /// </summary>
        public Helpers.EnumTransCoreApplyReturnValues Apply(IHighwaysToolsShared highwaysToolsShared, Classes.ActivityDataObject dataObject)
        {
            return ApplyStrategies.ApplyStrategies.DoAlgorithm(highwaysToolsShared.ActivityKey, highwaysToolsShared, dataObject);
        }
    }
}
