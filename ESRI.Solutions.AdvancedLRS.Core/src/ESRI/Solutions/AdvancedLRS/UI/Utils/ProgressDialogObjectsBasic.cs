using System.Runtime.InteropServices;

using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.esriSystem;
using ESRI.Solutions.AdvancedLRS.Core;

namespace ESRI.Solutions.AdvancedLRS.UI.Utils
{
  /// <summary>
  /// Implements a basic IProgressDialogObjects interface.
  /// </summary>
  public class ProgressDialogObjectsBasic : IProgressDialogObjects
  {
    #region IProgressDialogObjects Members

    /// <summary>
    /// The progress dialog.
    /// </summary>
    public IProgressDialog2 ProgressDialog { get; private set; }

    /// <summary>
    /// The step progressor.
    /// </summary>
    public IStepProgressor StepProgressor { get; private set; }

    /// <summary>
    /// The track cancel.
    /// </summary>
    public ITrackCancel TrackCancel { get; private set; }

    #endregion IProgressDialogObjects Members

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ProgressDialogObjectsBasic"/> class.
    /// </summary>
    /// <param name="trackCancel">The <see cref="ITrackCancel"/>.</param>
    /// <param name="title">The title.</param>
    /// <param name="description">The description.</param>
    /// <param name="stepCount">The step count.</param>
    /// <param name="isCancelEnabled">if set to <c>true</c> [is cancel enabled].</param>
    /// <param name="animationType">The animation to be shown.  (Optional; default value is ESRI.ArcGIS.Framework.esriProgressAnimationTypes.esriProgressGlobe)</param>
    public ProgressDialogObjectsBasic(ITrackCancel trackCancel, string title, string description, int stepCount, bool isCancelEnabled, esriProgressAnimationTypes animationType = esriProgressAnimationTypes.esriProgressGlobe)
    {
      // The same object is probed for each interface below; any it does not implement is left null
      // and its setup is skipped.
      TrackCancel = trackCancel;
      // Cancel button: CancelEnabled = true; Minimize button: CancelEnabled = false
      ProgressDialog = trackCancel as ESRI.ArcGIS.Framework.IProgressDialog2;
      // A plain ITrackCancel with no dialog still works: only cancellation is tracked and nothing
      // is shown.
      if (ProgressDialog != null)
      {
        ProgressDialog.CancelEnabled = isCancelEnabled;
        ProgressDialog.Description = description;
        ProgressDialog.Title = title;
        ProgressDialog.Animation = animationType;
      }

      // StepProgressor is set from the same object as ProgressDialog, so both may refer to one
      // dialog.
      StepProgressor = trackCancel as IStepProgressor;
      if (StepProgressor != null)
      {
        StepProgressor.MinRange = 0;

        // MaxRange is the number of steps, which is less than the number of records, to save time
        StepProgressor.MaxRange = stepCount;
        // With a step count of zero or less, StepValue is left unset, so stepping does not advance
        // a bar whose range is empty.
        if (StepProgressor.MaxRange > 0)
          StepProgressor.StepValue = 1;
        StepProgressor.Message = description;
        // Position starts at -1, below MinRange 0, before any step is taken.
        StepProgressor.Position = -1;
        StepProgressor.Show();
      }
    }

    /// <summary>
    /// Finalizes an instance of the <see cref="ProgressDialogObjectsBasic" /> class.
    /// </summary>
    ~ProgressDialogObjectsBasic()
    {
      // the cleanup handler automatically hides the progress dialog when Connect is set to NULL
      // but it can be explicitly hidden anytime after the initialization
      // by calling the HideDialog method on the dialog:
      if (ProgressDialog != null)
      {
        // The finalizer runs on the garbage collector's thread at an unknown time, so the dialog
        // can stay visible until collection unless it is hidden explicitly.
        ProgressDialog.HideDialog();
      }
    }

    #endregion Constructors
  }
}
