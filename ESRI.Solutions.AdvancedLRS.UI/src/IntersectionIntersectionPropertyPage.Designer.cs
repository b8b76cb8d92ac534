namespace ESRI.Solutions.AdvancedLRS.UI
{
    partial class IntersectionIntersectionPropertyPage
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(IntersectionIntersectionPropertyPage));
            this.wizardPages1 = new ESRI.Solutions.AdvancedLRS.UI.Controls.WizardPages();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.intersectionClassIntersectionPropertiesControl1 = new ESRI.Solutions.AdvancedLRS.UI.Controls.IntersectionClassIntersectionPropertiesControl();
            this.wizardPages1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.SuspendLayout();
            // 
            // wizardPages1
            // 
            this.wizardPages1.Controls.Add(this.tabPage1);
            resources.ApplyResources(this.wizardPages1, "wizardPages1");
            this.wizardPages1.Name = "wizardPages1";
            this.wizardPages1.SelectedIndex = 0;
            this.wizardPages1.TabStop = false;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.intersectionClassIntersectionPropertiesControl1);
            resources.ApplyResources(this.tabPage1, "tabPage1");
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // intersectionClassIntersectionPropertiesControl1
            // 
            resources.ApplyResources(this.intersectionClassIntersectionPropertiesControl1, "intersectionClassIntersectionPropertiesControl1");
            this.intersectionClassIntersectionPropertiesControl1.IsNewIntersectionClass = true;
            this.intersectionClassIntersectionPropertiesControl1.LRS = null;
            this.intersectionClassIntersectionPropertiesControl1.Name = "intersectionClassIntersectionPropertiesControl1";
            this.intersectionClassIntersectionPropertiesControl1.ParentNetwork = null;
            this.intersectionClassIntersectionPropertiesControl1.RegenerateIntersections = false;
            this.intersectionClassIntersectionPropertiesControl1.ResultedIntersectionClass = null;
            // 
            // IntersectionIntersectionPropertyPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.wizardPages1);
            this.Name = "IntersectionIntersectionPropertyPage";
            this.wizardPages1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private ESRI.Solutions.AdvancedLRS.UI.Controls.WizardPages wizardPages1;
        private System.Windows.Forms.TabPage tabPage1;
        private Controls.IntersectionClassIntersectionPropertiesControl intersectionClassIntersectionPropertiesControl1;
    }
}
