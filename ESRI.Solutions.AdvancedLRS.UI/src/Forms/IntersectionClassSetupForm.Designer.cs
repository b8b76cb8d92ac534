using ESRI.Solutions.AdvancedLRS.UI.Controls;

namespace ESRI.Solutions.AdvancedLRS.UI.Forms
{
    partial class IntersectionClassSetupForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(IntersectionClassSetupForm));
            this.wizard1 = new ESRI.Solutions.AdvancedLRS.UI.Wizard.Wizard();
            this.wizardPage1 = new ESRI.Solutions.AdvancedLRS.UI.Wizard.WizardPage();
            this.infoPage1 = new ESRI.Solutions.AdvancedLRS.UI.Wizard.InfoContainer();
            this.wizardPageIntersectionProperties = new ESRI.Solutions.AdvancedLRS.UI.Wizard.WizardPage();
            this.intersectionIntersectionPropertyPage1 = new IntersectionIntersectionPropertyPage();
            this.header2 = new ESRI.Solutions.AdvancedLRS.UI.Wizard.Header();
            this.wizardPageGeneralProperties = new ESRI.Solutions.AdvancedLRS.UI.Wizard.WizardPage();
            this.intersectionClassGeneralPropertyPage1 = new IntersectionClassGeneralPropertyPage();
            this.header1 = new ESRI.Solutions.AdvancedLRS.UI.Wizard.Header();
            this.wizard1.SuspendLayout();
            this.wizardPage1.SuspendLayout();
            this.wizardPageIntersectionProperties.SuspendLayout();
            this.wizardPageGeneralProperties.SuspendLayout();
            this.SuspendLayout();
            this.wizard1.Controls.Add(this.wizardPageIntersectionProperties);
            this.wizard1.Controls.Add(this.wizardPageGeneralProperties);
            this.wizard1.Controls.Add(this.wizardPage1);
            resources.ApplyResources(this.wizard1, "wizard1");
            this.wizard1.Name = "wizard1";
            this.wizard1.Pages.AddRange(new ESRI.Solutions.AdvancedLRS.UI.Wizard.WizardPage[] {
            this.wizardPage1,
            this.wizardPageGeneralProperties,
            this.wizardPageIntersectionProperties});
            this.wizard1.CloseFromCancel += new System.ComponentModel.CancelEventHandler(this.wizard1_CloseFromCancel);
            this.wizard1.CloseFromFinish += new System.ComponentModel.CancelEventHandler(this.wizard1_CloseFromFinish);
            this.wizardPage1.Controls.Add(this.infoPage1);
            resources.ApplyResources(this.wizardPage1, "wizardPage1");
            this.wizardPage1.IsFinishPage = false;
            this.wizardPage1.Name = "wizardPage1";
            this.infoPage1.BackColor = System.Drawing.Color.White;
            resources.ApplyResources(this.infoPage1, "infoPage1");
            this.infoPage1.Image = ((System.Drawing.Image)(resources.GetObject("infoPage1.Image")));
            this.infoPage1.Name = "infoPage1";
            this.infoPage1.PageError = "Error message here...";
            this.infoPage1.PageErrorVisible = false;
            this.infoPage1.PageText = "This wizard enables you to...";
            this.infoPage1.PageTitle = "Welcome to the / Completing the <Title> Wizard";
            this.infoPage1.TabStop = false;
            this.wizardPageIntersectionProperties.Controls.Add(this.intersectionIntersectionPropertyPage1);
            this.wizardPageIntersectionProperties.Controls.Add(this.header2);
            resources.ApplyResources(this.wizardPageIntersectionProperties, "wizardPageIntersectionProperties");
            this.wizardPageIntersectionProperties.IsFinishPage = true;
            this.wizardPageIntersectionProperties.Name = "wizardPageIntersectionProperties";
            this.wizardPageIntersectionProperties.CloseFromNext += new ESRI.Solutions.AdvancedLRS.UI.Wizard.PageEventHandler(this.wizardPageIntersectionProperties_CloseFromNext);
            resources.ApplyResources(this.intersectionIntersectionPropertyPage1, "intersectionIntersectionPropertyPage1");
            this.intersectionIntersectionPropertyPage1.LRS = null;
            this.intersectionIntersectionPropertyPage1.Name = "intersectionIntersectionPropertyPage1";
            this.intersectionIntersectionPropertyPage1.ParentNetwork = null;
            resources.ApplyResources(this.header2, "header2");
            this.header2.BackColor = System.Drawing.SystemColors.Control;
            this.header2.CausesValidation = false;
            this.header2.Description = "Description";
            this.header2.Image = ((System.Drawing.Image)(resources.GetObject("header2.Image")));
            this.header2.Name = "header2";
            this.header2.TabStop = false;
            this.header2.Title = "Title";
            this.wizardPageGeneralProperties.Controls.Add(this.intersectionClassGeneralPropertyPage1);
            this.wizardPageGeneralProperties.Controls.Add(this.header1);
            resources.ApplyResources(this.wizardPageGeneralProperties, "wizardPageGeneralProperties");
            this.wizardPageGeneralProperties.IsFinishPage = false;
            this.wizardPageGeneralProperties.Name = "wizardPageGeneralProperties";
            this.wizardPageGeneralProperties.CloseFromNext += new ESRI.Solutions.AdvancedLRS.UI.Wizard.PageEventHandler(this.wizardPageGeneralProperties_CloseFromNext);
            resources.ApplyResources(this.intersectionClassGeneralPropertyPage1, "intersectionClassGeneralPropertyPage1");
            this.intersectionClassGeneralPropertyPage1.LRS = null;
            this.intersectionClassGeneralPropertyPage1.Name = "intersectionClassGeneralPropertyPage1";
            this.intersectionClassGeneralPropertyPage1.ParentNetwork = null;
            this.intersectionClassGeneralPropertyPage1.NetworkChanged += new ESRI.Solutions.AdvancedLRS.UI.Controls.NetworkChangeEventHandler(this.intersectionClassGeneralPropertyPage1_NetworkChanged);
            resources.ApplyResources(this.header1, "header1");
            this.header1.BackColor = System.Drawing.SystemColors.Control;
            this.header1.CausesValidation = false;
            this.header1.Description = "Description";
            this.header1.Image = ((System.Drawing.Image)(resources.GetObject("header1.Image")));
            this.header1.Name = "header1";
            this.header1.TabStop = false;
            this.header1.Title = "Title";
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.wizard1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "IntersectionClassSetupForm";
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.EventSetupForm_Load);
            this.wizard1.ResumeLayout(false);
            this.wizard1.PerformLayout();
            this.wizardPage1.ResumeLayout(false);
            this.wizardPageIntersectionProperties.ResumeLayout(false);
            this.wizardPageIntersectionProperties.PerformLayout();
            this.wizardPageGeneralProperties.ResumeLayout(false);
            this.wizardPageGeneralProperties.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private ESRI.Solutions.AdvancedLRS.UI.Wizard.Wizard wizard1;
        private ESRI.Solutions.AdvancedLRS.UI.Wizard.WizardPage wizardPage1;
        private ESRI.Solutions.AdvancedLRS.UI.Wizard.InfoContainer infoPage1;
        private ESRI.Solutions.AdvancedLRS.UI.Wizard.WizardPage wizardPageGeneralProperties;
        private IntersectionClassGeneralPropertyPage intersectionClassGeneralPropertyPage1;
        private ESRI.Solutions.AdvancedLRS.UI.Wizard.Header header1;
        private ESRI.Solutions.AdvancedLRS.UI.Wizard.WizardPage wizardPageIntersectionProperties;
        private ESRI.Solutions.AdvancedLRS.UI.Wizard.Header header2;
        private IntersectionIntersectionPropertyPage intersectionIntersectionPropertyPage1;
    }
}
