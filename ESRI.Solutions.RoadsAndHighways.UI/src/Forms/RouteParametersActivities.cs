using ESRI.Solutions.AdvancedLRS.Core;

namespace ESRI.Solutions.RoadsAndHighways.UI.Forms
{
	/// <summary>
	/// Activities the route parameters control and its controller tell apart besides the route
	/// activities of ActivityTypes: adding a route or a range, editing centerlines, retiring a
	/// range, changing direction, splitting a route and adding route events. They are values of
	/// the control's ActivityType outside the declared ActivityTypes members, so they never show
	/// up where the route activities are listed (event behavior rules) and never equal one of them.
	/// </summary>
	public static class RouteParametersActivities
	{
		public const ActivityTypes AddRoute = ActivityTypes.CartoRealignRoute + 3;
		public const ActivityTypes AddRange = AddRoute + 1;
		public const ActivityTypes Centerline = AddRoute + 2;
		public const ActivityTypes RetireRange = AddRoute + 3;
		public const ActivityTypes Direction = AddRoute + 4;
		public const ActivityTypes SplitRoute = AddRoute + 5;
		public const ActivityTypes AddRouteEvents = AddRoute + 6;
	}
}
