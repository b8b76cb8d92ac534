/*
 * Declares the handler signature for event table change notifications, which receive the sender
 * and an EventTableChangedArgs.
 */
namespace ESRI.Solutions.AdvancedLRS.UI.Controls
{
    public delegate void EventTableChangeEventHandler(object sender, EventTableChangedArgs e);
}
