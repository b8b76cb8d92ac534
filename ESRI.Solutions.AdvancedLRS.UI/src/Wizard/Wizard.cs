using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace ESRI.Solutions.AdvancedLRS.UI.Wizard
{
    /// <summary>
    /// Hosts WizardPages one at a time above a Back / Next (Finish) / Cancel button bar. Leaving a
    /// page raises its CloseFromNext or CloseFromBack, whose handlers may pick another page (or the
    /// same one to stay); the page shown then gets ShowFromNext or ShowFromBack.
    /// </summary>
    public partial class Wizard : UserControl
    {
        private readonly PageCollection _pages;
        private readonly string _nextText;
        private readonly string _finishText;
        private WizardPage _page;

        public Wizard()
        {
            _pages = new PageCollection(this);
            InitializeComponent();

            // The Next button reads Finish on a finish page; both texts come from the resx.
            _nextText = btnNext.Text;
            _finishText = new ComponentResourceManager(typeof(Wizard)).GetString("FinishText");
        }

        /// <summary>
        /// Raised by Cancel; setting e.Cancel keeps the wizard open.
        /// </summary>
        public event CancelEventHandler CloseFromCancel;

        /// <summary>
        /// Raised by Finish on a finish page, after its CloseFromNext; setting e.Cancel keeps the
        /// wizard open.
        /// </summary>
        public event CancelEventHandler CloseFromFinish;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public PageCollection Pages
        {
            get { return _pages; }
        }

        /// <summary>
        /// The page shown, null before the first page is activated.
        /// </summary>
        [Browsable(false)]
        public WizardPage Page
        {
            get { return _page; }
        }

        /// <summary>
        /// Index of the page shown, -1 when none is.
        /// </summary>
        [Browsable(false)]
        public int PageIndex
        {
            get { return _page == null ? -1 : _pages.IndexOf(_page); }
        }

        [DefaultValue(true)]
        public bool BackEnabled
        {
            get { return btnBack.Enabled; }
            set { btnBack.Enabled = value; }
        }

        [DefaultValue(true)]
        public bool NextEnabled
        {
            get { return btnNext.Enabled; }
            set { btnNext.Enabled = value; }
        }

        [DefaultValue(true)]
        public bool CancelEnabled
        {
            get { return btnCancel.Enabled; }
            set { btnCancel.Enabled = value; }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (_page == null && _pages.Count > 0)
                ActivatePage(_pages[0]);
        }

        /// <summary>
        /// Shows the page at the index without raising any page event.
        /// </summary>
        public void ActivatePage(int index)
        {
            if (index < 0 || index >= _pages.Count)
                return;
            ActivatePage(_pages[index]);
        }

        /// <summary>
        /// Shows the page without raising any page event.
        /// </summary>
        public void ActivatePage(WizardPage page)
        {
            if (page == null || !_pages.Contains(page))
                return;

            if (_page != null && _page != page)
                _page.Visible = false;

            _page = page;
            if (!Controls.Contains(page))
                Controls.Add(page);
            page.Dock = DockStyle.Fill;
            page.Visible = true;
            page.BringToFront();
            buttonPanel.SendToBack();

            BackEnabled = PageIndex > 0;
            NextEnabled = true;
            btnNext.Text = page.IsFinishPage ? _finishText : _nextText;
        }

        /// <summary>
        /// Leaves the page shown for the next one (or the one the page's CloseFromNext picks). On a
        /// finish page this finishes the wizard.
        /// </summary>
        public void Next()
        {
            if (_page == null)
            {
                ActivatePage(0);
                return;
            }

            int index = PageIndex;
            if (_page.IsFinishPage)
            {
                var args = new PageEventArgs(_page, _pages);
                _page.OnCloseFromNext(this, args);
                if (args.Page != _page)
                {
                    MoveTo(args.Page, true);
                    return;
                }
                Finish();
                return;
            }

            var nextArgs = new PageEventArgs(index + 1 < _pages.Count ? _pages[index + 1] : null, _pages);
            _page.OnCloseFromNext(this, nextArgs);
            MoveTo(nextArgs.Page, true);
        }

        /// <summary>
        /// Leaves the page shown for the previous one (or the one the page's CloseFromBack picks).
        /// </summary>
        public void Back()
        {
            if (_page == null)
                return;

            int index = PageIndex;
            var args = new PageEventArgs(index > 0 ? _pages[index - 1] : null, _pages);
            _page.OnCloseFromBack(this, args);
            MoveTo(args.Page, false);
        }

        private void MoveTo(WizardPage page, bool forward)
        {
            // A handler that keeps the current page (or clears it) leaves the wizard where it is.
            if (page == null || page == _page || !_pages.Contains(page))
                return;

            ActivatePage(page);
            if (forward)
                page.OnShowFromNext(this);
            else
                page.OnShowFromBack(this);
        }

        private void btnBack_Click(object sender, EventArgs e)
        {
            Back();
        }

        private void btnNext_Click(object sender, EventArgs e)
        {
            Next();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Cancel();
        }

        private void Finish()
        {
            var e = new CancelEventArgs();
            if (CloseFromFinish != null)
                CloseFromFinish(this, e);
            if (e.Cancel)
                return;

            Form form = FindForm();
            if (form != null)
            {
                if (form.DialogResult == DialogResult.None)
                    form.DialogResult = DialogResult.OK;
                form.Close();
            }
        }

        private void Cancel()
        {
            var e = new CancelEventArgs();
            if (CloseFromCancel != null)
                CloseFromCancel(this, e);
            if (e.Cancel)
                return;

            Form form = FindForm();
            if (form != null)
            {
                form.DialogResult = DialogResult.Cancel;
                form.Close();
            }
        }

        /// <summary>
        /// The wizard's pages in order; a page added here is also placed on the wizard.
        /// </summary>
        public class PageCollection : List<WizardPage>
        {
            private readonly Wizard _owner;

            internal PageCollection(Wizard owner)
            {
                _owner = owner;
            }

            public new void Add(WizardPage page)
            {
                base.Add(page);
                Place(page);
            }

            public new void AddRange(IEnumerable<WizardPage> pages)
            {
                foreach (var page in pages)
                    Add(page);
            }

            private void Place(WizardPage page)
            {
                if (page == null)
                    return;
                if (!_owner.Controls.Contains(page))
                    _owner.Controls.Add(page);
                page.Visible = _owner._page == page;
            }
        }
    }
}
