namespace ESRI.Solutions.RoadsAndHighways.UI.Forms
{
    partial class LabelAndInputControl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LabelAndInputControl));
            this.lblFieldName = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblFieldName
            // 
            this.lblFieldName.AutoEllipsis = true;
            resources.ApplyResources(this.lblFieldName, "lblFieldName");
            this.lblFieldName.Name = "lblFieldName";
            // 
            // LabelAndInputControl
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.lblFieldName);
            this.Name = "LabelAndInputControl";
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label lblFieldName;
    }
}
