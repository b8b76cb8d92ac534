/*
 * Works as a fixed-size toggle button for a tool. It keeps two flags: whether the tool is active
 * and whether the mouse is over it. From those flags it chooses a fill color and a border color.
 * Mouse enter, mouse leave and the IsActive setter each update a flag, then recompute BackColor
 * through UpdateBackColor, then invalidate so that OnPaint redraws the border. The border colors
 * can be set from outside, but the three fill colors are fixed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ESRI.Solutions.RoadsAndHighways.UI.Controls
{
    internal sealed class ToolButton : Label
    {
        #region Fields

        /// <summary>
        /// Fill colors: the first is for active without hover, the second for hover on an inactive
        /// tool, and the third is the strongest, for an active tool under the mouse.
        /// </summary>
        private static readonly Color _toolColorActive = Color.FromArgb(228, 238, 248);
        private static readonly Color _toolColorHover = Color.FromArgb(192, 221, 252);
        private static readonly Color _toolColorActiveHover = Color.FromArgb(153, 204, 255);

        private bool _isActive;
        private bool _isMouseInsideControl;
        /// <summary>
        /// Used both while active and while hovered, as chosen in OnPaint.
        /// </summary>
        private Color _activeBorderColor = Color.FromArgb(51, 153, 255);
        private Color _inactiveBorderColor = SystemColors.ActiveBorder;

        #endregion

        #region Constructors

        public ToolButton()
        {
            // Set some default properties
            AutoSize = false;
            // AutoSize is switched off first, so the 22x22 size is kept instead of being
            // recomputed from the label's text.
            Height = 22;
            Width = 22;
        }

        #endregion

        #region Properties

        [Browsable(true)]
        [Category("Appearance"), DefaultValue(typeof(Color), "ActiveBorder"),
        Description("The border color of the tool when the tool is inactive")]
        public Color InactiveBorderColor
        {
            get { return _inactiveBorderColor; }
            set
            {
                _inactiveBorderColor = value;
                Invalidate();
            }
        }

        [Browsable(true)]
        [Category("Appearance"), DefaultValue(typeof(Color), "51, 153, 255"),
        Description("The border color of the tool when the tool is active")]
        public Color ActiveBorderColor
        {
            get { return _activeBorderColor; }
            set
            {
                _activeBorderColor = value;
                Invalidate();
            }
        }

        public bool IsActive
        {
            get
            {
                return _isActive;
            }
            set
            {
                // Setting the same value again does nothing, so there is no needless color change
                // or repaint.
                if (_isActive != value)
                {
                    _isActive = value;
                    UpdateBackColor();
                    Invalidate();
                }
            }
        }

        #endregion

        #region Methods

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // The active border also shows when the mouse is over an inactive tool, so hovering
            // looks like activation at the edges.
            if (IsActive || _isMouseInsideControl)
                ControlPaint.DrawBorder(e.Graphics, DisplayRectangle, _activeBorderColor, ButtonBorderStyle.Solid);
            else
                ControlPaint.DrawBorder(e.Graphics, DisplayRectangle, _inactiveBorderColor, ButtonBorderStyle.Solid);
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            _isMouseInsideControl = true;
            UpdateBackColor();
            Invalidate();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            _isMouseInsideControl = false;
            UpdateBackColor();
            Invalidate();
        }

        private void UpdateBackColor()
        {
            // Four cases: hovered and active gives the active-hover fill, hovered only gives the
            // hover fill, active only gives the active fill, and neither gives the parent's
            // background so the control blends in. Parent is read only in that last case, so it
            // must be set before the mouse leaves or IsActive changes while the mouse is outside.
            if (_isMouseInsideControl)
                BackColor = _isActive ? _toolColorActiveHover : _toolColorHover;  // Active hover type : regular hover type
            else
                BackColor = (_isActive ? _toolColorActive : Parent.BackColor);
        }

        #endregion

        #region Component Designer generated code

        private void InitializeComponent()
        {
            SuspendLayout();
            ResumeLayout(false);
        }

        #endregion
    }
}
