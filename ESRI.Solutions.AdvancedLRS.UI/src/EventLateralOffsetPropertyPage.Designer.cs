namespace ESRI.Solutions.AdvancedLRS.UI
{
  partial class EventLateralOffsetPropertyPage
  {
      /// <summary> 
      /// Required designer variable.
      /// </summary>
      private System.ComponentModel.IContainer components = null;
      private ESRI.Solutions.AdvancedLRS.UI.Controls.WizardPages wizardPages1;
      private System.Windows.Forms.TabPage tabPage1;
      private Controls.LateralOffsetPropertiesControl lateralOffsetPropertiesControl1;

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
          System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EventLateralOffsetPropertyPage));
          this.wizardPages1 = new ESRI.Solutions.AdvancedLRS.UI.Controls.WizardPages();
          this.tabPage1 = new System.Windows.Forms.TabPage();
          this.lateralOffsetPropertiesControl1 = new ESRI.Solutions.AdvancedLRS.UI.Controls.LateralOffsetPropertiesControl();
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
          this.tabPage1.Controls.Add(this.lateralOffsetPropertiesControl1);
          resources.ApplyResources(this.tabPage1, "tabPage1");
          this.tabPage1.Name = "tabPage1";
          this.tabPage1.UseVisualStyleBackColor = true;
          // 
          // lateralOffsetPropertiesControl1
          // 
          resources.ApplyResources(this.lateralOffsetPropertiesControl1, "lateralOffsetPropertiesControl1");
          this.lateralOffsetPropertiesControl1.IsNewEvent = false;
          this.lateralOffsetPropertiesControl1.Name = "lateralOffsetPropertiesControl1";
          this.lateralOffsetPropertiesControl1.ParentLrs = null;
          this.lateralOffsetPropertiesControl1.ParentNetwork = null;
          this.lateralOffsetPropertiesControl1.ResultedEvent = null;
          // 
          // EventLateralOffsetPropertyPage
          // 
          resources.ApplyResources(this, "$this");
          this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
          this.Controls.Add(this.wizardPages1);
          this.Name = "EventLateralOffsetPropertyPage";
          this.wizardPages1.ResumeLayout(false);
          this.tabPage1.ResumeLayout(false);
          this.ResumeLayout(false);

      }

      #endregion
  }
}
