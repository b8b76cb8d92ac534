/*
 * Shows the keys of a route-ID-to-feature dictionary in a list, each item carrying its feature in
 * Tag. Selecting one item records its ID and feature and flashes the feature's shape in yellow at
 * the given width on the active view. The caller reads SelectedRouteId and SelectedFeature after
 * the form closes: OK keeps the last selection, and Cancel clears it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.UI.Utils;
using ESRI.Solutions.RoadsAndHighways.UI.ExtensionMethods;
using ESRI.Solutions.RoadsAndHighways.UI.Utils;

namespace ESRI.Solutions.RoadsAndHighways.UI.Forms
{
    public class SelectedRoutesForm2 : Form
	{
		private readonly IActiveView _activeView;
        private IFeature _feature;
        /// <summary>
        /// Stays null until an item is selected; Cancel sets it to an empty string instead.
        /// </summary>
        private string _id;
        private double _width;
		
		public SelectedRoutesForm2(Dictionary<string, IFeature> dicRouteIdAndFeature, IActiveView activeView, double width)
		{
			InitializeComponent();
	        GlobalizationHelper.SetRightToLeft(this);
			_activeView = activeView;
		    _width = width;
		    foreach (var pair in dicRouteIdAndFeature)
		    {  
                // Add returns the new item, so the feature is attached as its Tag; items follow
                // the dictionary's enumeration order.
                listViewRoutes.Items.Add(pair.Key).Tag = pair.Value;
            }
		}

	    public IFeature SelectedFeature
	    {
	        get
	        {
	            return _feature;
	        }
	    }

        public string SelectedRouteId
        {
            get
            {
                return _id;
            }
        }

        private void listViewRoutes_SelectedIndexChanged(object sender, EventArgs e)
	    {
	        var selItems = listViewRoutes.SelectedItems;
	        // Deselecting also raises this event with a count of 0; the earlier ID and feature are
	        // then kept.
	        if (selItems.Count == 1)
	        {
                _id = selItems[0].Text;
	            // The cast relies on the constructor having put an IFeature in every Tag.
	            _feature = (IFeature) selItems[0].Tag;
                _activeView.FlashGeometryOnceFor333(_feature.Shape, ArcObjectsColor.RgbColorYellow, _width);
	        }
	    }

	    private void buttonOk_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.OK;
			Close();
		}

		private void buttonCancel_Click(object sender, EventArgs e)
		{
		    // Clears both results so that a choice made before Cancel is not returned.
		    _feature = null;
		    _id = string.Empty;
			Close();
		}

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		private Button buttonOk;
		private Button buttonCancel;
		private ListView listViewRoutes;
		private SplitContainer splitContainer;
		private FlowLayoutPanel flowLayoutPanel1;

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

		/// <summary>
		/// Required method for Designer support.
		/// </summary>
		private void InitializeComponent()
		{
			var resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectedRoutesForm2));
			buttonOk = new Button();
			buttonCancel = new Button();
			listViewRoutes = new ListView();
			splitContainer = new SplitContainer();
			flowLayoutPanel1 = new FlowLayoutPanel();
			((System.ComponentModel.ISupportInitialize)splitContainer).BeginInit();
			splitContainer.Panel1.SuspendLayout();
			splitContainer.Panel2.SuspendLayout();
			splitContainer.SuspendLayout();
			flowLayoutPanel1.SuspendLayout();
			SuspendLayout();
			// 
			// buttonOk
			// 
			resources.ApplyResources(buttonOk, "buttonOk");
			buttonOk.Name = "buttonOk";
			buttonOk.UseVisualStyleBackColor = true;
			buttonOk.Click += buttonOk_Click;
			// 
			// buttonCancel
			// 
			resources.ApplyResources(buttonCancel, "buttonCancel");
			buttonCancel.Name = "buttonCancel";
			buttonCancel.UseVisualStyleBackColor = true;
			buttonCancel.Click += buttonCancel_Click;
			// 
			// listViewRoutes
			// 
			resources.ApplyResources(listViewRoutes, "listViewRoutes");
			listViewRoutes.GridLines = true;
			listViewRoutes.MultiSelect = false;
			listViewRoutes.Name = "listViewRoutes";
			listViewRoutes.UseCompatibleStateImageBehavior = false;
			listViewRoutes.View = View.List;
			listViewRoutes.SelectedIndexChanged += listViewRoutes_SelectedIndexChanged;
			// 
			// splitContainer
			// 
			resources.ApplyResources(splitContainer, "splitContainer");
			splitContainer.FixedPanel = FixedPanel.Panel2;
			splitContainer.Name = "splitContainer";
			splitContainer.Panel1.Controls.Add(listViewRoutes);
			splitContainer.Panel2.Controls.Add(flowLayoutPanel1);
			// 
			// flowLayoutPanel1
			// 
			resources.ApplyResources(flowLayoutPanel1, "flowLayoutPanel1");
			flowLayoutPanel1.Controls.Add(buttonCancel);
			flowLayoutPanel1.Controls.Add(buttonOk);
			flowLayoutPanel1.Name = "flowLayoutPanel1";
			// 
			// SelectedRoutesForm2
			// 
			resources.ApplyResources(this, "$this");
			AutoScaleMode = AutoScaleMode.Font;
			ControlBox = false;
			Controls.Add(splitContainer);
			FormBorderStyle = FormBorderStyle.SizableToolWindow;
			Name = "SelectedRoutesForm2";
			ShowIcon = false;
			ShowInTaskbar = false;
			splitContainer.Panel1.ResumeLayout(false);
			splitContainer.Panel2.ResumeLayout(false);
			splitContainer.Panel2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)splitContainer).EndInit();
			splitContainer.ResumeLayout(false);
			flowLayoutPanel1.ResumeLayout(false);
			flowLayoutPanel1.PerformLayout();
			ResumeLayout(false);
		}
	}
}
