using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ESRI.Solutions.AdvancedLRS.UI.Wizard
{
    /// <summary>
    /// Body of a welcome or completion page: an image on the left, a large title, a text and an
    /// error line shown only when PageErrorVisible is set.
    /// </summary>
    public partial class InfoContainer : UserControl
    {
        private bool _pageErrorVisible;

        public InfoContainer()
        {
            InitializeComponent();
        }

        [Category("Appearance")]
        public string PageTitle
        {
            get { return lblTitle.Text; }
            set { lblTitle.Text = value; }
        }

        [Category("Appearance")]
        public string PageText
        {
            get { return lblText.Text; }
            set { lblText.Text = value; }
        }

        [Category("Appearance")]
        public string PageError
        {
            get { return lblError.Text; }
            set { lblError.Text = value; }
        }

        [Category("Appearance")]
        [DefaultValue(false)]
        public bool PageErrorVisible
        {
            get { return _pageErrorVisible; }
            set { _pageErrorVisible = value; lblError.Visible = value; }
        }

        [Category("Appearance")]
        public Image Image
        {
            get { return picture.Image; }
            set { picture.Image = value; }
        }
    }
}
