using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ESRI.Solutions.AdvancedLRS.UI.Wizard
{
    /// <summary>
    /// Body of a welcome or completion page: an image on the left, a large title, a text and an
    /// error line shown only when PageErrorVisible is set.
    /// </summary>
    public class InfoContainer : UserControl
    {
        private readonly PictureBox _picture = new PictureBox();
        private readonly Label _lblTitle = new Label();
        private readonly Label _lblText = new Label();
        private readonly Label _lblError = new Label();
        private bool _pageErrorVisible;

        public InfoContainer()
        {
            SuspendLayout();
            BackColor = Color.White;
            Dock = DockStyle.Fill;

            _picture.Dock = DockStyle.Left;
            _picture.Width = 164;
            _picture.SizeMode = PictureBoxSizeMode.StretchImage;

            _lblTitle.Location = new Point(172, 8);
            _lblTitle.Size = new Size(300, 48);
            _lblTitle.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            _lblTitle.Font = new Font(Font.FontFamily, 12F, FontStyle.Bold);

            _lblText.Location = new Point(172, 64);
            _lblText.Size = new Size(300, 120);
            _lblText.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            _lblError.Location = new Point(172, 192);
            _lblError.Size = new Size(300, 60);
            _lblError.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            _lblError.ForeColor = Color.Red;
            _lblError.Visible = false;

            Controls.Add(_lblError);
            Controls.Add(_lblText);
            Controls.Add(_lblTitle);
            Controls.Add(_picture);
            ResumeLayout(false);
        }

        [Category("Appearance")]
        public string PageTitle
        {
            get { return _lblTitle.Text; }
            set { _lblTitle.Text = value; }
        }

        [Category("Appearance")]
        public string PageText
        {
            get { return _lblText.Text; }
            set { _lblText.Text = value; }
        }

        [Category("Appearance")]
        public string PageError
        {
            get { return _lblError.Text; }
            set { _lblError.Text = value; }
        }

        [Category("Appearance")]
        [DefaultValue(false)]
        public bool PageErrorVisible
        {
            get { return _pageErrorVisible; }
            set { _pageErrorVisible = value; _lblError.Visible = value; }
        }

        [Category("Appearance")]
        public Image Image
        {
            get { return _picture.Image; }
            set { _picture.Image = value; }
        }
    }
}
