/*
 * Null-tolerant wrappers around the step progressor of an IProgressDialogObjects, so callers can
 * drive a progress dialog that may be absent.
 */
using ESRI.ArcGIS.esriSystem;

namespace ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods
{
    public static class ProgressDialogObjectsExtensionMethods
    {
        /// <summary>
        /// Does nothing unless minRange is below maxRange. An initial position outside the range
        /// falls back to minRange, so Reset(0, 100, 150) starts at 0.
        /// </summary>
        public static void Reset( this IProgressDialogObjects progressDialogObjects, int minRange, int maxRange, int initialPosition )
        {
            if( progressDialogObjects != null && progressDialogObjects.StepProgressor != null && minRange < maxRange ) {
                progressDialogObjects.StepProgressor.MinRange = minRange;
                progressDialogObjects.StepProgressor.MaxRange = maxRange;
                if( minRange <= initialPosition && initialPosition <= maxRange ) {
                    progressDialogObjects.StepProgressor.Position = initialPosition;
                } else {
                    progressDialogObjects.StepProgressor.Position = minRange;
                }
            }
        }

        /// <summary>
        /// Advances by the progressor's own step size, and does nothing when the dialog objects or
        /// their progressor are null.
        /// </summary>
        public static void Step( this IProgressDialogObjects progressDialogObjects )
        {
            if( progressDialogObjects != null && progressDialogObjects.StepProgressor != null ) { progressDialogObjects.StepProgressor.Step(); }
        }
    }
}
