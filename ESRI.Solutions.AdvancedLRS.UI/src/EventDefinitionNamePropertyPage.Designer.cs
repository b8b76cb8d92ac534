namespace ESRI.Solutions.AdvancedLRS.UI
{
  partial class EventDefinitionNamePropertyPage
  {
    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;
    private ESRI.Solutions.AdvancedLRS.UI.Controls.WizardPages wizardPages1;
    private System.Windows.Forms.TabPage tabPage1;
    internal ESRI.Solutions.AdvancedLRS.UI.Controls.EventGeneralPropertiesControl eventGeneralPropertiesControl1;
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

    #region Designer generated code
    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        this.wizardPages1 = new ESRI.Solutions.AdvancedLRS.UI.Controls.WizardPages();
        this.tabPage1 = new System.Windows.Forms.TabPage();
        this.eventGeneralPropertiesControl1 = new ESRI.Solutions.AdvancedLRS.UI.Controls.EventGeneralPropertiesControl();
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
        this.wizardPages1.Size = new System.Drawing.Size(417, 326);
        this.wizardPages1.TabIndex = 0;
        this.wizardPages1.TabStop = false;
        // 
        // tabPage1
        // 
        this.tabPage1.Controls.Add(this.eventGeneralPropertiesControl1);
        this.tabPage1.Location = new System.Drawing.Point(4, 22);
        this.tabPage1.Name = "tabPage1";
        this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
        this.tabPage1.Size = new System.Drawing.Size(409, 300);
        this.tabPage1.TabIndex = 0;
        this.tabPage1.UseVisualStyleBackColor = true;
        // 
        // eventGeneralPropertiesControl1
        // 
        this.eventGeneralPropertiesControl1.Dock = System.Windows.Forms.DockStyle.Fill;
        this.eventGeneralPropertiesControl1.IsNewEvent = true;
        this.eventGeneralPropertiesControl1.Location = new System.Drawing.Point(3, 3);
        this.eventGeneralPropertiesControl1.Lrs = null;
        this.eventGeneralPropertiesControl1.Name = "eventGeneralPropertiesControl1";
        this.eventGeneralPropertiesControl1.Networks = null;
        this.eventGeneralPropertiesControl1.Padding = new System.Windows.Forms.Padding(5, 0, 5, 5);
        this.eventGeneralPropertiesControl1.ParentNetwork = null;
        this.eventGeneralPropertiesControl1.ResultedEvent = null;
        this.eventGeneralPropertiesControl1.Size = new System.Drawing.Size(403, 294);
        this.eventGeneralPropertiesControl1.TabIndex = 0;
        this.eventGeneralPropertiesControl1.EventTableChanged += new ESRI.Solutions.AdvancedLRS.UI.Controls.EventTableChangeEventHandler(this.eventGeneralPropertiesControl1_EventTableChanged);
        this.eventGeneralPropertiesControl1.NetworkChanged += new ESRI.Solutions.AdvancedLRS.UI.Controls.NetworkChangeEventHandler(this.eventGeneralPropertiesControl1_NetworkChanged);
        // 
        // EventDefinitionNamePropertyPage
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(this.wizardPages1);
        this.Name = "EventDefinitionNamePropertyPage";
        this.Size = new System.Drawing.Size(417, 326);
        this.wizardPages1.ResumeLayout(false);
        this.tabPage1.ResumeLayout(false);
        this.ResumeLayout(false);

    }
    #endregion
  }
}
