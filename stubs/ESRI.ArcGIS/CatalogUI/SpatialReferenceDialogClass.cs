// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.CatalogUI
{
    /// <summary>
    /// The host's spatial reference picker. There is no dialog window here: every modal call
    /// answers as if the user pressed Cancel (null).
    /// </summary>
    public class SpatialReferenceDialogClass
    {
        public ISpatialReference DoModalCreate(bool hasXY, bool hasZ, bool hasM, int hWnd)
        {
            return null;
        }

        public ISpatialReference DoModalEdit(ISpatialReference spatialReference, bool isNew, bool hasXY, bool hasZ, bool hasM, bool isCoordinateSystemEditable, bool isZCoordinateSystemEditable, int hWnd)
        {
            return null;
        }
    }
}
