/*
 * Creates and shows a cancellable progress dialog and exposes it in three forms: the dialog
 * itself, its step progressor and the cancel tracker it was created with. The constructor
 * configures and shows the dialog, and the finalizer hides it.
 */
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.Solutions.AdvancedLRS.Core;

namespace ESRI.Solutions.AdvancedLRS.UI.Utils
{
    public class ProgressDialogObjects : IProgressDialogObjects
    {
        public IProgressDialog2 ProgressDialog { get; private set; }

        public IStepProgressor StepProgressor { get; private set; }

        public ITrackCancel TrackCancel { get; private set; }

        public ProgressDialogObjects(string title, string description, int stepCount, 
            bool isCancelEnabled, int hwnd, esriProgressAnimationTypes animationType = esriProgressAnimationTypes.esriProgressSpiral)
        {
            // The tracker is created first because the factory binds the dialog to it, so a cancel
            // in the dialog is seen through TrackCancel.
            TrackCancel = new CancelTrackerClass();
            var progressDialogFactory = new ProgressDialogFactoryClass();
            ProgressDialog =
                progressDialogFactory.Create(TrackCancel, hwnd) as IProgressDialog2;
            ProgressDialog.CancelEnabled = isCancelEnabled;
            ProgressDialog.Description = description;
            ProgressDialog.Title = title;
            ProgressDialog.Animation = animationType;

            // The step progressor is the same dialog object seen through another interface, not a
            // separate progressor.
            StepProgressor = (IStepProgressor)ProgressDialog;

            StepProgressor.MinRange = 0;
            StepProgressor.MaxRange = stepCount;
            // A step of 1 is set only for a positive step count; with zero steps the range is
            // empty and the step value is left unchanged.
            if (StepProgressor.MaxRange > 0)
            {
                StepProgressor.StepValue = 1;
            }
            StepProgressor.Message = description;
            StepProgressor.Position = -1;
            StepProgressor.Show();
        }

        ~ProgressDialogObjects()
        {
            // The dialog is hidden only when the garbage collector finalizes this object, not when
            // the work ends.
            if (ProgressDialog != null)
                ProgressDialog.HideDialog();
        }
    }
}
