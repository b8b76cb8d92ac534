using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ESRI.Solutions.RoadsAndHighways.UI.Forms
{
    partial class ExtendingRouteForm
    {
        private IContainer components;
        private Button buttonOK;
        private Button buttonCancel;
        private CheckBox optionExtendingRouteAtBeginning;
        private CheckBox optionExtendingRouteAtEnd;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ExtendingRouteForm));
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.optionExtendingRouteAtBeginning = new CheckBox();
            this.optionExtendingRouteAtEnd = new CheckBox();
            this.SuspendLayout();
            // 
            // buttonOK
            // 
            resources.ApplyResources(this.buttonOK, "buttonOK");
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new EventHandler(this.buttonCancel_Click);
            // 
            // optionExtendingRouteAtBeginning
            // 
            resources.ApplyResources(this.optionExtendingRouteAtBeginning, "optionExtendingRouteAtBeginning");
            this.optionExtendingRouteAtBeginning.Name = "optionExtendingRouteAtBeginning";
            this.optionExtendingRouteAtBeginning.UseVisualStyleBackColor = true;
            this.optionExtendingRouteAtBeginning.CheckedChanged += new EventHandler(this.optionExtendingRouteAtBeginning_CheckedChanged);
            // 
            // optionExtendingRouteAtEnd
            // 
            resources.ApplyResources(this.optionExtendingRouteAtEnd, "optionExtendingRouteAtEnd");
            this.optionExtendingRouteAtEnd.Name = "optionExtendingRouteAtEnd";
            this.optionExtendingRouteAtEnd.UseVisualStyleBackColor = true;
            this.optionExtendingRouteAtEnd.CheckedChanged += new EventHandler(this.optionExtendingRouteAtEnd_CheckedChanged);
            // 
            // ExtendingRouteForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.optionExtendingRouteAtEnd);
            this.Controls.Add(this.optionExtendingRouteAtBeginning);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.Name = "ExtendingRouteForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Load += new EventHandler(this.ExtendingRouteForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
