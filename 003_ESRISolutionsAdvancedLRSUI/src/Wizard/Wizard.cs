using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ESRI.Solutions.AdvancedLRS.UI.Wizard
{
    /// <summary>
    /// Hosts WizardPages one at a time above a Back / Next (Finish) / Cancel button bar. Leaving a
    /// page raises its CloseFromNext or CloseFromBack, whose handlers may pick another page (or the
    /// same one to stay); the page shown then gets ShowFromNext or ShowFromBack.
    /// </summary>
    public class Wizard : UserControl
    {
        private readonly Panel _buttonPanel = new Panel();
        private readonly Button _btnBack = new Button();
        private readonly Button _btnNext = new Button();
        private readonly Button _btnCancel = new Button();
        private readonly PageCollection _pages;
        private WizardPage _page;

        public Wizard()
        {
            _pages = new PageCollection(this);
            SuspendLayout();
            Dock = DockStyle.Fill;

            _buttonPanel.Dock = DockStyle.Bottom;
            _buttonPanel.Height = 40;

            _btnCancel.Text = "Cancel";
            _btnCancel.Size = new Size(75, 23);
            _btnCancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            _btnCancel.Location = new Point(_buttonPanel.Width - 83, 8);
            _btnCancel.Click += (sender, e) => Cancel();

            _btnNext.Text = "Next >";
            _btnNext.Size = new Size(75, 23);
            _btnNext.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            _btnNext.Location = new Point(_buttonPanel.Width - 171, 8);
            _btnNext.Click += (sender, e) => Next();

            _btnBack.Text = "< Back";
            _btnBack.Size = new Size(75, 23);
            _btnBack.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            _btnBack.Location = new Point(_buttonPanel.Width - 248, 8);
            _btnBack.Click += (sender, e) => Back();

            _buttonPanel.Controls.Add(_btnBack);
            _buttonPanel.Controls.Add(_btnNext);
            _buttonPanel.Controls.Add(_btnCancel);
            Controls.Add(_buttonPanel);
            ResumeLayout(false);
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
            get { return _btnBack.Enabled; }
            set { _btnBack.Enabled = value; }
        }

        [DefaultValue(true)]
        public bool NextEnabled
        {
            get { return _btnNext.Enabled; }
            set { _btnNext.Enabled = value; }
        }

        [DefaultValue(true)]
        public bool CancelEnabled
        {
            get { return _btnCancel.Enabled; }
            set { _btnCancel.Enabled = value; }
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
            _buttonPanel.SendToBack();

            BackEnabled = PageIndex > 0;
            NextEnabled = true;
            _btnNext.Text = page.IsFinishPage ? "Finish" : "Next >";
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
