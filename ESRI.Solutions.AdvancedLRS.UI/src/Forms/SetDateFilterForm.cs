/*
 * Lets the user choose how a list of LRS layers is filtered by date: by the current date, by a
 * fixed date, with no filter, or with each layer's custom definition left as it is. The
 * constructor reads each event layer's applied filter back, lists the layer name and filter in the
 * details list, and checks the radio button that matches the dateFilter it is given. The OK
 * handler then clears the definition expressions, or passes each layer and the chosen date to
 * setTVD, which rebuilds route event layers and applies the filter. The Details button shows or
 * hides the layer list and resizes the form to match.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Location;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI.Extension;
using ESRI.Solutions.AdvancedLRS.UI.Properties;
using ESRI.Solutions.AdvancedLRS.UI.Utils;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.ArcGIS.Carto;
using ESRI.Solutions.AdvancedLRS.UI.ExtensionMethods;

namespace ESRI.Solutions.AdvancedLRS.UI.Forms
{
    /// <summary>
    /// Dialog that sets the date filter on the LRS layers it is given: the current date, a fixed
    /// date, no filter, or the layers' own custom definition left in place.
    /// </summary>
    public class SetDateFilterForm : Form
    {
        /// <summary>
        /// Set once by the public constructor and read again by the OK handler, so the same list is
        /// both displayed and changed.
        /// </summary>
        private readonly List<LrsFeatureLayer> _lrsLayers;
        /// <summary>
        /// Starts false in the constructor and is flipped on each Details click, so it always
        /// matches lvLayerDetails.Visible.
        /// </summary>
        private bool _detailsVisible;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ListView lvLayerDetails;
        private System.Windows.Forms.ColumnHeader colLayerName;
        private System.Windows.Forms.ColumnHeader colTVD;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.RadioButton radConcreteDate;
        private System.Windows.Forms.RadioButton radUseNow;
        private System.Windows.Forms.DateTimePicker dtpCurrentDate;
        private System.Windows.Forms.RadioButton radCustom;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label lblTitle;
        private System.Windows.Forms.Button btnDetails;
        private System.Windows.Forms.GroupBox gbDateFilter;
        private System.Windows.Forms.RadioButton rbClearFilter;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel3;

        #region constructors
        /// <summary>
        /// Builds no controls and leaves _lrsLayers null, so only the public constructor gives a
        /// usable dialog.
        /// </summary>
        private SetDateFilterForm()
        { }

        /// <summary>
        /// dateFilter selects the radio button that starts checked, and lrsLayers may be empty.
        /// </summary>
        public SetDateFilterForm(List<LrsFeatureLayer> lrsLayers, DateTime? dateFilter)
        {
            InitializeComponent();

            radUseNow.SetSize();
            rbClearFilter.SetSize();
            radCustom.SetSize();
            radConcreteDate.SetSize();

            dtpCurrentDate.CustomFormat = GlobalizationHelper.GetCustomFormat();

            GlobalizationHelper.SetRightToLeft(this);

            _detailsVisible = false;

            _lrsLayers = lrsLayers;
            // An empty list returns before the radios are set from dateFilter, so Use Now stays
            // checked as the designer sets it.
            if (_lrsLayers.IsEmpty()) return;
            // add layer details (layer name, current TVD setting) to ListView
          
            for (int i = 0; i < _lrsLayers.Count; i++)
            {
                var layer = _lrsLayers[i];

                //Skip spatial layers and business theme layers.
                if (layer.EntityType != LrsEntityType.SpatialLayer && layer.EntityType != LrsEntityType.BusinessThemeLayer)
                {
                    // Reads each layer's applied filter back so TemporalDate and the listed value
                    // match what is applied now.
                    layer.TemporalDate = HelperMethods.GetDateFilter(layer);

                    DateTime? tvd = layer.TemporalDate;
                    // The row text is the map layer's name, and the single subitem added below
                    // fills the filter column.
                    System.Windows.Forms.ListViewItem item = new System.Windows.Forms.ListViewItem(layer.FeatureLayer.Name);
                    // A null or MinValue date means no date filter. A non-empty definition
                    // expression is then listed as a custom filter.
                    if (tvd == null || tvd == DateTime.MinValue)
                    {
                        if (String.IsNullOrEmpty((layer.FeatureLayer as ESRI.ArcGIS.Carto.IFeatureLayerDefinition).DefinitionExpression))
                        {
                            item.SubItems.Add(Resources.SetDateFilter_NoFilter);
                        }
                        else
                        {
                            item.SubItems.Add(Resources.CustomDefinitionFilter);
                        }                        
                    }
                    else if (tvd != null && tvd != DateTime.MinValue)
                        item.SubItems.Add(tvd.ToString());
                    else
                        item.SubItems.Add(Resources.CurrentSystemDate);
                    // Rows are added only for layers that pass the entity-type check, so the list
                    // can have fewer rows than _lrsLayers.
                    lvLayerDetails.Items.Add(item);
                }
            }

            // DateTime.MinValue marks a custom definition filter, any other value a fixed date,
            // and null the current date.
            if (dateFilter == DateTime.MinValue)
            {
                // The picker stays disabled here because only radConcreteDate's handler enables
                // it.
                radCustom.Checked = true;
            }
            else if (dateFilter.HasValue)
            {
                // Checking the radio raises radConcreteDate_CheckedChanged first, which enables
                // the picker. The value on the next line is set after that handler, so a date of
                // today at 14:35 keeps its time.
                radConcreteDate.Checked = true;
                dtpCurrentDate.Value = dateFilter.Value;
            }
            else              
                radUseNow.Checked = true;
            
        }
        #endregion ctor

        #region Event handlers

        private void radConcreteDate_CheckedChanged(object sender, EventArgs e)
        {
            // Runs on both check and uncheck, so the picker can be edited only while the
            // fixed-date choice is checked.
            dtpCurrentDate.Enabled = radConcreteDate.Checked;
            // When the picker shows today, its time part is dropped: 14:35 today becomes 00:00
            // today.
            if (dtpCurrentDate.Enabled && dtpCurrentDate.Value.Date.Equals(DateTime.Now.Date))
                dtpCurrentDate.Value = DateTime.Now.Date;
        }

        /// <summary>
        /// Each branch ends in Close(). Since the button's DialogResult is OK, the caller sees OK
        /// even when nothing was changed.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            //Nothing to do, so return.
            if (_lrsLayers.IsEmpty() || radCustom.Checked)
            {
                // With the custom choice, the layers' definition expressions and dates are not
                // touched.
                Close();
                return;
            }

            // Clearing only empties the definition expression and the date on event layers. Their
            // data source is not rebuilt.
            if(rbClearFilter.Checked) {
                // Spatial and business theme layers are skipped here, as they are in the
                // constructor's listing.
                _lrsLayers.ForEach(obj =>
                {
                    if (obj.EntityType != Core.LrsEntityType.SpatialLayer &&
                        obj.EntityType != Core.LrsEntityType.BusinessThemeLayer)
                    {
                        (obj.FeatureLayer as IFeatureLayerDefinition).DefinitionExpression = "";
                        obj.TemporalDate = null;
                    }
                });

                Close();
                return;
            }

            // A null date stands for the current-date choice and is passed to each layer as is.
            var selectedDate = radConcreteDate.Checked ? (DateTime?)dtpCurrentDate.Value.Round() : null;
            // Every layer is passed to setTVD, business theme layers included. setTVD skips only
            // spatial layers.
            _lrsLayers.ForEach(obj =>
            {
                setTVD(obj, selectedDate);
                // This runs even when setTVD returned early because the workspace is being edited.
                // The layer's recorded date can then differ from the filter that is applied.
                obj.TemporalDate = selectedDate;
            });


            Close();
        }

        /// <summary>
        /// Rebuilds a route event layer over the event feature class for the given date, then
        /// records the filter. Spatial layers are skipped. A layer whose workspace is being edited
        /// is left untouched, its filter included.
        /// </summary>
        private void setTVD(LrsFeatureLayer lrsLayer, DateTime? tvd)
        {
            // Neither the rebuild nor HelperMethods.SetDateFilter runs for spatial layers.
            if (lrsLayer.EntityType == Core.LrsEntityType.SpatialLayer)
                return;

            if (lrsLayer.FeatureLayer.FeatureClass is IRouteEventSource) {

                // A workspace that does not implement IWorkspaceEdit gives null here, and the
                // layer is rebuilt without an edit check.
                IWorkspaceEdit edit = (lrsLayer.FeatureLayer.FeatureClass as IDataset).Workspace as IWorkspaceEdit;
                if (edit != null && edit.IsBeingEdited())
                    return;

                // The selection is read before the data source is swapped so the same OIDs can be
                // selected again on the rebuilt layer.
                int[] oids = getSelectedOIDs(lrsLayer.FeatureLayer as IFeatureSelection);
                var route = (lrsLayer.FeatureLayer.FeatureClass as IRouteEventSource).RouteLocator.RouteFeatureClass;
                // Builds the event feature class for the same tvd that is recorded on the layer
                // afterwards. A null tvd is passed on unchanged.
                IFeatureClass historicEventFC = DynamicFeatureClass.GetEventFeatureClass(lrsLayer.Lrs, lrsLayer.Network, lrsLayer.EventTable, lrsLayer.EventTable.Name, tvd, null, null);
                // Data layers are disconnected and reconnected by name. Other layers get the
                // feature class assigned directly.
                if (lrsLayer.FeatureLayer as IDataLayer2 != null)
                {
                    IDataLayer2 dataLayer = lrsLayer.FeatureLayer as IDataLayer2;
                    // The layer is disconnected before its DataSourceName is replaced, then
                    // connected to the new class's full name.
                    dataLayer.Disconnect();
                    dataLayer.DataSourceName = (historicEventFC as IDataset).FullName;
                    dataLayer.Connect((historicEventFC as IDataset).FullName);
                }
                else
                    lrsLayer.FeatureLayer.FeatureClass = historicEventFC;

                
                // AddList takes a reference to the first element, so an empty array must not reach
                // it.
                if (oids.Length > 0)
                {
                    (lrsLayer.FeatureLayer as IFeatureSelection).SelectionSet.AddList(oids.Length, ref oids[0]);
                    (lrsLayer.FeatureLayer as IFeatureSelection).SelectionChanged();
                }
            }
            // Also runs for layers whose feature class is not a route event source, so those get
            // only the filter and no rebuild.
            HelperMethods.SetDateFilter(lrsLayer, tvd);
        }

        /// <summary>
        /// Returns the selected OIDs, or an empty array when there is no selection or selection
        /// set.
        /// </summary>
        private static int[] getSelectedOIDs(IFeatureSelection originalSelection)
        {
            // A layer that does not implement IFeatureSelection arrives here as null and yields an
            // empty array.
            if (originalSelection == null || originalSelection.SelectionSet == null) return new int[0];

            // The array is sized from Count, and the loop below fills it in enumeration order.
            int[] oids = new int[originalSelection.SelectionSet.Count];
            if (originalSelection.SelectionSet.Count > 0)
            {
                var newSelection = originalSelection.SelectionSet.IDs;
                // Reset places the enumerator before the first ID, so the first NextId call
                // returns the first selected OID.
                newSelection.Reset();
                int oid;
                int i = 0;
                // NextId returns -1 once the IDs are used up, which ends the loop.
                while ((oid = newSelection.NextId()) > -1)
                {
                    oids[i] = oid;
                    i++;
                }
            }
            return oids;
        }

        /// <summary>
        /// Showing the list gives its row the 100% share. Hiding it gives that share back to the
        /// button row and shrinks the form by the list height plus 6: a 150-pixel list takes 156
        /// pixels off.
        /// </summary>
        private void btnDetails_Click(object sender, EventArgs e)
        {
            _detailsVisible = !_detailsVisible;
            lvLayerDetails.Visible = _detailsVisible;

            if (_detailsVisible)
            {
                // Row 1 holds the Details button and the OK/Cancel panel, and row 2 holds the
                // list. Here the list row takes the free space.
                tableLayoutPanel3.RowStyles[1].SizeType = System.Windows.Forms.SizeType.AutoSize;
                tableLayoutPanel3.RowStyles[2].SizeType = System.Windows.Forms.SizeType.Percent;
                tableLayoutPanel3.RowStyles[2].Height = 100;
            }
            else
            {
                // The button row takes the free space again, and the list row collapses to its
                // hidden content.
                tableLayoutPanel3.RowStyles[1].SizeType = System.Windows.Forms.SizeType.Percent;
                tableLayoutPanel3.RowStyles[1].Height = 100;

                tableLayoutPanel3.RowStyles[2].SizeType = System.Windows.Forms.SizeType.AutoSize;

                // Only this branch changes Height. Showing the list relies on the layout rows and
                // does not grow the form.
                this.Height -= lvLayerDetails.Height + 6;
                
            }
        }

        #endregion

        /// <summary>
        /// Disposes the designer's component container, if one was created, before the base Form
        /// cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Text, sizes and positions come from the form's resources. All radio buttons sit in
        /// tableLayoutPanel2 (title, Use Now, fixed date, picker, Clear, Custom in rows 0 to 5), so
        /// checking one unchecks the others.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SetDateFilterForm));
            this.lvLayerDetails = new System.Windows.Forms.ListView();
            this.colLayerName = new System.Windows.Forms.ColumnHeader();
            this.colTVD = new System.Windows.Forms.ColumnHeader();
            this.buttonOK = new System.Windows.Forms.Button();
            this.radConcreteDate = new System.Windows.Forms.RadioButton();
            this.radUseNow = new System.Windows.Forms.RadioButton();
            this.dtpCurrentDate = new System.Windows.Forms.DateTimePicker();
            this.radCustom = new System.Windows.Forms.RadioButton();
            this.btnCancel = new System.Windows.Forms.Button();
            this.lblTitle = new System.Windows.Forms.Label();
            this.btnDetails = new System.Windows.Forms.Button();
            this.gbDateFilter = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.rbClearFilter = new System.Windows.Forms.RadioButton();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            this.gbDateFilter.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // lvLayerDetails
            // 
            resources.ApplyResources(this.lvLayerDetails, "lvLayerDetails");
            this.lvLayerDetails.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colLayerName,
            this.colTVD});
            this.tableLayoutPanel3.SetColumnSpan(this.lvLayerDetails, 2);
            this.lvLayerDetails.FullRowSelect = true;
            this.lvLayerDetails.GridLines = true;
            this.lvLayerDetails.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.lvLayerDetails.Name = "lvLayerDetails";
            this.lvLayerDetails.UseCompatibleStateImageBehavior = false;
            this.lvLayerDetails.View = System.Windows.Forms.View.Details;
            // 
            // colLayerName
            // 
            resources.ApplyResources(this.colLayerName, "colLayerName");
            // 
            // colTVD
            // 
            resources.ApplyResources(this.colTVD, "colTVD");
            // 
            // buttonOK
            // 
            resources.ApplyResources(this.buttonOK, "buttonOK");
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // radConcreteDate
            // 
            resources.ApplyResources(this.radConcreteDate, "radConcreteDate");
            this.radConcreteDate.Name = "radConcreteDate";
            this.radConcreteDate.TabStop = true;
            this.radConcreteDate.UseVisualStyleBackColor = true;
            this.radConcreteDate.CheckedChanged += new System.EventHandler(this.radConcreteDate_CheckedChanged);
            // 
            // radUseNow
            // 
            resources.ApplyResources(this.radUseNow, "radUseNow");
            this.radUseNow.Checked = true;
            this.radUseNow.Name = "radUseNow";
            this.radUseNow.TabStop = true;
            this.radUseNow.UseVisualStyleBackColor = true;
            // 
            // dtpCurrentDate
            // 
            resources.ApplyResources(this.dtpCurrentDate, "dtpCurrentDate");
            this.dtpCurrentDate.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpCurrentDate.Name = "dtpCurrentDate";
            // 
            // radCustom
            // 
            resources.ApplyResources(this.radCustom, "radCustom");
            this.radCustom.Name = "radCustom";
            this.radCustom.TabStop = true;
            this.radCustom.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // lblTitle
            // 
            resources.ApplyResources(this.lblTitle, "lblTitle");
            this.lblTitle.Name = "lblTitle";
            // 
            // btnDetails
            // 
            resources.ApplyResources(this.btnDetails, "btnDetails");
            this.btnDetails.Name = "btnDetails";
            this.btnDetails.UseVisualStyleBackColor = true;
            this.btnDetails.Click += new System.EventHandler(this.btnDetails_Click);
            // 
            // gbDateFilter
            // 
            this.tableLayoutPanel3.SetColumnSpan(this.gbDateFilter, 2);
            this.gbDateFilter.Controls.Add(this.tableLayoutPanel2);
            resources.ApplyResources(this.gbDateFilter, "gbDateFilter");
            this.gbDateFilter.Name = "gbDateFilter";
            this.gbDateFilter.TabStop = false;
            // 
            // tableLayoutPanel2
            // 
            resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
            this.tableLayoutPanel2.Controls.Add(this.lblTitle, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.rbClearFilter, 0, 4);
            this.tableLayoutPanel2.Controls.Add(this.radUseNow, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.radConcreteDate, 0, 2);
            this.tableLayoutPanel2.Controls.Add(this.radCustom, 0, 5);
            this.tableLayoutPanel2.Controls.Add(this.dtpCurrentDate, 0, 3);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            // 
            // rbClearFilter
            // 
            resources.ApplyResources(this.rbClearFilter, "rbClearFilter");
            this.rbClearFilter.Name = "rbClearFilter";
            this.rbClearFilter.TabStop = true;
            this.rbClearFilter.UseVisualStyleBackColor = true;
            // 
            // flowLayoutPanel1
            // 
            resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
            this.flowLayoutPanel1.Controls.Add(this.buttonOK);
            this.flowLayoutPanel1.Controls.Add(this.btnCancel);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel3, 0, 1);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // tableLayoutPanel3
            // 
            resources.ApplyResources(this.tableLayoutPanel3, "tableLayoutPanel3");
            this.tableLayoutPanel3.Controls.Add(this.gbDateFilter, 0, 0);
            this.tableLayoutPanel3.Controls.Add(this.btnDetails, 0, 1);
            this.tableLayoutPanel3.Controls.Add(this.lvLayerDetails, 0, 2);
            this.tableLayoutPanel3.Controls.Add(this.flowLayoutPanel1, 1, 1);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            // 
            // SetDateFilterForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SetDateFilterForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.gbDateFilter.ResumeLayout(false);
            this.gbDateFilter.PerformLayout();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.tableLayoutPanel3.ResumeLayout(false);
            this.tableLayoutPanel3.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
