/*
 * Declares the handler signature for network change notifications; a handler receives the sender
 * and a NetworkChangedArgs describing the change.
 */
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.Properties;
using ESRI.Solutions.AdvancedLRS.UI.Forms;
using ESRI.Solutions.AdvancedLRS.UI.Utils;
using System.Windows.Forms;
using ESRI.Solutions.AdvancedLRS.Core.Utils;

namespace ESRI.Solutions.AdvancedLRS.UI.Controls
{
    public delegate void NetworkChangeEventHandler(object sender, NetworkChangedArgs e);
}
