using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ESRI.Solutions.AdvancedLRS.UI.Wizard
{
    /// <summary>
    /// Banner at the top of a wizard page: a bold title, a description below it and an image on
    /// the right.
    /// </summary>
    public partial class Header : UserControl
    {
        public Header()
        {
            InitializeComponent();
        }

        [Category("Appearance")]
        public string Title
        {
            get { return lblTitle.Text; }
            set { lblTitle.Text = value; }
        }

        [Category("Appearance")]
        public string Description
        {
            get { return lblDescription.Text; }
            set { lblDescription.Text = value; }
        }

        [Category("Appearance")]
        public Image Image
        {
            get { return picture.Image; }
            set { picture.Image = value; }
        }

        /// <summary>
        /// Wraps a long title within the room left of the image.
        /// </summary>
        public void ResizeTitle()
        {
            FitLabel(lblTitle);
        }

        /// <summary>
        /// Wraps a long description within the room left of the image.
        /// </summary>
        public void ResizeDescription()
        {
            FitLabel(lblDescription);
        }

        private void FitLabel(Label label)
        {
            int width = ClientSize.Width - picture.Width - label.Left;
            if (width <= 0)
                return;
            label.AutoSize = false;
            label.Width = width;
            label.Height = TextRenderer.MeasureText(label.Text, label.Font, new Size(width, 0), TextFormatFlags.WordBreak).Height;
        }
    }
}
