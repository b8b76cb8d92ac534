using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.esriSystem;
using ESRI.Solutions.AdvancedLRS.Core.Utils;


namespace ESRI.Solutions.AdvancedLRS.Core
{
    /// <summary>
    /// Interface of progress dialog classes and its objects
    /// </summary>
    public interface IProgressDialogObjects
    {
        /// <summary>
        /// Gets a Progress Dialog object
        /// </summary>
        IProgressDialog2 ProgressDialog { get; }

        /// <summary>
        /// Gets a Step Progressor
        /// </summary>
        IStepProgressor StepProgressor { get; }

        /// <summary>
        /// gets a TrackCancel object 
        /// </summary>
        ITrackCancel TrackCancel { get; }
    }
}
