using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Framework;
using ESRI.Solutions.AdvancedLRS.UI.Properties;
using ESRI.Solutions.AdvancedLRS.UI.Utils;

namespace ESRI.Solutions.AdvancedLRS.UI
{
    /// <summary>
    /// Options of the identify route locations window: whether measures are also identified by
    /// reference offset, from which point layer of the map, and with which where clause on it.
    /// </summary>
    public partial class IdentifyMeasuresOptionsForm : Form
    {
        private IFeatureLayer _referenceOffsetFeatureLayer;
        private List<IGeoFeatureLayer> _featureLayersInMap = new List<IGeoFeatureLayer>();

        /// <param name="application">Unused; the identify route locations window passes its hook.</param>
        public IdentifyMeasuresOptionsForm(IApplication application)
        {
            InitializeComponent();
            GlobalizationHelper.SetRightToLeft(this);
        }

        /// <summary>Whether measures are identified by reference offset.</summary>
        public bool ReferenceOffsetVisible
        {
            get { return chkReferenceOffsetVisible.Checked; }
            set { chkReferenceOffsetVisible.Checked = value; }
        }

        /// <summary>The point layer reference offsets are identified from.</summary>
        public IFeatureLayer ReferenceOffsetFeatureLayer
        {
            get { return _referenceOffsetFeatureLayer; }
            set
            {
                _referenceOffsetFeatureLayer = value;
                SelectLayer();
            }
        }

        /// <summary>Where clause on the reference offset point layer.</summary>
        public string WhereClause
        {
            get { return txtWhereClause.Text; }
            set { txtWhereClause.Text = value ?? string.Empty; }
        }

        /// <summary>The point layers of the map the reference offset layer is chosen from.</summary>
        public List<IGeoFeatureLayer> FeatureLayersInMap
        {
            get { return _featureLayersInMap; }
            set
            {
                _featureLayersInMap = value ?? new List<IGeoFeatureLayer>();
                cboReferenceOffsetLayer.Items.Clear();
                foreach (var layer in _featureLayersInMap)
                {
                    cboReferenceOffsetLayer.Items.Add(new LayerItem(layer));
                }
                SelectLayer();
            }
        }

        private void SelectLayer()
        {
            cboReferenceOffsetLayer.SelectedIndex = -1;
            for (int i = 0; i < cboReferenceOffsetLayer.Items.Count; i++)
            {
                if (((LayerItem)cboReferenceOffsetLayer.Items[i]).Layer == _referenceOffsetFeatureLayer)
                {
                    cboReferenceOffsetLayer.SelectedIndex = i;
                    break;
                }
            }
            UpdateEnabled();
        }

        private void chkReferenceOffsetVisible_CheckedChanged(object sender, EventArgs e)
        {
            UpdateEnabled();
        }

        private void UpdateEnabled()
        {
            cboReferenceOffsetLayer.Enabled = chkReferenceOffsetVisible.Checked;
            txtWhereClause.Enabled = chkReferenceOffsetVisible.Checked;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            var selected = cboReferenceOffsetLayer.SelectedItem as LayerItem;
            // Identifying by reference offset needs a point layer to identify from.
            if (chkReferenceOffsetVisible.Checked && selected == null)
            {
                MessageBox.Show(this, Resources.OffsetPointFCNotValid, Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if (selected != null)
                _referenceOffsetFeatureLayer = selected.Layer;

            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>A layer of the combo box, shown by its name.</summary>
        private class LayerItem
        {
            public LayerItem(IGeoFeatureLayer layer)
            {
                Layer = layer;
            }

            public IGeoFeatureLayer Layer { get; private set; }

            public override string ToString()
            {
                return Layer.Name;
            }
        }
    }
}
