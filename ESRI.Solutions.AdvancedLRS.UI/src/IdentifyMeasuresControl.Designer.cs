using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.Solutions.AdvancedLRS.UI.Utils;
using System.Drawing;
using System.Windows.Forms;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.CartoUI;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Framework;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Controls;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;


namespace ESRI.Solutions.AdvancedLRS.UI
{
    using System.Collections.Generic;
    using Core;
    using ESRI.ArcGIS.ADF;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using UI.Properties;
    using Utils;

    public partial class IdentifyMeasuresControl
    {
        #region Component Designer generated code
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        [SuppressMessage("Microsoft.Usage", "CA1816:DisposeMethodsShouldCallSuppressFinalize", Justification = "Following the existing pattern that is generated")]
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals")]
        private void InitializeComponent()
        {
            components = new Container();
            var resources = new ComponentResourceManager(typeof(IdentifyMeasuresControl));
            splitContainer1 = new System.Windows.Forms.SplitContainer();
            tvLayers = new TreeView();
            lvLocation = new ListView();
            Network = new ColumnHeader();
            RouteId = new ColumnHeader();
            Measure = new ColumnHeader();
            MinMeasure = new ColumnHeader();
            MaxMeasure = new ColumnHeader();
            FromDate = new ColumnHeader();
            ToDate = new ColumnHeader();
            txtLocation = new TextBox();
            cmTreeViewNode = new ContextMenuStrip(components);
            viewAllNetworksToolStripMenuItem = new ToolStripMenuItem();
            toolStripSeparator1 = new ToolStripSeparator();
            identifyToolStripMenuItem = new ToolStripMenuItem();
            drawRouteLocationToolStripMenuItem = new ToolStripMenuItem();
            flashRouteLocationToolStripMenuItem = new ToolStripMenuItem();
            zoomToRouteLocationToolStripMenuItem = new ToolStripMenuItem();
            measureStatus = new StatusStrip();
            toolStripStatusLabel1 = new ToolStripStatusLabel();
            btnOptions = new Button();
            cbLayers = new ComboBox();
            lblLayers = new Label();
            cmsMenu = new ContextMenuStrip(components);
            menuCopy = new ToolStripMenuItem();
            tableLayoutPanel1 = new TableLayoutPanel();
            ((ISupportInitialize)splitContainer1).BeginInit();
            splitContainer1.Panel1.SuspendLayout();
            splitContainer1.Panel2.SuspendLayout();
            splitContainer1.SuspendLayout();
            cmTreeViewNode.SuspendLayout();
            measureStatus.SuspendLayout();
            cmsMenu.SuspendLayout();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();
            // 
            // splitContainer1
            // 
            resources.ApplyResources(splitContainer1, "splitContainer1");
            splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            splitContainer1.Panel1.Controls.Add(tvLayers);
            resources.ApplyResources(splitContainer1.Panel1, "splitContainer1.Panel1");
            // 
            // splitContainer1.Panel2
            // 
            splitContainer1.Panel2.Controls.Add(lvLocation);
            splitContainer1.Panel2.Controls.Add(txtLocation);
            resources.ApplyResources(splitContainer1.Panel2, "splitContainer1.Panel2");
            splitContainer1.TabStop = false;
            // 
            // tvLayers
            // 
            resources.ApplyResources(tvLayers, "tvLayers");
            tvLayers.HideSelection = false;
            tvLayers.Name = "tvLayers";
            tvLayers.AfterSelect += tvLayers_AfterSelect;
            tvLayers.MouseUp += tvLayers_MouseUp;
            // 
            // lvLocation
            // 
            lvLocation.Columns.AddRange(new[] { Network, RouteId, Measure, MinMeasure, MaxMeasure, FromDate, ToDate });
            resources.ApplyResources(lvLocation, "lvLocation");
            lvLocation.FullRowSelect = true;
            lvLocation.GridLines = true;
            lvLocation.MultiSelect = false;
            lvLocation.Name = "lvLocation";
            lvLocation.UseCompatibleStateImageBehavior = false;
            lvLocation.View = View.Details;
            lvLocation.DoubleClick += lvLocation_DoubleClick;           
            lvLocation.MouseUp += lvLocation_MouseUp;
            // 
            // Network
            // 
            resources.ApplyResources(Network, "Network");
            // 
            // RouteId
            // 
            resources.ApplyResources(RouteId, "RouteId");
            // 
            // Measure
            // 
            resources.ApplyResources(Measure, "Measure");
            // 
            // MinMeasure
            // 
            resources.ApplyResources(MinMeasure, "MinMeasure");
            // 
            // MaxMeasure
            // 
            resources.ApplyResources(MaxMeasure, "MaxMeasure");
            // 
            // FromDate
            // 
            resources.ApplyResources(FromDate, "FromDate");
            // 
            // ToDate
            // 
            resources.ApplyResources(ToDate, "ToDate");
            // 
            // txtLocation
            // 
            resources.ApplyResources(txtLocation, "txtLocation");
            txtLocation.Name = "txtLocation";
            txtLocation.ReadOnly = true;
            txtLocation.TabStop = false;
            // 
            // cmTreeViewNode
            // 
            cmTreeViewNode.Items.AddRange(new ToolStripItem[]
            {
                viewAllNetworksToolStripMenuItem, toolStripSeparator1,identifyToolStripMenuItem, drawRouteLocationToolStripMenuItem,
                flashRouteLocationToolStripMenuItem,zoomToRouteLocationToolStripMenuItem
            });
            cmTreeViewNode.Name = "cmTreeViewNode";
            resources.ApplyResources(cmTreeViewNode, "cmTreeViewNode");
            // 
            // viewAllNetworksToolStripMenuItem
            // 
            viewAllNetworksToolStripMenuItem.CheckOnClick = true;
            viewAllNetworksToolStripMenuItem.Name = "viewAllNetworksToolStripMenuItem";            
            resources.ApplyResources(viewAllNetworksToolStripMenuItem, "viewAllNetworksToolStripMenuItem");
            viewAllNetworksToolStripMenuItem.CheckedChanged += viewAllNetworksToolStripMenuItem_CheckedChanged;
            // 
            // toolStripSeparator1
            // 
            toolStripSeparator1.Name = "toolStripSeparator1";
            resources.ApplyResources(toolStripSeparator1, "toolStripSeparator1");
            // 
            // identifyToolStripMenuItem
            // 
            identifyToolStripMenuItem.Name = "identifyToolStripMenuItem";
            resources.ApplyResources(identifyToolStripMenuItem, "identifyToolStripMenuItem");
            identifyToolStripMenuItem.Click += Identify_Click;
            // 
            // drawRouteLocationToolStripMenuItem
            // 
            drawRouteLocationToolStripMenuItem.Name = "drawRouteLocationToolStripMenuItem";
            resources.ApplyResources(drawRouteLocationToolStripMenuItem, "drawRouteLocationToolStripMenuItem");
            drawRouteLocationToolStripMenuItem.Click += DrawRouteLocation_Click;
            // 
            // flashRouteLocationToolStripMenuItem
            // 
            flashRouteLocationToolStripMenuItem.Name = "flashRouteLocationToolStripMenuItem";
            resources.ApplyResources(flashRouteLocationToolStripMenuItem, "flashRouteLocationToolStripMenuItem");
            flashRouteLocationToolStripMenuItem.Click += Flash_Click;
            // 
            // zoomToRouteLocationToolStripMenuItem
            // 
            zoomToRouteLocationToolStripMenuItem.Name = "zoomToRouteLocationToolStripMenuItem";
            resources.ApplyResources(zoomToRouteLocationToolStripMenuItem, "zoomToRouteLocationToolStripMenuItem");
            zoomToRouteLocationToolStripMenuItem.Click += zoomTo_Click;
            // 
            // measureStatus
            // 
            resources.ApplyResources(measureStatus, "measureStatus");
            measureStatus.Items.AddRange(new ToolStripItem[] { toolStripStatusLabel1 });
            measureStatus.Name = "measureStatus";
            measureStatus.SizingGrip = false;
            // 
            // toolStripStatusLabel1
            // 
            toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            resources.ApplyResources(toolStripStatusLabel1, "toolStripStatusLabel1");
            // 
            // btnOptions
            // 
            resources.ApplyResources(btnOptions, "btnOptions");
            btnOptions.Name = "btnOptions";
            btnOptions.UseVisualStyleBackColor = true;
            btnOptions.Click += btnOptions_Click;
            // 
            // cbLayers
            // 
            resources.ApplyResources(cbLayers, "cbLayers");
            cbLayers.DropDownStyle = ComboBoxStyle.DropDownList;
            cbLayers.FormattingEnabled = true;
            cbLayers.Name = "cbLayers";
            cbLayers.SelectedIndexChanged += cbLayers_SelectedIndexChanged;
            // 
            // lblLayers
            // 
            resources.ApplyResources(lblLayers, "lblLayers");
            lblLayers.Name = "lblLayers";
            // 
            // cmsMenu
            // 
            cmsMenu.Items.AddRange(new ToolStripItem[] {
                menuCopy });
            cmsMenu.Name = "cmTreeViewNode";
            resources.ApplyResources(cmsMenu, "cmsMenu");
            // 
            // menuCopy
            // 
            menuCopy.Name = "menuCopy";
            resources.ApplyResources(menuCopy, "menuCopy");
            menuCopy.Click += menuCopy_Click;
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(tableLayoutPanel1, "tableLayoutPanel1");
            tableLayoutPanel1.Controls.Add(btnOptions, 2, 0);
            tableLayoutPanel1.Controls.Add(lblLayers, 0, 0);
            tableLayoutPanel1.Controls.Add(cbLayers, 1, 0);
            tableLayoutPanel1.Controls.Add(measureStatus, 0, 2);
            tableLayoutPanel1.Controls.Add(splitContainer1, 0, 1);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.SetColumnSpan(measureStatus, 3);
            tableLayoutPanel1.SetColumnSpan(splitContainer1, 3);
            // 
            // IdentifyMeasuresControl
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(tableLayoutPanel1);
            Name = "IdentifyMeasuresControl";
            splitContainer1.Panel1.ResumeLayout(false);
            splitContainer1.Panel2.ResumeLayout(false);
            splitContainer1.Panel2.PerformLayout();
            ((ISupportInitialize)splitContainer1).EndInit();
            splitContainer1.ResumeLayout(false);
            cmTreeViewNode.ResumeLayout(false);
            measureStatus.ResumeLayout(false);
            measureStatus.PerformLayout();
            cmsMenu.ResumeLayout(false);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);

        }

        #endregion

        private ColumnHeader MaxMeasure;
        private ColumnHeader Measure;
        private ColumnHeader MinMeasure;
        private ContextMenuStrip cmTreeViewNode;
        private ToolStripMenuItem zoomToRouteLocationToolStripMenuItem;
        private ToolStripMenuItem flashRouteLocationToolStripMenuItem;
        private ToolStripMenuItem drawRouteLocationToolStripMenuItem;
        private ToolStripMenuItem identifyToolStripMenuItem;
        private ColumnHeader Network;
        private ListView lvLocation;
        private TextBox txtLocation;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private TreeView tvLayers;
        private StatusStrip measureStatus;
        private ToolStripStatusLabel toolStripStatusLabel1;
        private Button btnOptions;
        private ComboBox cbLayers;
        private Label lblLayers;
        private ColumnHeader RouteId;
        private ToolStripMenuItem viewAllNetworksToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ColumnHeader FromDate;
        private ColumnHeader ToDate;
        
        #endregion
        private ContextMenuStrip cmsMenu;
        private ToolStripMenuItem menuCopy;
        private TableLayoutPanel tableLayoutPanel1;
    }
}
