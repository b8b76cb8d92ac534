namespace ESRI.Solutions.AdvancedLRS.UI
{
    partial class EventReferentLocationFieldsPropertyPage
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
            this.wizardPages1 = new ESRI.Solutions.AdvancedLRS.UI.Controls.WizardPages();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.referentLocationFieldsControl1 = new ESRI.Solutions.AdvancedLRS.UI.Controls.ReferentLocationFieldsControl();
            this.wizardPages1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.SuspendLayout();
            // 
            // wizardPages1
            // 
            this.wizardPages1.Controls.Add(this.tabPage1);
            this.wizardPages1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.wizardPages1.Location = new System.Drawing.Point(0, 0);
            this.wizardPages1.Name = "wizardPages1";
            this.wizardPages1.SelectedIndex = 0;
            this.wizardPages1.Size = new System.Drawing.Size(411, 399);
            this.wizardPages1.TabIndex = 0;
            this.wizardPages1.TabStop = false;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.referentLocationFieldsControl1);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(403, 373);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // referentLocationFieldsControl1
            // 
            this.referentLocationFieldsControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.referentLocationFieldsControl1.IsLineEvent = false;
            this.referentLocationFieldsControl1.IsNewEvent = false;
            this.referentLocationFieldsControl1.Location = new System.Drawing.Point(3, 3);
            this.referentLocationFieldsControl1.Name = "referentLocationFieldsControl1";
            this.referentLocationFieldsControl1.Padding = new System.Windows.Forms.Padding(5, 0, 5, 5);
            this.referentLocationFieldsControl1.ParentLrs = null;
            this.referentLocationFieldsControl1.ParentNetwork = null;
            this.referentLocationFieldsControl1.ResultedEvent = null;
            this.referentLocationFieldsControl1.Size = new System.Drawing.Size(397, 367);
            this.referentLocationFieldsControl1.TabIndex = 0;
            // 
            // EventReferentLocationFieldsPropertyPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.wizardPages1);
            this.Name = "EventReferentLocationFieldsPropertyPage";
            this.Size = new System.Drawing.Size(411, 399);
            this.wizardPages1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        private ESRI.Solutions.AdvancedLRS.UI.Controls.WizardPages wizardPages1;
        private System.Windows.Forms.TabPage tabPage1;
        private Controls.ReferentLocationFieldsControl referentLocationFieldsControl1;
    }
}
