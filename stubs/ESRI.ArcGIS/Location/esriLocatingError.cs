// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Location
{
    public enum esriLocatingError
    {
        esriLocatingOK = 0,
        esriLocatingCannotFindExtent = 1,
        esriLocatingCannotFindLocation = 2,
        esriLocatingCannotFindRoute = 3,
        esriLocatingCantFindLocation = 4,
        esriLocatingCantFindRoute = 5,
        esriLocatingErrorEventWithoutRoute = 6,
        esriLocatingErrorInvalidMeasure = 7,
        esriLocatingErrorInvalidNone = 8,
        esriLocatingErrorInvalidRID = 9,
        esriLocatingErrorInvalidRouteID = 10,
        esriLocatingErrorLocateFailure = 11,
        // Other names of no error, as the parts use them interchangeably.
        esriLocatingErrorNone = esriLocatingOK,
        esriLocatingErrorTableReference = 13,
        esriLocatingFromPartialMatch = 14,
        esriLocatingFromToPartialMatch = 15,
        esriLocatingInvalidLocation = 16,
        esriLocatingInvalidMeasure = 17,
        esriLocatingInvalidMeasures = 18,
        esriLocatingInvalidRID = 19,
        esriLocatingMissingInputValue = 20,
        esriLocatingNoError = esriLocatingOK,
        esriLocatingNullRouteID = 22,
        esriLocatingNullRouteMeasure = 23,
        esriLocatingRouteMeasuresNull = 24,
        esriLocatingRouteShapeEmpty = 25,
        esriLocatingSuccess = esriLocatingOK,
        esriLocatingToPartialMatch = 27,
    }
}
