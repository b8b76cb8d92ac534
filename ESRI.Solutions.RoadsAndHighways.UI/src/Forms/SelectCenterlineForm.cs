using System;
using System.Data;
using System.Windows.Forms;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Framework;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.UI.Utils;
using ESRI.Solutions.RoadsAndHighways.UI.ExtensionMethods;
using ESRI.Solutions.RoadsAndHighways.UI.HelperClasses;
using ESRI.Solutions.RoadsAndHighways.UI.Utils;

namespace ESRI.Solutions.RoadsAndHighways.UI.Forms
{
	/// <summary>
	/// Lists one DataTable row per list item, in row order, so a list index is also a row index.
	/// The table must have "OID", "DisplayString" and "Shape" columns.
	/// </summary>
	public class SelectCenterlineForm : Form
	{
		public enum SelectedFeatureType
		{
			Centerline,
			Route,
			CalibrationPoint
		}

		/// <summary>
		/// The application.
		/// </summary>
		private readonly IApplication _application;
		
		/// <summary>
		/// The ef impl.
		/// </summary>
		private readonly EditFeatureImpl _efi;

		/// <summary>
		/// The dt centerline.
		/// </summary>
		private readonly DataTable _dtCenterline;

		/// <summary>
		/// Gets the selected oid.
		/// </summary>
		public int? SelectedOID
		{
			get
			{
				try
				{
					// Returns null when nothing is selected or when the row's OID cannot be
					// converted to an int.
					if (lvCenterlines.SelectedIndices.Count > 0)
					{
						// Get the line that was selected by the user
						var selectedRow = lvCenterlines.SelectedIndices[0];

						// This index lookup relies on PopulateListView adding exactly one item per
						// row, in the same order.
						return Convert.ToInt32(_dtCenterline.Rows[selectedRow]["OID"]);
					}
				}
				catch (Exception)
				{
					return null;
				}

				return null;
			}
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="SelectCenterlineForm" /> class.
		/// </summary>
		/// <param name="efi">The efi.</param>
		/// <param name="application">The application.</param>
		/// <param name="dtCenterline">The dt centerline.</param>
		/// <param name="featureType">Type of the feature.</param>
		public SelectCenterlineForm(EditFeatureImpl efi, IApplication application, DataTable dtCenterline, SelectedFeatureType featureType)
		{
			// The designer controls must exist before the title, label and list are set below.
			InitializeComponent();

			GlobalizationHelper.SetRightToLeft(this);
			_application = application;
			_efi = efi;
			_dtCenterline = dtCenterline;

			// set the title of this form; use the type of feature to determine this title 
			if (featureType == SelectedFeatureType.Route)
			{
				// Centerline keeps the designer's title and label text.
				Text = Properties.Resources.SelectRoute;
				lblChoose.Text = Properties.Resources.ChooseSingleRouteFeatureLabel;
			}
			else if (featureType == SelectedFeatureType.CalibrationPoint)
			{
				Text = Properties.Resources.SelectCalibrationPoint;
				lblChoose.Text = Properties.Resources.ChooseSingleCalibrationPointFeatureLabel;
			}

			// Populate the list view based on the specified selected feature type
			PopulateListView(dtCenterline, featureType);
		}

		/// <summary>
		/// Populates the list view.
		/// </summary>
		/// <param name="dtCenterline">The dt centerline.</param>
		/// <param name="featureType">The feature type used to determine which type of item will be used to populate this list view.</param>
		private void PopulateListView(DataTable dtCenterline, SelectedFeatureType featureType)
		{
			// Centerline;
			// Route;
			// CalibrationPoint
			if (featureType == SelectedFeatureType.Centerline)
			{
				// add the 'Centerline' column word
				lvCenterlines.Columns.Add(AdvancedLRS.Core.Properties.Resources.Centerline);
				// size the column appropriately 
				lvCenterlines.Columns[0].Width = 307;

				// Loop through the input data table and add data to this list
				for (var i = 0; i < dtCenterline.Rows.Count; i++)
				{
					// add the specified item to the list view
					var row = dtCenterline.Rows[i];
					// Centerlines show the display string as is, in a single column.
					var newItem = new ListViewItem(row["DisplayString"].ToString());
					lvCenterlines.Items.Add(newItem);
				}
			}
			// route; 
			// calibration point
			else
			{
				// add the appropriate RouteId, FromDate and ToDate columns
				lvCenterlines.Columns.Add(AdvancedLRS.Core.Properties.Resources.RouteID);
				lvCenterlines.Columns.Add(AdvancedLRS.UI.Properties.Resources.FromDate);
				lvCenterlines.Columns.Add(AdvancedLRS.UI.Properties.Resources.ToDate);
				// size the columns appropriately, keeping the FromDate and ToDate the same sizes because we know
				// they will contain a similar item
				lvCenterlines.Columns[0].Width = 157;
				lvCenterlines.Columns[1].Width = 75;
				lvCenterlines.Columns[2].Width = 75;

				// Loop through the input data table and add data to this list
				for (var i = 0; i < dtCenterline.Rows.Count; i++)
				{
					// get the specified display string
					string routeId, fromDate, toDate;
					// Routes and calibration points split DisplayString into route ID, from date
					// and to date, one column each.
					SelectCenterlineHelper.ParseDisplayString(dtCenterline.Rows[i]["DisplayString"].ToString(), out routeId, out fromDate, out toDate);

					// add the display string chunks in separate cells
					var newItem = new ListViewItem(routeId);
					newItem.SubItems.Add(fromDate);
					newItem.SubItems.Add(toDate);
					lvCenterlines.Items.Add(newItem);
				}
			}



			// select the first item in the list by default
			lvCenterlines.SelectedIndices.Add(0);
		}

		/// <summary>
		/// Handles the DoubleClick event of the lvCenterlines control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void lvCenterlines_DoubleClick(object sender, EventArgs e)
		{
			// A double-click accepts the current selection just as OK does.
			DialogResult = DialogResult.OK;
			Close();
		}

		/// <summary>
		/// Handles the SelectedIndexChanged event of the lvCenterlines control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void lvCenterlines_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Zoom in and flash the selected line
			// Get the selected item
			if (lvCenterlines.SelectedIndices.Count > 0)
			{
				// MultiSelect is off, so there is at most one selected index. The same row index
				// gives the shape to flash.
				var selectedRow = lvCenterlines.SelectedIndices[0];
				// Get the line's geometry and flash it
				_efi.FlashGeometry2(_application, _dtCenterline.Rows[selectedRow]["Shape"]);
			}
		}

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		private Button btnOK;
		private ToolStripStatusLabel toolStripStatusLabel1;
		private Button btnCancel;
		private Label lblChoose;
		private ListView lvCenterlines;
		private TableLayoutPanel tableLayoutPanel1;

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
			var resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectCenterlineForm));
			btnOK = new Button();
			toolStripStatusLabel1 = new ToolStripStatusLabel();
			btnCancel = new Button();
			lblChoose = new Label();
			lvCenterlines = new ListView();
			tableLayoutPanel1 = new TableLayoutPanel();
			tableLayoutPanel1.SuspendLayout();
			SuspendLayout();
			// 
			// btnOK
			// 
			resources.ApplyResources(btnOK, "btnOK");
			btnOK.DialogResult = DialogResult.OK;
			btnOK.Name = "btnOK";
			btnOK.UseVisualStyleBackColor = true;
			// 
			// toolStripStatusLabel1
			// 
			toolStripStatusLabel1.Name = "toolStripStatusLabel1";
			resources.ApplyResources(toolStripStatusLabel1, "toolStripStatusLabel1");
			// 
			// btnCancel
			// 
			resources.ApplyResources(btnCancel, "btnCancel");
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.Name = "btnCancel";
			btnCancel.UseVisualStyleBackColor = true;
			// 
			// lblChoose
			// 
			resources.ApplyResources(lblChoose, "lblChoose");
			tableLayoutPanel1.SetColumnSpan(lblChoose, 2);
			lblChoose.Name = "lblChoose";
			// 
			// lvCenterlines
			// 
			resources.ApplyResources(lvCenterlines, "lvCenterlines");
			lvCenterlines.FullRowSelect = true;
			lvCenterlines.GridLines = true;
			lvCenterlines.HeaderStyle = ColumnHeaderStyle.Nonclickable;
			lvCenterlines.HideSelection = false;
			lvCenterlines.MultiSelect = false;
			lvCenterlines.Name = "lvCenterlines";
			tableLayoutPanel1.SetRowSpan(lvCenterlines, 3);
			lvCenterlines.UseCompatibleStateImageBehavior = false;
			lvCenterlines.View = View.Details;
			lvCenterlines.SelectedIndexChanged += lvCenterlines_SelectedIndexChanged;
			lvCenterlines.DoubleClick += lvCenterlines_DoubleClick;
			// 
			// tableLayoutPanel1
			// 
			resources.ApplyResources(tableLayoutPanel1, "tableLayoutPanel1");
			tableLayoutPanel1.Controls.Add(lblChoose, 0, 0);
			tableLayoutPanel1.Controls.Add(btnCancel, 1, 2);
			tableLayoutPanel1.Controls.Add(lvCenterlines, 0, 1);
			tableLayoutPanel1.Controls.Add(btnOK, 1, 1);
			tableLayoutPanel1.Name = "tableLayoutPanel1";
			// 
			// SelectCenterlineForm
			// 
			AcceptButton = btnOK;
			resources.ApplyResources(this, "$this");
			AutoScaleMode = AutoScaleMode.Font;
			CancelButton = btnCancel;
			Controls.Add(tableLayoutPanel1);
			FormBorderStyle = FormBorderStyle.SizableToolWindow;
			Name = "SelectCenterlineForm";
			ShowIcon = false;
			ShowInTaskbar = false;
			tableLayoutPanel1.ResumeLayout(false);
			tableLayoutPanel1.PerformLayout();
			ResumeLayout(false);
		}
	}
}
