using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ESRI.Solutions.AdvancedLRS.UI.Wizard
{
    /// <summary>
    /// Banner at the top of a wizard page: a bold title, a description below it and an image on
    /// the right.
    /// </summary>
    public class Header : UserControl
    {
        private readonly Label _lblTitle = new Label();
        private readonly Label _lblDescription = new Label();
        private readonly PictureBox _picture = new PictureBox();

        public Header()
        {
            SuspendLayout();
            BackColor = SystemColors.Control;
            Dock = DockStyle.Top;
            Height = 64;

            _picture.Dock = DockStyle.Right;
            _picture.Width = 64;
            _picture.SizeMode = PictureBoxSizeMode.CenterImage;

            _lblTitle.Location = new Point(8, 8);
            _lblTitle.AutoSize = true;
            _lblTitle.Font = new Font(Font, FontStyle.Bold);

            _lblDescription.Location = new Point(24, 28);
            _lblDescription.AutoSize = true;

            Controls.Add(_lblDescription);
            Controls.Add(_lblTitle);
            Controls.Add(_picture);
            ResumeLayout(false);
        }

        [Category("Appearance")]
        public string Title
        {
            get { return _lblTitle.Text; }
            set { _lblTitle.Text = value; }
        }

        [Category("Appearance")]
        public string Description
        {
            get { return _lblDescription.Text; }
            set { _lblDescription.Text = value; }
        }

        [Category("Appearance")]
        public Image Image
        {
            get { return _picture.Image; }
            set { _picture.Image = value; }
        }

        /// <summary>
        /// Wraps a long title within the room left of the image.
        /// </summary>
        public void ResizeTitle()
        {
            FitLabel(_lblTitle);
        }

        /// <summary>
        /// Wraps a long description within the room left of the image.
        /// </summary>
        public void ResizeDescription()
        {
            FitLabel(_lblDescription);
        }

        private void FitLabel(Label label)
        {
            int width = ClientSize.Width - _picture.Width - label.Left;
            if (width <= 0)
                return;
            label.AutoSize = false;
            label.Width = width;
            label.Height = TextRenderer.MeasureText(label.Text, label.Font, new Size(width, 0), TextFormatFlags.WordBreak).Height;
        }
    }
}
