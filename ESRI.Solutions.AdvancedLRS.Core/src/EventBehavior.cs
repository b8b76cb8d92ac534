/*
 * Holds one event behavior's plain settings: the LRS, network and event table it belongs to, plus
 * its activity type and behavior type.
 */
namespace ESRI.Solutions.AdvancedLRS.Core
{
  public class EventBehavior : BaseGdbObject
  {
    public EventBehavior()
    { }

    public System.Guid LrsId { get; set; }
    public int NetworkId { get; set; }
    public System.Guid EventTableId { get; set; }
    public ActivityTypes ActivityType { get; set; }
    public EventBehaviorType BehaviorType { get; set; }
  }
}
