namespace ESRI.Solutions.AdvancedLRS.UI.Forms
{
    /// <summary>
    /// What a VistaTaskDialogCallback is told: which notification arrived, and for a button click
    /// the id of the button.
    /// </summary>
    internal class VistaTaskDialogNotificationArgs
    {
        /// <summary>
        /// The kind of notification.
        /// </summary>
        public VistaTaskDialogNotification Notification { get; internal set; }

        /// <summary>
        /// Id of the clicked button, for ButtonClicked and RadioButtonClicked.
        /// </summary>
        public int ButtonId { get; internal set; }
    }
}
