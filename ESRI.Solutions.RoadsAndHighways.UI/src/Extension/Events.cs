/*
 * Event-argument classes for selection and visibility notifications. They carry a selected route
 * with its id, a list of route id values and a message; a route-lock envelope; selected
 * centerlines; a selected network event source; activity form visibility; and a selected redline.
 * Each value sits behind a property with a private setter, so only the constructor sets it and
 * handlers can only read it.
 */
using System.Collections.Generic;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.RoadsAndHighways.Core.Classes;
using Redline = ESRI.Solutions.RoadsAndHighways.Core.Classes.Redline;

namespace ESRI.Solutions.RoadsAndHighways.UI.Extension
{
    public class RouteSelectionChangedEventArgs : System.EventArgs
    {
        public string RouteId { get; private set; }
        public string Message { get; private set; }
        public List<string> RouteIdValues { get; private set; }
        /// <summary>
        /// Stores the given list reference as it is, so handlers see the caller's list rather than
        /// a copy.
        /// </summary>
        public RouteSelectionChangedEventArgs(string routeId, List<string> routeIdValues, string message)
        {
            RouteId = routeId;
            Message = message;
            RouteIdValues = routeIdValues;
        }
    }

    public class RouteLockSelectionChangedEventArgs : System.EventArgs
    {
        public IEnvelope Envelope { get; private set; }

        public RouteLockSelectionChangedEventArgs(IEnvelope envelope)
        {
            Envelope = envelope;
        }
    }

    public class CenterlineSelectionChangedEventArgs : System.EventArgs
    {
        public List<Centerline> SelectedCenterlines { get; private set; }

        /// <summary>
        /// The list is kept by reference, so changes made to it after the event is raised are
        /// visible to handlers.
        /// </summary>
        public CenterlineSelectionChangedEventArgs(List<Centerline> selectedCenterlines)
        {
            SelectedCenterlines = selectedCenterlines;
        }
    }

    public class NetworkSelectionChangedEventArgs : System.EventArgs
    {
        public IFeatureClass SelectedMRouteEventSource { get; private set; }

        public NetworkSelectionChangedEventArgs(IFeatureClass selectedMRouteEventSource)
        {
            SelectedMRouteEventSource = selectedMRouteEventSource;
        }
    }

    public class ActivityFormVisibilityChangedEventArgs : System.EventArgs
    {
        /// <summary>
        /// True when the activity form has become visible, false when it has been hidden.
        /// </summary>
        public bool IsFormVisible { get; private set; }

        public ActivityFormVisibilityChangedEventArgs(bool isFormVisible)
        {
            IsFormVisible = isFormVisible;
        }
    }

    public class RedlineSelectionChangedEventArgs : System.EventArgs
    {
        public Redline Redline { get; private set; }

        public RedlineSelectionChangedEventArgs(Redline redline)
        {
            Redline = redline;
        }
    }
}
