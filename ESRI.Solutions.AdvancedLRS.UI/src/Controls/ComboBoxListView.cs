using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace ESRI.Solutions.AdvancedLRS.UI.Controls
{
    /// <summary>
    /// Summary description for ComboBoxListView.
    /// </summary>
    public class ComboBoxListView : System.Windows.Forms.ListView
    {
        private System.ComponentModel.Container components;
        /// <summary>
        /// Win32 scroll message IDs, compared against Message.Msg.
        /// </summary>
        private const int WM_HSCROLL = 0x0114;
        private const int WM_VSCROLL = 0x0115;


        public ComboBoxListView()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        // fixes issue with scrolling in combobox listview
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags=System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
        protected override void WndProc(ref Message msg) 
        {
            // detect scroll messages -> take focus
            if (msg.Msg== WM_VSCROLL || msg.Msg == WM_HSCROLL) 
            {
                // Focus is taken before the base handler runs, so the list already has focus when
                // the scroll is processed. Every scroll message, including repeats while dragging,
                // calls Focus again.
                this.Focus();
            }
            // Scroll messages are never swallowed. Every message still reaches the base ListView
            // handling.
            base.WndProc(ref msg);
        }
        
    }
}
