/*
 * Lets route-edit forms expose their edit activity data through one shared property.
 */
using ESRI.Solutions.RoadsAndHighways.Core.Classes;

namespace ESRI.Solutions.RoadsAndHighways.UI.Forms
{
    public interface IRouteEditForm
    {
        ActivityDataObject EditActivityData { get; set; }
    }
}
