using System;
using System.Collections.Generic;

namespace ESRI.Solutions.AdvancedLRS.UI.Wizard
{
    /// <summary>
    /// Signature of the page leaving events (CloseFromNext, CloseFromBack).
    /// </summary>
    public delegate void PageEventHandler(object sender, PageEventArgs e);

    /// <summary>
    /// Handed to a page's CloseFromNext/CloseFromBack handlers. Page starts as the page the wizard
    /// would move to; a handler sets it to another page to go there instead, or to the current
    /// page to stay on it.
    /// </summary>
    public class PageEventArgs : EventArgs
    {
        private readonly IList<WizardPage> _pages;

        public PageEventArgs(WizardPage page, IList<WizardPage> pages)
        {
            Page = page;
            _pages = pages;
        }

        /// <summary>
        /// The page the wizard moves to when the handlers return.
        /// </summary>
        public WizardPage Page { get; set; }

        /// <summary>
        /// Index of Page in the wizard's pages, -1 when it is not one of them.
        /// </summary>
        public int PageIndex
        {
            get { return (Page == null || _pages == null) ? -1 : _pages.IndexOf(Page); }
        }
    }
}
