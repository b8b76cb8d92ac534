/*
 * Shows a block of XML text in a read-only box. Callers assign XML, show the form, and the OK
 * button closes it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ESRI.Solutions.AdvancedLRS.UI.Forms
{
    public class EditLogPropertiesForm : Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TextBox txtXML;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Label label1;

        /// <summary>
        /// Reads and writes the text box directly. The box is read-only, so the getter returns
        /// whatever was last assigned.
        /// </summary>
        public string XML
        {
            get { return txtXML.Text; }
            set { txtXML.Text = value; }
        }

        public EditLogPropertiesForm()
        {
            InitializeComponent();
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Control sizes, positions and captions come from the form's resource file through
        /// ApplyResources rather than from code here.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EditLogPropertiesForm));
            this.txtXML = new System.Windows.Forms.TextBox();
            this.btnOk = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // txtXML
            // 
            resources.ApplyResources(this.txtXML, "txtXML");
            this.txtXML.Name = "txtXML";
            this.txtXML.ReadOnly = true;
            // 
            // btnOk
            // 
            resources.ApplyResources(this.btnOk, "btnOk");
            this.btnOk.Name = "btnOk";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // EditLogPropertiesForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.txtXML);
            this.Name = "EditLogPropertiesForm";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
