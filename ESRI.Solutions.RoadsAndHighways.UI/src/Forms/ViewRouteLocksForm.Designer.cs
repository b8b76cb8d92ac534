namespace ESRI.Solutions.RoadsAndHighways.UI.Forms
{
    partial class ViewRouteLocksForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ViewRouteLocksForm));
            this.dgvRouteLocks = new System.Windows.Forms.DataGridView();
            this.Network = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.RouteId = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Event = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.User = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Date = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Version = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ObjectId = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Lrs = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.lblUser = new System.Windows.Forms.Label();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.btnZoom = new System.Windows.Forms.Button();
            this.btnCenter = new System.Windows.Forms.Button();
            this.btnClear = new System.Windows.Forms.Button();
            this.btnLockRouteTool = new System.Windows.Forms.Button();
            this.btnLockSelectedRoutes = new System.Windows.Forms.Button();
            this.btnUnlockHighlightedRoutes = new System.Windows.Forms.Button();
            this.btnUnlockRouteTool = new System.Windows.Forms.Button();
            this.btnUnlockSelectedRoutes = new System.Windows.Forms.Button();
            this.btnRefresh = new System.Windows.Forms.Button();
            this.btnHighlightAll = new System.Windows.Forms.Button();
            this.btnLockCenterlineTool = new System.Windows.Forms.Button();
            this.btnLockSelectedCenterlines = new System.Windows.Forms.Button();
            this.btnUnlockCenterlineTool = new System.Windows.Forms.Button();
            this.btnUnlockSelectedCenterlines = new System.Windows.Forms.Button();
            this.btnTransferHighlightedLocks = new System.Windows.Forms.Button();
            this.btnTransferAllLocks = new System.Windows.Forms.Button();
            this.cboUser = new System.Windows.Forms.ComboBox();
            this.cboVersion = new System.Windows.Forms.ComboBox();
            this.lblVersion = new System.Windows.Forms.Label();
            this.cboEvent = new System.Windows.Forms.ComboBox();
            this.lblEvent = new System.Windows.Forms.Label();
            this.lblRoute = new System.Windows.Forms.Label();
            this.txtRoute = new System.Windows.Forms.TextBox();
            this.cmsMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.menuZoom = new System.Windows.Forms.ToolStripMenuItem();
            this.menuCenter = new System.Windows.Forms.ToolStripMenuItem();
            this.menuUnlock = new System.Windows.Forms.ToolStripMenuItem();
            this.cboLrs = new System.Windows.Forms.ComboBox();
            this.lblLrs = new System.Windows.Forms.Label();
            this.stripStatus = new System.Windows.Forms.StatusStrip();
            this.statusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.tsProgressBar = new System.Windows.Forms.ToolStripProgressBar();
            this.grpSeparator1 = new System.Windows.Forms.GroupBox();
            this.grpSeparator2 = new System.Windows.Forms.GroupBox();
            this.grpSeparator3 = new System.Windows.Forms.GroupBox();
            ((System.ComponentModel.ISupportInitialize)(this.dgvRouteLocks)).BeginInit();
            this.cmsMenu.SuspendLayout();
            this.stripStatus.SuspendLayout();
            this.SuspendLayout();
            // 
            // dgvRouteLocks
            // 
            this.dgvRouteLocks.AllowUserToAddRows = false;
            this.dgvRouteLocks.AllowUserToDeleteRows = false;
            resources.ApplyResources(this.dgvRouteLocks, "dgvRouteLocks");
            this.dgvRouteLocks.BackgroundColor = System.Drawing.SystemColors.Control;
            this.dgvRouteLocks.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvRouteLocks.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Network,
            this.RouteId,
            this.Event,
            this.User,
            this.Date,
            this.Version,
            this.ObjectId,
            this.Lrs});
            this.dgvRouteLocks.Name = "dgvRouteLocks";
            this.dgvRouteLocks.ReadOnly = true;
            this.dgvRouteLocks.CellMouseDown += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dgvRouteLocks_CellMouseDown);
            this.dgvRouteLocks.ColumnHeaderMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dgvRouteLocks_ColumnHeaderMouseClick);
            this.dgvRouteLocks.RowsAdded += new System.Windows.Forms.DataGridViewRowsAddedEventHandler(this.dgvRouteLocks_RowsAdded);
            this.dgvRouteLocks.RowsRemoved += new System.Windows.Forms.DataGridViewRowsRemovedEventHandler(this.dgvRouteLocks_RowsRemoved);
            this.dgvRouteLocks.SelectionChanged += new System.EventHandler(this.dgvRouteLocks_SelectionChanged);
            // 
            // Network
            // 
            resources.ApplyResources(this.Network, "Network");
            this.Network.Name = "Network";
            this.Network.ReadOnly = true;
            // 
            // RouteId
            // 
            resources.ApplyResources(this.RouteId, "RouteId");
            this.RouteId.Name = "RouteId";
            this.RouteId.ReadOnly = true;
            // 
            // Event
            // 
            resources.ApplyResources(this.Event, "Event");
            this.Event.Name = "Event";
            this.Event.ReadOnly = true;
            // 
            // User
            // 
            resources.ApplyResources(this.User, "User");
            this.User.Name = "User";
            this.User.ReadOnly = true;
            // 
            // Date
            // 
            resources.ApplyResources(this.Date, "Date");
            this.Date.Name = "Date";
            this.Date.ReadOnly = true;
            // 
            // Version
            // 
            this.Version.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            resources.ApplyResources(this.Version, "Version");
            this.Version.Name = "Version";
            this.Version.ReadOnly = true;
            this.Version.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            // 
            // ObjectId
            // 
            resources.ApplyResources(this.ObjectId, "ObjectId");
            this.ObjectId.Name = "ObjectId";
            this.ObjectId.ReadOnly = true;
            // 
            // Lrs
            // 
            resources.ApplyResources(this.Lrs, "Lrs");
            this.Lrs.Name = "Lrs";
            this.Lrs.ReadOnly = true;
            // 
            // lblUser
            // 
            resources.ApplyResources(this.lblUser, "lblUser");
            this.lblUser.ForeColor = System.Drawing.Color.Black;
            this.lblUser.Name = "lblUser";
            // 
            // toolTip
            // 
            this.toolTip.AutoPopDelay = 3000;
            this.toolTip.InitialDelay = 500;
            this.toolTip.ReshowDelay = 500;
            // 
            // btnZoom
            // 
            resources.ApplyResources(this.btnZoom, "btnZoom");
            this.btnZoom.Image = global::ESRI.Solutions.RoadsAndHighways.UI.Properties.Resources.Zoom_To_Highlighted_16;
            this.btnZoom.Name = "btnZoom";
            this.btnZoom.TabStop = false;
            this.toolTip.SetToolTip(this.btnZoom, resources.GetString("btnZoom.ToolTip"));
            this.btnZoom.UseVisualStyleBackColor = true;
            this.btnZoom.Click += new System.EventHandler(this.btnZoom_Click);
            // 
            // btnCenter
            // 
            resources.ApplyResources(this.btnCenter, "btnCenter");
            this.btnCenter.Image = global::ESRI.Solutions.RoadsAndHighways.UI.Properties.Resources.Center_To_Highlighted_16;
            this.btnCenter.Name = "btnCenter";
            this.btnCenter.TabStop = false;
            this.toolTip.SetToolTip(this.btnCenter, resources.GetString("btnCenter.ToolTip"));
            this.btnCenter.UseVisualStyleBackColor = true;
            this.btnCenter.Click += new System.EventHandler(this.btnCenter_Click);
            // 
            // btnClear
            // 
            resources.ApplyResources(this.btnClear, "btnClear");
            this.btnClear.Image = global::ESRI.Solutions.RoadsAndHighways.UI.Properties.Resources.Clear_Highlights_16;
            this.btnClear.Name = "btnClear";
            this.btnClear.TabStop = false;
            this.toolTip.SetToolTip(this.btnClear, resources.GetString("btnClear.ToolTip"));
            this.btnClear.UseVisualStyleBackColor = true;
            this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
            // 
            // btnLockRouteTool
            // 
            resources.ApplyResources(this.btnLockRouteTool, "btnLockRouteTool");
            this.btnLockRouteTool.Image = global::ESRI.Solutions.RoadsAndHighways.UI.Properties.Resources.Lock_Route_Tool_16;
            this.btnLockRouteTool.Name = "btnLockRouteTool";
            this.btnLockRouteTool.TabStop = false;
            this.toolTip.SetToolTip(this.btnLockRouteTool, resources.GetString("btnLockRouteTool.ToolTip"));
            this.btnLockRouteTool.UseVisualStyleBackColor = true;
            this.btnLockRouteTool.Click += new System.EventHandler(this.btnLockRouteTool_Click);
            // 
            // btnLockSelectedRoutes
            // 
            resources.ApplyResources(this.btnLockSelectedRoutes, "btnLockSelectedRoutes");
            this.btnLockSelectedRoutes.Image = global::ESRI.Solutions.RoadsAndHighways.UI.Properties.Resources.Lock_Selected_Routes_16;
            this.btnLockSelectedRoutes.Name = "btnLockSelectedRoutes";
            this.btnLockSelectedRoutes.TabStop = false;
            this.toolTip.SetToolTip(this.btnLockSelectedRoutes, resources.GetString("btnLockSelectedRoutes.ToolTip"));
            this.btnLockSelectedRoutes.UseVisualStyleBackColor = true;
            this.btnLockSelectedRoutes.Click += new System.EventHandler(this.btnLockSelectedRoutes_Click);
            // 
            // btnUnlockHighlightedRoutes
            // 
            resources.ApplyResources(this.btnUnlockHighlightedRoutes, "btnUnlockHighlightedRoutes");
            this.btnUnlockHighlightedRoutes.Image = global::ESRI.Solutions.RoadsAndHighways.UI.Properties.Resources.Unlock_Highlited_Routes_16;
            this.btnUnlockHighlightedRoutes.Name = "btnUnlockHighlightedRoutes";
            this.btnUnlockHighlightedRoutes.TabStop = false;
            this.toolTip.SetToolTip(this.btnUnlockHighlightedRoutes, resources.GetString("btnUnlockHighlightedRoutes.ToolTip"));
            this.btnUnlockHighlightedRoutes.UseVisualStyleBackColor = true;
            this.btnUnlockHighlightedRoutes.Click += new System.EventHandler(this.btnUnlockHighlightedRoutes_Click);
            // 
            // btnUnlockRouteTool
            // 
            resources.ApplyResources(this.btnUnlockRouteTool, "btnUnlockRouteTool");
            this.btnUnlockRouteTool.Image = global::ESRI.Solutions.RoadsAndHighways.UI.Properties.Resources.Unlock_Route_Tool_16;
            this.btnUnlockRouteTool.Name = "btnUnlockRouteTool";
            this.btnUnlockRouteTool.TabStop = false;
            this.toolTip.SetToolTip(this.btnUnlockRouteTool, resources.GetString("btnUnlockRouteTool.ToolTip"));
            this.btnUnlockRouteTool.UseVisualStyleBackColor = true;
            this.btnUnlockRouteTool.Click += new System.EventHandler(this.btnUnlockRouteTool_Click);
            // 
            // btnUnlockSelectedRoutes
            // 
            resources.ApplyResources(this.btnUnlockSelectedRoutes, "btnUnlockSelectedRoutes");
            this.btnUnlockSelectedRoutes.Image = global::ESRI.Solutions.RoadsAndHighways.UI.Properties.Resources.Unlock_Selected_Routes_16;
            this.btnUnlockSelectedRoutes.Name = "btnUnlockSelectedRoutes";
            this.btnUnlockSelectedRoutes.TabStop = false;
            this.toolTip.SetToolTip(this.btnUnlockSelectedRoutes, resources.GetString("btnUnlockSelectedRoutes.ToolTip"));
            this.btnUnlockSelectedRoutes.UseVisualStyleBackColor = true;
            this.btnUnlockSelectedRoutes.Click += new System.EventHandler(this.btnUnlockSelectedRoutes_Click);
            // 
            // btnRefresh
            // 
            this.btnRefresh.Image = global::ESRI.Solutions.RoadsAndHighways.UI.Properties.Resources.Update_Lock_Information_16;
            resources.ApplyResources(this.btnRefresh, "btnRefresh");
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.TabStop = false;
            this.toolTip.SetToolTip(this.btnRefresh, resources.GetString("btnRefresh.ToolTip"));
            this.btnRefresh.UseVisualStyleBackColor = true;
            this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
            // 
            // btnHighlightAll
            // 
            this.btnHighlightAll.Image = global::ESRI.Solutions.RoadsAndHighways.UI.Properties.Resources.HighlightAll16;
            resources.ApplyResources(this.btnHighlightAll, "btnHighlightAll");
            this.btnHighlightAll.Name = "btnHighlightAll";
            this.btnHighlightAll.TabStop = false;
            this.toolTip.SetToolTip(this.btnHighlightAll, resources.GetString("btnHighlightAll.ToolTip"));
            this.btnHighlightAll.UseVisualStyleBackColor = true;
            this.btnHighlightAll.Click += new System.EventHandler(this.btnHighlightAll_Click);
            // 
            // btnLockCenterlineTool
            // 
            resources.ApplyResources(this.btnLockCenterlineTool, "btnLockCenterlineTool");
            this.btnLockCenterlineTool.Image = global::ESRI.Solutions.RoadsAndHighways.UI.Properties.Resources.Lock_Centerline_Tool_16;
            this.btnLockCenterlineTool.Name = "btnLockCenterlineTool";
            this.btnLockCenterlineTool.TabStop = false;
            this.toolTip.SetToolTip(this.btnLockCenterlineTool, resources.GetString("btnLockCenterlineTool.ToolTip"));
            this.btnLockCenterlineTool.UseVisualStyleBackColor = true;
            this.btnLockCenterlineTool.Click += new System.EventHandler(this.btnLockCenterlineTool_Click);
            // 
            // btnLockSelectedCenterlines
            // 
            resources.ApplyResources(this.btnLockSelectedCenterlines, "btnLockSelectedCenterlines");
            this.btnLockSelectedCenterlines.Image = global::ESRI.Solutions.RoadsAndHighways.UI.Properties.Resources.Lock_Selected_Centerlines_16;
            this.btnLockSelectedCenterlines.Name = "btnLockSelectedCenterlines";
            this.btnLockSelectedCenterlines.TabStop = false;
            this.toolTip.SetToolTip(this.btnLockSelectedCenterlines, resources.GetString("btnLockSelectedCenterlines.ToolTip"));
            this.btnLockSelectedCenterlines.UseVisualStyleBackColor = true;
            this.btnLockSelectedCenterlines.Click += new System.EventHandler(this.btnLockSelectedCenterlines_Click);
            // 
            // btnUnlockCenterlineTool
            // 
            resources.ApplyResources(this.btnUnlockCenterlineTool, "btnUnlockCenterlineTool");
            this.btnUnlockCenterlineTool.Image = global::ESRI.Solutions.RoadsAndHighways.UI.Properties.Resources.Unlock_Centerline_Tool_16;
            this.btnUnlockCenterlineTool.Name = "btnUnlockCenterlineTool";
            this.btnUnlockCenterlineTool.TabStop = false;
            this.toolTip.SetToolTip(this.btnUnlockCenterlineTool, resources.GetString("btnUnlockCenterlineTool.ToolTip"));
            this.btnUnlockCenterlineTool.UseVisualStyleBackColor = true;
            this.btnUnlockCenterlineTool.Click += new System.EventHandler(this.btnUnlockCenterlineTool_Click);
            // 
            // btnUnlockSelectedCenterlines
            // 
            resources.ApplyResources(this.btnUnlockSelectedCenterlines, "btnUnlockSelectedCenterlines");
            this.btnUnlockSelectedCenterlines.Image = global::ESRI.Solutions.RoadsAndHighways.UI.Properties.Resources.Unlock_Selected_Centerlines_16;
            this.btnUnlockSelectedCenterlines.Name = "btnUnlockSelectedCenterlines";
            this.btnUnlockSelectedCenterlines.TabStop = false;
            this.toolTip.SetToolTip(this.btnUnlockSelectedCenterlines, resources.GetString("btnUnlockSelectedCenterlines.ToolTip"));
            this.btnUnlockSelectedCenterlines.UseVisualStyleBackColor = true;
            this.btnUnlockSelectedCenterlines.Click += new System.EventHandler(this.btnUnlockSelectedCenterlines_Click);
            // 
            // btnTransferHighlightedLocks
            // 
            resources.ApplyResources(this.btnTransferHighlightedLocks, "btnTransferHighlightedLocks");
            this.btnTransferHighlightedLocks.Image = global::ESRI.Solutions.RoadsAndHighways.UI.Properties.Resources.TransferHighlightedLocks16;
            this.btnTransferHighlightedLocks.Name = "btnTransferHighlightedLocks";
            this.btnTransferHighlightedLocks.TabStop = false;
            this.toolTip.SetToolTip(this.btnTransferHighlightedLocks, resources.GetString("btnTransferHighlightedLocks.ToolTip"));
            this.btnTransferHighlightedLocks.UseVisualStyleBackColor = true;
            this.btnTransferHighlightedLocks.Click += new System.EventHandler(this.btnTransferHighlightedLocks_Click);
            // 
            // btnTransferAllLocks
            // 
            resources.ApplyResources(this.btnTransferAllLocks, "btnTransferAllLocks");
            this.btnTransferAllLocks.Image = global::ESRI.Solutions.RoadsAndHighways.UI.Properties.Resources.TransferAllLocks16;
            this.btnTransferAllLocks.Name = "btnTransferAllLocks";
            this.btnTransferAllLocks.TabStop = false;
            this.toolTip.SetToolTip(this.btnTransferAllLocks, resources.GetString("btnTransferAllLocks.ToolTip"));
            this.btnTransferAllLocks.UseVisualStyleBackColor = true;
            this.btnTransferAllLocks.Click += new System.EventHandler(this.btnTransferAllLocks_Click);
            // 
            // cboUser
            // 
            this.cboUser.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboUser.FormattingEnabled = true;
            resources.ApplyResources(this.cboUser, "cboUser");
            this.cboUser.Name = "cboUser";
            this.cboUser.SelectedIndexChanged += new System.EventHandler(this.cboUser_SelectedIndexChanged);
            // 
            // cboVersion
            // 
            this.cboVersion.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboVersion.FormattingEnabled = true;
            resources.ApplyResources(this.cboVersion, "cboVersion");
            this.cboVersion.Name = "cboVersion";
            this.cboVersion.SelectedIndexChanged += new System.EventHandler(this.cboVersion_SelectedIndexChanged);
            // 
            // lblVersion
            // 
            resources.ApplyResources(this.lblVersion, "lblVersion");
            this.lblVersion.ForeColor = System.Drawing.Color.Black;
            this.lblVersion.Name = "lblVersion";
            // 
            // cboEvent
            // 
            this.cboEvent.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboEvent.FormattingEnabled = true;
            resources.ApplyResources(this.cboEvent, "cboEvent");
            this.cboEvent.Name = "cboEvent";
            this.cboEvent.SelectedIndexChanged += new System.EventHandler(this.cboEvent_SelectedIndexChanged);
            // 
            // lblEvent
            // 
            resources.ApplyResources(this.lblEvent, "lblEvent");
            this.lblEvent.ForeColor = System.Drawing.Color.Black;
            this.lblEvent.Name = "lblEvent";
            // 
            // lblRoute
            // 
            resources.ApplyResources(this.lblRoute, "lblRoute");
            this.lblRoute.ForeColor = System.Drawing.Color.Black;
            this.lblRoute.Name = "lblRoute";
            // 
            // txtRoute
            // 
            resources.ApplyResources(this.txtRoute, "txtRoute");
            this.txtRoute.Name = "txtRoute";
            this.txtRoute.TextChanged += new System.EventHandler(this.txtRoute_TextChanged);
            this.txtRoute.KeyUp += new System.Windows.Forms.KeyEventHandler(this.txtRoute_KeyUp);
            this.txtRoute.Validating += new System.ComponentModel.CancelEventHandler(this.txtRoute_Validating);
            // 
            // cmsMenu
            // 
            this.cmsMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuZoom,
            this.menuCenter,
            this.menuUnlock});
            this.cmsMenu.Name = "cmStrip";
            resources.ApplyResources(this.cmsMenu, "cmsMenu");
            // 
            // menuZoom
            // 
            this.menuZoom.Image = global::ESRI.Solutions.RoadsAndHighways.UI.Properties.Resources.Zoom_To_Highlighted_16;
            this.menuZoom.Name = "menuZoom";
            resources.ApplyResources(this.menuZoom, "menuZoom");
            this.menuZoom.Click += new System.EventHandler(this.menuZoom_Click);
            // 
            // menuCenter
            // 
            this.menuCenter.Image = global::ESRI.Solutions.RoadsAndHighways.UI.Properties.Resources.Center_To_Highlighted_16;
            this.menuCenter.Name = "menuCenter";
            resources.ApplyResources(this.menuCenter, "menuCenter");
            this.menuCenter.Click += new System.EventHandler(this.menuCenter_Click);
            // 
            // menuUnlock
            // 
            this.menuUnlock.Image = global::ESRI.Solutions.RoadsAndHighways.UI.Properties.Resources.Unlock_Highlited_Routes_16;
            this.menuUnlock.Name = "menuUnlock";
            resources.ApplyResources(this.menuUnlock, "menuUnlock");
            this.menuUnlock.Click += new System.EventHandler(this.menuUnlock_Click);
            // 
            // cboLrs
            // 
            resources.ApplyResources(this.cboLrs, "cboLrs");
            this.cboLrs.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboLrs.FormattingEnabled = true;
            this.cboLrs.Name = "cboLrs";
            this.cboLrs.SelectedIndexChanged += new System.EventHandler(this.cboLrs_SelectedIndexChanged);
            // 
            // lblLrs
            // 
            resources.ApplyResources(this.lblLrs, "lblLrs");
            this.lblLrs.ForeColor = System.Drawing.Color.Black;
            this.lblLrs.Name = "lblLrs";
            // 
            // stripStatus
            // 
            this.stripStatus.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.statusLabel,
            this.tsProgressBar});
            resources.ApplyResources(this.stripStatus, "stripStatus");
            this.stripStatus.Name = "stripStatus";
            // 
            // statusLabel
            // 
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Padding = new System.Windows.Forms.Padding(6, 0, 0, 0);
            resources.ApplyResources(this.statusLabel, "statusLabel");
            // 
            // tsProgressBar
            // 
            this.tsProgressBar.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.tsProgressBar.Name = "tsProgressBar";
            resources.ApplyResources(this.tsProgressBar, "tsProgressBar");
            this.tsProgressBar.Step = 1;
            // 
            // grpSeparator1
            // 
            resources.ApplyResources(this.grpSeparator1, "grpSeparator1");
            this.grpSeparator1.Name = "grpSeparator1";
            this.grpSeparator1.TabStop = false;
            // 
            // grpSeparator2
            // 
            resources.ApplyResources(this.grpSeparator2, "grpSeparator2");
            this.grpSeparator2.Name = "grpSeparator2";
            this.grpSeparator2.TabStop = false;
            // 
            // grpSeparator3
            // 
            resources.ApplyResources(this.grpSeparator3, "grpSeparator3");
            this.grpSeparator3.Name = "grpSeparator3";
            this.grpSeparator3.TabStop = false;
            // 
            // ViewRouteLocksForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.grpSeparator3);
            this.Controls.Add(this.grpSeparator2);
            this.Controls.Add(this.grpSeparator1);
            this.Controls.Add(this.btnTransferAllLocks);
            this.Controls.Add(this.btnTransferHighlightedLocks);
            this.Controls.Add(this.btnUnlockSelectedCenterlines);
            this.Controls.Add(this.btnUnlockCenterlineTool);
            this.Controls.Add(this.btnLockSelectedCenterlines);
            this.Controls.Add(this.btnLockCenterlineTool);
            this.Controls.Add(this.btnHighlightAll);
            this.Controls.Add(this.stripStatus);
            this.Controls.Add(this.cboLrs);
            this.Controls.Add(this.lblLrs);
            this.Controls.Add(this.btnRefresh);
            this.Controls.Add(this.btnUnlockSelectedRoutes);
            this.Controls.Add(this.btnUnlockRouteTool);
            this.Controls.Add(this.btnUnlockHighlightedRoutes);
            this.Controls.Add(this.btnLockSelectedRoutes);
            this.Controls.Add(this.btnLockRouteTool);
            this.Controls.Add(this.btnClear);
            this.Controls.Add(this.btnCenter);
            this.Controls.Add(this.btnZoom);
            this.Controls.Add(this.lblRoute);
            this.Controls.Add(this.txtRoute);
            this.Controls.Add(this.cboEvent);
            this.Controls.Add(this.lblEvent);
            this.Controls.Add(this.cboVersion);
            this.Controls.Add(this.lblVersion);
            this.Controls.Add(this.cboUser);
            this.Controls.Add(this.lblUser);
            this.Controls.Add(this.dgvRouteLocks);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "ViewRouteLocksForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.ViewRouteLocksForm_FormClosed);
            this.Load += new System.EventHandler(this.ViewRouteLocksForm_Load);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ViewRouteLocksForm_MouseMove);
            ((System.ComponentModel.ISupportInitialize)(this.dgvRouteLocks)).EndInit();
            this.cmsMenu.ResumeLayout(false);
            this.stripStatus.ResumeLayout(false);
            this.stripStatus.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label lblUser;
        private System.Windows.Forms.DataGridView dgvRouteLocks;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.TextBox txtRoute;
        private System.Windows.Forms.Label lblRoute;
        private System.Windows.Forms.ComboBox cboEvent;
        private System.Windows.Forms.Label lblEvent;
        private System.Windows.Forms.ComboBox cboVersion;
        private System.Windows.Forms.Label lblVersion;
        private System.Windows.Forms.ComboBox cboUser;
        private System.Windows.Forms.Button btnZoom;
        private System.Windows.Forms.Button btnRefresh;
        private System.Windows.Forms.Button btnUnlockSelectedRoutes;
        private System.Windows.Forms.Button btnUnlockRouteTool;
        private System.Windows.Forms.Button btnUnlockHighlightedRoutes;
        private System.Windows.Forms.Button btnLockSelectedRoutes;
        private System.Windows.Forms.Button btnLockRouteTool;
        private System.Windows.Forms.Button btnClear;
        private System.Windows.Forms.Button btnCenter;
        private System.Windows.Forms.ContextMenuStrip cmsMenu;
        private System.Windows.Forms.ToolStripMenuItem menuZoom;
        private System.Windows.Forms.ToolStripMenuItem menuCenter;
        private System.Windows.Forms.ToolStripMenuItem menuUnlock;
        private System.Windows.Forms.DataGridViewTextBoxColumn Network;
        private System.Windows.Forms.DataGridViewTextBoxColumn RouteId;
        private System.Windows.Forms.DataGridViewTextBoxColumn Event;
        private System.Windows.Forms.DataGridViewTextBoxColumn User;
        private System.Windows.Forms.DataGridViewTextBoxColumn Date;
        private System.Windows.Forms.DataGridViewTextBoxColumn Version;
        private System.Windows.Forms.DataGridViewTextBoxColumn ObjectId;
        private System.Windows.Forms.DataGridViewTextBoxColumn Lrs;
        private System.Windows.Forms.ComboBox cboLrs;
        private System.Windows.Forms.Label lblLrs;
        private System.Windows.Forms.StatusStrip stripStatus;
        private System.Windows.Forms.ToolStripStatusLabel statusLabel;
        private System.Windows.Forms.Button btnHighlightAll;
        private System.Windows.Forms.Button btnLockCenterlineTool;
        private System.Windows.Forms.Button btnLockSelectedCenterlines;
        private System.Windows.Forms.Button btnUnlockCenterlineTool;
        private System.Windows.Forms.Button btnUnlockSelectedCenterlines;
        private System.Windows.Forms.ToolStripProgressBar tsProgressBar;
        private System.Windows.Forms.Button btnTransferHighlightedLocks;
        private System.Windows.Forms.Button btnTransferAllLocks;
        private System.Windows.Forms.GroupBox grpSeparator1;
        private System.Windows.Forms.GroupBox grpSeparator2;
        private System.Windows.Forms.GroupBox grpSeparator3;
    }
}
