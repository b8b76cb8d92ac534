using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.RoadsAndHighways.Core.Classes;
using ESRI.Solutions.RoadsAndHighways.Core.Editors;
using ESRI.Solutions.RoadsAndHighways.Core.ExtensionMethods;
using ESRI.Solutions.RoadsAndHighways.Core.ExtensionMethods.ArcGIS;
using ESRI.Solutions.RoadsAndHighways.Core.ExtensionMethods.RoadsAndHighways;
using esriUnits = ESRI.ArcGIS.esriSystem.esriUnits;
using UnitConverterClass = ESRI.ArcGIS.esriSystem.UnitConverterClass;


namespace ESRI.Solutions.RoadsAndHighways.Core.Helpers
{
    /// <summary>
    /// Contains helper methods and extension methods for working with geometries
    /// </summary>
    public  class GeometryHelper
    {

        /// <summary>
        /// Logger for this class; no method shown here writes to it.
        /// </summary>
        private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Repairs M-Aware, Z-Aware, and Spatial Reference information of the geometry
        ///     based on the Z domain, M/Z awareness and spatial reference of the provided featureclass
        /// </summary>
        /// <param name="shp">The piece of geometry</param>
        /// <param name="fc">The feature class the geometry's spatial reference will be based on</param>
        public static void UpdateM_Z_SpRef(IGeometry shp, IFeatureClass fc)
        {
            // Filled by GetZDomainInfo; its HasM, HasZ and SpatialReference drive the repair in
            // the overload below.
            IGeometryDef geoDef;
            double zMinFc, zMaxFc;

            fc.GetZDomainInfo(out geoDef, out zMinFc, out zMaxFc);

            // setToConstantZ is always true from this entry point, so a geometry that gains
            // Z-awareness gets every Z flattened to 0.
            UpdateM_Z_SpRef(shp,
                    geoDef.HasM,
                    geoDef.HasZ,
                    zMinFc,
                    zMaxFc,
                    true,
                    geoDef.SpatialReference);
        }

        /// <summary>
        /// Repairs M-Aware, Z-Aware, and Spatial Reference information
        /// throughout the provided geometry
        ///     Sets M-awareness to match the class
        ///     Adds Z-awareness if missing
        ///     Drops Z values and makes non-Z-aware if not part of the class
        ///     Projects the geometry to the target spatial reference
        /// </summary>
        /// <param name="shp">The geometry to be repaired</param>
        /// <param name="mOnFc">Does the target/class have M</param>
        /// <param name="zOnFc">Does the target/class have Z</param>
        /// <param name="zMinOnFc">The minimum Z value in the domain</param>
        /// <param name="zMaxOnFc">The maximum Z value in the domain</param>
        /// <param name="setToConstantZ">Flag to set all z-values to a constant when Z-awareness is added</param>
        /// <param name="spRef">The target spatial reference</param>
        public static void UpdateM_Z_SpRef(IGeometry shp, bool mOnFc, bool zOnFc, double zMinOnFc, double zMaxOnFc, bool setToConstantZ, ISpatialReference spRef)
        {
            // Only polylines are repaired for Z and M; any other geometry type leaves zAware and
            // mAware null and is only projected.
            IPolyline polyline = shp as IPolyline;
            IZAware zAware = polyline as IZAware;
            IMAware mAware = polyline as IMAware;
            // Constant Z written whenever Z-awareness is added or existing Zs fall outside the
            // class Z domain.
            const int zToUse = 0;

            /** Update awareness of geometry to match class **/

            //  Z
            if (zAware != null)
            {
                if (zOnFc)
                {
                    // Z-awareness is being added, so the new Zs carry no meaning until they are
                    // set to the constant.
                    if (!zAware.ZAware)
                    {
                        zAware.ZAware = true;

                        // The cast to IZ2 fails for a single point, in which case awareness is set
                        // but no Zs are written.
                        IZ2 polyZ2 = polyline as IZ2; //  value is null when geometry is single point

                        if (polyZ2 != null)
                        {
                            if (setToConstantZ)
                            {
                                polyZ2.SetConstantZ(zToUse);
                            }

                            // Checked after the constant fill, so any Zs still non-simple (such as
                            // NaN) are also replaced with 0.
                            if (!zAware.ZSimple)
                            {
                                polyZ2.SetNonSimpleZs(zToUse);
                            }
                        }
                    }
                    else
                    {
                        IZ2 polyZ2 = polyline as IZ2; //  value is null when geometry is single point

                        if (polyZ2 != null)
                        {
                            // Range check on the whole geometry: one vertex outside [zMinOnFc,
                            // zMaxOnFc] resets every Z to 0, not just the offending ones.
                            if (polyZ2.ZMin < zMinOnFc ||
                                polyZ2.ZMax > zMaxOnFc)
                            {
                                polyZ2.SetConstantZ(zToUse);
                            }
                        }
                    }
                }
                else if (zAware.ZAware)
                {
                    // Zs are dropped before awareness is turned off so no stale values remain if
                    // Z-awareness is turned on again later.
                    zAware.DropZs();
                    zAware.ZAware = false;
                }
            }

            //  M
            if (mAware != null)
            {
                // M-awareness is forced to match the class in both directions, unlike Z, which is
                // only added or dropped.
                mAware.MAware = mOnFc;

                if (mAware.MAware)
                {
                    // The result is read but not used; nothing here repairs non-simple Ms.
                    bool mSimple = mAware.MSimple;
                }
            }

            /** Update spatial reference to match target **/
            shp.Project(spRef);
        }

        /// <summary>
        /// Converts a value from the source featureclass map units to the network's user specified setting.
        /// </summary>
        /// <param name="network">The target network</param>
        /// <param name="fc">The source feature class</param>
        /// <param name="value">The source in map units</param>
        /// <returns>A value coverted from the feature class's map units to the network's setting</returns>
        public static double TranslateValueToNetworkUnits(Network network, IFeatureClass fc, double value)
        {
            // NaN is the failure value for missing inputs, a non-projected source, or unknown
            // network units; callers must check for it.
            if (network == null | fc == null || value.IsNaNOrInfinity())
            {
                return double.NaN;
            }

            // Only a projected coordinate system has a linear CoordinateUnit; a geographic one
            // yields NaN rather than a wrong conversion.
            IProjectedCoordinateSystem coordinateSystem = fc.GetSpatialReference() as IProjectedCoordinateSystem;

            //  - Reset routes to match network "measures unit"
            if (coordinateSystem == null)
            {
                return double.NaN;
            }

            var netUnits = (esriUnits) network.UnitsOfMeasure;
                
            if (netUnits == esriUnits.esriUnknownUnits)
            {
                return double.NaN;
            }

            double valInNet;

            UnitConverterClass unitConverter = new UnitConverterClass();

            // Goes through meters first: for example 1000 map units in US feet (0.3048 m per unit)
            // gives 304.8 m, then about 0.1894 if the network is in miles.
            valInNet = unitConverter.ConvertUnits(value * coordinateSystem.CoordinateUnit.MetersPerUnit,
                esriUnits.esriMeters,
                netUnits);

            return valInNet;

        }

        /// <summary>
        /// Gets the calculated length of the selected segment and the shape length type.
        ///     Converts the length in to units of the map/feature class
        /// </summary>
        /// <param name="ext">The current instance of the RnH extension</param>
        /// <param name="tlInNet">The total length in network units</param>
        /// <param name="shapeLengthType">The precedence used for determining total length</param>
        /// <returns>True if successful, false if not</returns>
        public static bool GetSegmentTotalLengthInNetworkUnits(IHighwaysToolsShared ext, out double tlInNet, out ShapeLengthType shapeLengthType)
        {
            // Out values default to NaN and Unk so a false return leaves them clearly unset.
            tlInNet = double.NaN;
            shapeLengthType = ShapeLengthType.Unk;

            if (ext.SelectedCenterlines != null && ext.SelectedCenterlines.Count > 0)
            {
                // A NaN total is a failure, but infinity is let through here, unlike the other
                // length methods.
                double tl = ext.ConvertSelectedCenterlines().TotalLength(out shapeLengthType);

                if (!double.IsNaN(tl))
                {
                   // The conversion can still return NaN while this method reports true, so
                   // callers should also check tlInNet.
                   tlInNet = GeometryHelper.TranslateValueToNetworkUnits(ext.Network, ext.Lrs.RedlineFeatureClass, tl);
                   return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Calculates the number of gaps based on the calculated distance between selected centerline end-to-end
        /// </summary>
        /// <param name="ext">The current instance of the RnH extension</param>
        /// <returns>An integer, containing the number of gaps or -1 if None or Error</returns>
        public static int SgGapCount(IHighwaysToolsShared ext)
        {
            //  Create list of SourceGeometry objects from the selected centerlines
            List<SourceGeometry> sgs = new List<SourceGeometry>();

            // The domain info and spatial references are re-read for every feature even though
            // they do not change between features.
            foreach (var ft in ext.SelectedCenterlines)
            {
                // <source m's & Z's>, <spRef of selected>, <spRef of lrs>
                IGeometryDef sgCalPtsGeomDef;
                double sgCalPts_M_Max;
                double sgCalPts_M_Min;
                double sgCalPts_Z_Max;
                double sgCalPts_Z_Min;

                ext.GetDomainInfoCalPoints(out sgCalPtsGeomDef, out sgCalPts_M_Min, out sgCalPts_M_Max, out sgCalPts_Z_Min, out sgCalPts_Z_Max);

                IGeometryDef sgCenterlineGeomDef;
                double sgCenterline_M_Max;
                double sgCenterline_M_Min;
                double sgCenterline_Z_Max;
                double sgCenterline_Z_Min;
                ext.GetDomainInfoCenterline(out sgCenterlineGeomDef, out sgCenterline_M_Min, out sgCenterline_M_Max, out sgCenterline_Z_Min, out sgCenterline_Z_Max);

                IGeometryDef sgRedlineGeomDef;
                double sgRedline_Z_Max;
                double sgRedline_Z_Min;
                ext.GetZDomainInfoRedline(out sgRedlineGeomDef, out sgRedline_Z_Min, out sgRedline_Z_Max);

                var redlineSpRef = ext.Lrs.RedlineFeatureClass.GetSpatialReference();
                var centerlineSpRef = ext.Lrs.CenterlineFeatureClass.GetSpatialReference();

                SourceGeometry sg = new SourceGeometry(ft.Shape, sgCenterlineGeomDef.HasM, sgCenterlineGeomDef.HasZ, 
                                                            sgCenterline_Z_Min, sgCenterline_Z_Max, sgCalPtsGeomDef.HasM, sgCalPtsGeomDef.HasZ,
                                                            sgCalPts_Z_Min, sgCalPts_Z_Max, sgRedlineGeomDef.HasM, sgRedlineGeomDef.HasZ,
                                                            sgRedline_Z_Min, sgRedline_Z_Max, redlineSpRef, centerlineSpRef);

                sgs.Add(sg);
            }
            
            double gapLength;

            // An empty selection gives an empty list, and the count then depends entirely on
            // GapCount.
            return sgs.GapCount(out gapLength);
        }


        /// <summary>
        /// Converts the selected centerlines to polylines
        /// </summary>
        /// <param name="ext">The current instance of the RnH extension</param>
        /// <returns>A list of Polyline objects, the converted selected centerlines</returns>
        public static List<IPolyline> GetSelectedCenterlinesAsPolylines(IHighwaysToolsShared ext)
        {
            List<IPolyline> selectedCenterlinesAsPolylines = new List<IPolyline>();

            foreach (var ft in ext.SelectedCenterlines)
            {
                // Features whose shape is not a Polyline are skipped silently, so the result can
                // be shorter than the selection.
                if (ft.Shape is Polyline)
                {
                   selectedCenterlinesAsPolylines.Add(ft.Shape as IPolyline);
                }

            }

            return selectedCenterlinesAsPolylines;
        }


        /// <summary>
        /// Calculates the total length of the selected segment, in network units, based on length precedence
        ///     CalPoints M's >>> Centerline M's >>> Centerline Shape >>> CalPoints Shape
        /// </summary>
        /// <param name="ext">The current instance of the RnH extension</param>
        /// <param name="tlInNet">The total length in network units</param>
        /// <param name="shapeLengthType">Indicates the precedence which was used to calculate the length</param>
        /// <returns>True if successful, false if not</returns>
        public static bool GetSgTotalLengthInNetworkUnits2(IHighwaysToolsShared ext, out double tlInNet, out ShapeLengthType shapeLengthType)
        {
            tlInNet = double.NaN;
            shapeLengthType = ShapeLengthType.Unk;

            // An empty or null selection fails early, leaving tlInNet as NaN.
            if (ext.SelectedCenterlines == null || ext.SelectedCenterlines.Count == 0)
            {
                return false;
            }

            //  Create list of SourceGeometry objects from the selected centerlines
            List<SourceGeometry> sgs = new List<SourceGeometry>();

            foreach (var ft in ext.SelectedCenterlines)
            {
                // <source m's & Z's>, <spRef of selected>, <spRef of lrs>
                IGeometryDef sgCalPtsGeomDef;
                double sgCalPts_M_Max;
                double sgCalPts_M_Min;
                double sgCalPts_Z_Max;
                double sgCalPts_Z_Min;

                ext.GetDomainInfoCalPoints(out sgCalPtsGeomDef, out sgCalPts_M_Min, out sgCalPts_M_Max, out sgCalPts_Z_Min, out sgCalPts_Z_Max);

                IGeometryDef sgCenterlineGeomDef;
                double sgCenterline_M_Max;
                double sgCenterline_M_Min;
                double sgCenterline_Z_Max;
                double sgCenterline_Z_Min;
                ext.GetDomainInfoCenterline(out sgCenterlineGeomDef, 
                                  out sgCenterline_M_Min, out sgCenterline_M_Max, out sgCenterline_Z_Min, out sgCenterline_Z_Max);

                IGeometryDef sgRedlineGeomDef;
                double sgRedline_Z_Max;
                double sgRedline_Z_Min;


                ext.GetZDomainInfoRedline(out sgRedlineGeomDef, out sgRedline_Z_Min, out sgRedline_Z_Max);

                var redlineSpRef = ext.Lrs.RedlineFeatureClass.GetSpatialReference();
                var centerlineSpRef = ext.Lrs.CenterlineFeatureClass.GetSpatialReference();

                SourceGeometry sg = new SourceGeometry(ft.Shape, sgCenterlineGeomDef.HasM, sgCenterlineGeomDef.HasZ, sgCenterline_Z_Min, sgCenterline_Z_Max,
                                                            sgCalPtsGeomDef.HasM, sgCalPtsGeomDef.HasZ, sgCalPts_Z_Min, sgCalPts_Z_Max, sgRedlineGeomDef.HasM, sgRedlineGeomDef.HasZ,
                                                            sgRedline_Z_Min, sgRedline_Z_Max, redlineSpRef, centerlineSpRef);

                sgs.Add(sg);
            }

            // <return total length from calc, calpt M, and line M measurements>
            double tl = sgs.TotalLength(out shapeLengthType);

            // Unlike GetSegmentTotalLengthInNetworkUnits, both NaN and infinity are treated as
            // failure.
            if (!tl.IsNaNOrInfinity())
            {
                tlInNet = TranslateValueToNetworkUnits(ext.Network, ext.Lrs.RedlineFeatureClass, tl);
                return true;
            }

            return false;
        }


        /// <summary>
        /// Calculates the total length of the selected segment, in network units, based on length precedence
        ///     CalPoints M's >>> Centerline M's >>> Centerline Shape >>> CalPoints Shape
        /// </summary>
        /// <param name="ext">The current instance of the RnH extension</param>
        /// <param name="tlInNet">The total length in network units</param>
        /// <param name="totalGapLength">The total gap length</param>
        /// <param name="shapeLengthType">Indicates the precedence which was used to calculate the length</param>
        /// <returns>True if successful, false if not</returns>
        public static bool GetSgTotalLengthInNetworkUnits3(IHighwaysToolsShared ext, out double tlInNet, 
                                                out double totalGapLength, out ShapeLengthType shapeLengthType)
        {
            tlInNet = double.NaN;
            totalGapLength = 0.0d;
            shapeLengthType = ShapeLengthType.Unk;

            if (ext.SelectedCenterlines == null || ext.SelectedCenterlines.Count == 0)
            {
                return false;
            }

            // Network is captured once so the gap calibration below reads one consistent instance.
            Network network = ext.Network;
           
            //  Create list of SourceGeometry objects from the selected centerlines
            List<SourceGeometry> sgs = new List<SourceGeometry>();

            foreach (var ft in ext.SelectedCenterlines)
            {
                // <source m's & Z's>, <spRef of selected>, <spRef of lrs>
                IGeometryDef sgCalPtsGeomDef;
                double sgCalPts_M_Max;
                double sgCalPts_M_Min;
                double sgCalPts_Z_Max;
                double sgCalPts_Z_Min;

                ext.GetDomainInfoCalPoints(out sgCalPtsGeomDef, out sgCalPts_M_Min, out sgCalPts_M_Max, out sgCalPts_Z_Min, out sgCalPts_Z_Max);

                IGeometryDef sgCenterlineGeomDef;
                double sgCenterline_M_Max;
                double sgCenterline_M_Min;
                double sgCenterline_Z_Max;
                double sgCenterline_Z_Min;
                ext.GetDomainInfoCenterline(out sgCenterlineGeomDef, 
                                  out sgCenterline_M_Min, out sgCenterline_M_Max, out sgCenterline_Z_Min, out sgCenterline_Z_Max);

                IGeometryDef sgRedlineGeomDef;
                double sgRedline_Z_Max;
                double sgRedline_Z_Min;
                ext.GetZDomainInfoRedline(out sgRedlineGeomDef, out sgRedline_Z_Min, out sgRedline_Z_Max);

                var redlineSpRef = ext.Lrs.RedlineFeatureClass.GetSpatialReference();
                var centerlineSpRef = ext.Lrs.CenterlineFeatureClass.GetSpatialReference();

                // Multipart features are split so each part becomes its own SourceGeometry; this
                // lets GapCount see the gaps between parts as well as between features.
                List<IGeometry> splitPolylines = CenterlineSplitter.SplitMultipartPolyline(ft.Shape as IPolyline);

                foreach (var splitPolyline in splitPolylines)
                {
                    SourceGeometry sg = new SourceGeometry(splitPolyline, sgCenterlineGeomDef.HasM, sgCenterlineGeomDef.HasZ, sgCenterline_Z_Min, sgCenterline_Z_Max,
                                                                sgCalPtsGeomDef.HasM, sgCalPtsGeomDef.HasZ, sgCalPts_Z_Min, sgCalPts_Z_Max, sgRedlineGeomDef.HasM, sgRedlineGeomDef.HasZ,
                                                                sgRedline_Z_Min, sgRedline_Z_Max, redlineSpRef, centerlineSpRef);

                    sgs.Add(sg);
                }
            }

            // <return total length from calc, calpt M, and line M measurements>
            double tl = sgs.TotalLength(out shapeLengthType);

            // On failure totalGapLength is left at 0 and tlInNet at NaN.
            if (tl.IsNaNOrInfinity())
            {
                return false;
            }
            
            //  Covert distance if in not in network units
            tlInNet = TranslateValueToNetworkUnits(ext.Network, ext.Lrs.RedlineFeatureClass, tl);

            // Returns the number of gaps based on the calculated distance between selected centerline end-to-end
            int gapCnt = sgs.GapCount(out totalGapLength);

            //  No interpolation adjustment necessary, use user-specifed offset
            if (network.GapCalibration == GapCalibrationType.UseOffsetOnly)
            {
                // The offset is counted as a gap length but not added to the total; for example, 3
                // gaps with an offset of 5 give 15.
                totalGapLength = gapCnt * network.GapCalibrationOffset;             
            }
            else if (network.GapCalibration == GapCalibrationType.InterpolateAndUseOffset)
            {
                totalGapLength = gapCnt * network.GapCalibrationOffset;  

                // The offset total is taken as already in network units and added to the route
                // length.
                tlInNet += totalGapLength;
            }
            else if (network.GapCalibration == GapCalibrationType.InterpolateNoOffset)
            {
                //  The gap length returned by GapCount is in map units,
                //           so the network units conversion is necessary here
                totalGapLength = TranslateValueToNetworkUnits(ext.Network, ext.Lrs.RedlineFeatureClass, totalGapLength);
                // Interpolated gaps add the real measured gap distance after conversion, so both
                // values share network units.
                tlInNet += totalGapLength;
            }

            // Both values are rounded half away from zero to the display precision; for example,
            // 12.345 at 2 decimals gives 12.35.
            tlInNet = Math.Round(tlInNet, ext.Network.MeasuresDisplayPrecision, MidpointRounding.AwayFromZero);
            // Any calibration setting not handled above leaves totalGapLength in raw map units,
            // which are still rounded here.
            totalGapLength = Math.Round(totalGapLength, ext.Network.MeasuresDisplayPrecision, MidpointRounding.AwayFromZero);

            return true;
        }


        /// <summary>
        /// Calculates the total length of the provided polyline, in network units, based on length precedence
        ///     CalPoints M's >>> Centerline M's >>> Centerline Shape >>> CalPoints Shape
        /// </summary>
        /// <param name="ext">The current instance of the RnH extension</param>
        /// <param name="polyline">The polyline to measure</param>
        /// <param name="tlInNet">The total length in network units</param>
        /// <param name="totalGapLength">The total gap length</param>
        /// <param name="shapeLengthType">Indicates the precedence which was used to calculate the length</param>
        /// <returns>True if successful, false if not</returns>
        public static bool GetSgTotalLengthInNetworkUnits3(IHighwaysToolsShared ext, IPolyline polyline,  
                                    out double tlInNet, out double totalGapLength, out ShapeLengthType shapeLengthType)
        {
            // Same as the selection-based overload but for one polyline supplied by the caller,
            // with no empty check: a null polyline goes straight into the splitter.
            tlInNet = double.NaN;
            totalGapLength = 0.0d;
            shapeLengthType = ShapeLengthType.Unk;

            Network network = ext.Network;

            List<SourceGeometry> sgs = new List<SourceGeometry>();

            //  <source m's & Z's>, <spRef of selected>, <spRef of lrs>
            IGeometryDef sgCalPtsGeomDef;
            double sgCalPts_M_Max;
            double sgCalPts_M_Min;
            double sgCalPts_Z_Max;
            double sgCalPts_Z_Min;

            ext.GetDomainInfoCalPoints(out sgCalPtsGeomDef, out sgCalPts_M_Min, out sgCalPts_M_Max, out sgCalPts_Z_Min, out sgCalPts_Z_Max);

            IGeometryDef sgCenterlineGeomDef;
            double sgCenterline_M_Max;
            double sgCenterline_M_Min;
            double sgCenterline_Z_Max;
            double sgCenterline_Z_Min;
            ext.GetDomainInfoCenterline(out sgCenterlineGeomDef, 
                              out sgCenterline_M_Min, out sgCenterline_M_Max, out sgCenterline_Z_Min, out sgCenterline_Z_Max);

            IGeometryDef sgRedlineGeomDef;
            double sgRedline_Z_Max;
            double sgRedline_Z_Min;
            ext.GetZDomainInfoRedline(out sgRedlineGeomDef, out sgRedline_Z_Min, out sgRedline_Z_Max);

            var redlineSpRef = ext.Lrs.RedlineFeatureClass.GetSpatialReference();
            var centerlineSpRef = ext.Lrs.CenterlineFeatureClass.GetSpatialReference();


            // Splitting by part is what makes gaps inside one polyline count toward gapCnt.
            List<IGeometry> splitPolylines = CenterlineSplitter.SplitMultipartPolyline(polyline);

            foreach (var splitPolyline in splitPolylines)
            {
                SourceGeometry sg = new SourceGeometry(splitPolyline, sgCenterlineGeomDef.HasM, sgCenterlineGeomDef.HasZ, sgCenterline_Z_Min, sgCenterline_Z_Max,
                                                            sgCalPtsGeomDef.HasM, sgCalPtsGeomDef.HasZ, sgCalPts_Z_Min, sgCalPts_Z_Max, sgRedlineGeomDef.HasM, sgRedlineGeomDef.HasZ,
                                                            sgRedline_Z_Min, sgRedline_Z_Max, redlineSpRef, centerlineSpRef);

                sgs.Add(sg);
            }
            
            double tl = sgs.TotalLength(out shapeLengthType);

            if (tl.IsNaNOrInfinity())
            {
                return false;
            }

            //  Covert distance if in not in network units
            tlInNet = TranslateValueToNetworkUnits(ext.Network, ext.Lrs.RedlineFeatureClass, tl);

            // Returns the number of gaps based on the calculated distance between selected centerline end-to-end
            int gapCnt = sgs.GapCount(out totalGapLength);

            
            //  No interpolation adjustment necessary, use user-specifed offset
            if (network.GapCalibration == GapCalibrationType.UseOffsetOnly)
            {
                totalGapLength = gapCnt * network.GapCalibrationOffset;    
            }
            else if (network.GapCalibration == GapCalibrationType.InterpolateAndUseOffset)
            {
                totalGapLength = gapCnt * network.GapCalibrationOffset;  

                tlInNet += totalGapLength;
            }
            else if (network.GapCalibration == GapCalibrationType.InterpolateNoOffset)
            {
                //  The gap length returned by GapCount is in map units,
                //           so the network units conversion is necessary here
                totalGapLength = TranslateValueToNetworkUnits(ext.Network, ext.Lrs.RedlineFeatureClass, totalGapLength);
                tlInNet += totalGapLength;
            }
            
            // Rounding comes after the gap is added, so the total and the gap are each rounded
            // only once.
            tlInNet = Math.Round(tlInNet, ext.Network.MeasuresDisplayPrecision, MidpointRounding.AwayFromZero);
            totalGapLength = Math.Round(totalGapLength, ext.Network.MeasuresDisplayPrecision, MidpointRounding.AwayFromZero);

            return true;
        }

        /// <summary>
        /// Determines if the selected segment touches the definition points at the beginning or end of the route
        ///     NOTE: Subsequent modifications to the source geometry IMs will be conducted to reflect the M extension occurring
        ///               at the selected source geometry location, so the beg or end touching flag can be used for one source;
        ///               whereas for multiple, beg or end touching would be determined independently of others to allow for 
        ///               M extension on disconnected routes.
        /// </summary>
        /// <param name="ext">The current instance of the R&H tools</param>
        /// <param name="routeId">The target route</param>
        /// <param name="effDate">The temporal date, if applicable</param>
        /// <returns>An ExtendingAt value, beginning, end or unknown</returns>
        /// <remarks> 
        ///
        ///     INDIRECT RETURN VARIABLES:  
        ///     extendingWithGapAt - beginning or end, set when the selected segment does not touch the ends of the 
        ///                                   route and is being positioned to extend one of the ends by the selected new segment; otherwise unknown
        ///     gapLength - double:
        ///                    if the selected segment is being positioned to extend the beg or end of the target route, the gap will be calculated
        ///                     from the nearest endpoint of  either the ***unedited*** source geometry or target route depending on which is farthest away
        ///                          then the network length will be calculated from it and returned, or the network's gap offset is used
        ///                      otherwise gapLength will be set to 0.0d
        /// </remarks>
        public static ExtendingAt DoesSourceGeoTouch(IHighwaysToolsShared ext, string routeId, DateTime? effDate, out ExtendingAt extendingWithGapAt,
                                         out double gapLength)
        {
            //  Initialization
            extendingWithGapAt = ExtendingAt.Unknown;
            // Stays 0 unless no endpoint touch is found; both out values are set even on early
            // returns.
            gapLength = 0.0d;

            Network network = ext.Network;
            IFeatureClass redlineFC = ext.PersistedNetworkFeatureClass;
            var lrs = ext.Lrs;
            double cpTolXY = ext.GetCpXyTolerance();
            double cpTolM = ext.GetCalPntMTolerance();

            //  Get the target route geometry
            var targetRouteGeometry = CoreRouteUtils.GetRoutePolyline(redlineFC, ext.Lrs, network, routeId, ext.TemporalDate);

            // A route not found for this id and date cannot be extended, so the result is Unknown.
            if (targetRouteGeometry == null)
            {
                return ExtendingAt.Unknown;
            }

            //  Get the from and to M's for the target route:
            //      NOTE:  self closing loop are handled seperately and checked after,
            //                   so only get those measures here for non-self closing loops, otherwise use the fromMeasure
            double fromMeasure = CpQueryHelper.GetMAtPoint(targetRouteGeometry.FromPoint, routeId, cpTolXY, ext, effDate);
            // Measures come from calibration points at the route endpoints, within the XY
            // tolerance.
            double toMeasure = CpQueryHelper.GetMAtPoint(targetRouteGeometry.ToPoint, routeId, cpTolXY, ext, effDate);
            bool isSelfClosingLoop = targetRouteGeometry.IsSelfclosingLoop();

            //   self closing loop are handled seperately and checked after,
            if (isSelfClosingLoop)
            {
                // For a self-closing loop both ends share one location, so a point lookup could
                // not tell them apart; the geometry's own Ms are used.
                fromMeasure = targetRouteGeometry.FromPoint.M;
                toMeasure = targetRouteGeometry.ToPoint.M;
            }

            //  Make sure retrievals are legit
            if (fromMeasure.IsNaNOrInfinity() || toMeasure.IsNaNOrInfinity())
            {
                // A missing calibration point at either end stops the check, so gapLength stays 0.
                return ExtendingAt.Unknown;
            }

            //  When routes are loops, the selected segment will connect to both endpoints
            if (Math.Abs(toMeasure - fromMeasure) < cpTolM)
            {
                // Equal end measures within the M tolerance leave no direction to extend in; this
                // comes before the loop handling below, so a loop whose end Ms match also returns
                // Unknown.
                return ExtendingAt.Unknown;
            }

            //  Get the list of selected centerlines of type SourceGeometry
            List<SourceGeometry> sourceGeometries = ext.ConvertSelectedCenterlines();

            if (sourceGeometries.Count == 0)
            {
                return ExtendingAt.Unknown;
            }

            //  Check if source geometry location would extending start or end client must snap to nearby location identified
            ExtendingAt selectedSegLocation = ExtendingAt.Unknown;

            if (sourceGeometries.Count == 1)
            {
                //  Remember, returned point M's are unreliable as they may blank or identical among multiple returned coordinates among routes,
                //      use this method to determine the relative to/from tolerances
                FromOrToTouching frToTouching;
                // Endpoints are compared by location, not M, because the Ms on returned points are
                // not reliable.
                bool isTouching = ArcGISHelper.ComparePolylineStartAndEndPoints(targetRouteGeometry, sourceGeometries[0].GetShape(),
                                                                                    out IPoint touchingPoint, out frToTouching);

                //  If Self-closing loop, special handling necessary and no more is neccessary
                //      NOTE: Unlike elsewhere, isSelfClosingLoop is no a situation that this one client portion of geometry
                //               might be a loop while other doesn't, the entire route is a self-closing loop
                if (isTouching && isSelfClosingLoop)
                {
                    // On a loop, if the source starts at the touch point it is appended after the
                    // route end; otherwise it feeds into the route start.
                    selectedSegLocation = ((sourceGeometries[0].GetShape() as IPolyline).FromPoint.IsEqualByLocation(touchingPoint)) ?
                                                ExtendingAt.AtEnd :
                                                ExtendingAt.AtBeginning;

                    return selectedSegLocation; //  no more processing required
                }

                //  Determine if client extended, added a new segment, to start or end of the selected route by checking its spatial definition location
                bool extendslineStart = touchingPoint.IsEqualByLocation(targetRouteGeometry.FromPoint);
                bool extendslineEnd = touchingPoint.IsEqualByLocation(targetRouteGeometry.ToPoint);

                if (isTouching)
                {
                    if (extendslineStart)
                    {
                        // Measure direction decides the label: on a route whose measures decrease,
                        // touching the geometric start extends the end in measure terms.
                        selectedSegLocation = (fromMeasure < toMeasure) ? ExtendingAt.AtBeginning : ExtendingAt.AtEnd; //  technically -> "FromAtLocation" : "ToAtLocation"
                    }

                    // If the touch point matches both ends, this later check wins.
                    if (extendslineEnd)
                    {
                        selectedSegLocation = (fromMeasure < toMeasure) ? ExtendingAt.AtEnd : ExtendingAt.AtBeginning; //  technically -> "ToAtLocation" : "FromAtLocation"
                    }
                }
            }
            else //  (TargetSourceGeometries.Count > 1)
            {
                //  First source connects

                //  Remember, returned point M's are inconsistent throughout returned coordinates among routes,
                //      use this method to determine the relative to/from tolerances
                FromOrToTouching frToInitial;
                // With several sources only the first and last are tested, so sources in the
                // middle never decide the result.
                bool isFirstTouching = ArcGISHelper.ComparePolylineStartAndEndPoints(targetRouteGeometry, sourceGeometries[0].GetShape(), 
                                                                                            out IPoint initialPoint, out frToInitial);
                //  Handle Self-closing loop
                if (isFirstTouching && isSelfClosingLoop)
                {
                    selectedSegLocation = ((sourceGeometries[0].GetShape() as IPolyline).FromPoint.IsEqualByLocation(initialPoint)) ?
                                                ExtendingAt.AtEnd :
                                                ExtendingAt.AtBeginning;
                    return selectedSegLocation;  //  no more processing required
                }

                //  Check the non-self-closing loop cases
                bool extendedlineStart = initialPoint.IsEqualByLocation(targetRouteGeometry.FromPoint);
                bool extendedlineEnd = initialPoint.IsEqualByLocation(targetRouteGeometry.ToPoint);

                //  Last source connects
                FromOrToTouching frToFinal;
                bool isLastTouching = ArcGISHelper.ComparePolylineStartAndEndPoints(targetRouteGeometry, sourceGeometries.Last().GetShape(), 
                                                                                        out IPoint finalPoint, out frToFinal);
                //  Handle Self-closing loop
                if (isLastTouching && isSelfClosingLoop)
                {
                    selectedSegLocation = ((sourceGeometries.Last().GetShape() as IPolyline).FromPoint.IsEqualByLocation(finalPoint)) ?
                                                ExtendingAt.AtEnd :
                                                ExtendingAt.AtBeginning;
                    return selectedSegLocation;  //  no more processing required
                }

                //  Check the non-self-closing loop cases
                bool extendedlineFrom = finalPoint.IsEqualByLocation(targetRouteGeometry.FromPoint);
                bool extendedlineTo = finalPoint.IsEqualByLocation(targetRouteGeometry.ToPoint);

                // initial source geometry comparison
                if (isFirstTouching)
                {
                    if (extendedlineStart)
                    {
                        selectedSegLocation = (fromMeasure < toMeasure) ? ExtendingAt.AtBeginning : ExtendingAt.AtEnd;
                    }

                    if (extendedlineEnd)
                    {
                        selectedSegLocation = (fromMeasure < toMeasure) ?ExtendingAt.AtEnd : ExtendingAt.AtBeginning;
                    }
                }

                // terminal source geometry comparison
                if (isLastTouching)
                {
                    if (extendedlineFrom)
                    {
                        selectedSegLocation = (fromMeasure < toMeasure) ? ExtendingAt.AtBeginning : ExtendingAt.AtEnd;
                    }

                    if (extendedlineTo)
                    {
                        selectedSegLocation = (fromMeasure < toMeasure) ? ExtendingAt.AtEnd : ExtendingAt.AtBeginning;
                    }
                }

                // both the first and the last source touch the route
                if (isFirstTouching && isLastTouching)
                {
                    // Both ends count as a duplicate only when they report the same non-default
                    // side.
                    bool fromToDuplicated = frToInitial != default(FromOrToTouching) && frToInitial == frToFinal;

                    // The sources touch the route at two distinct places; only the case of from on
                    // the to side to the route start counts as extending at the end, and
                    // everything else is Unknown.
                    if (!fromToDuplicated || !initialPoint.IsEqualByLocation(finalPoint))
                    {
                        if (frToInitial == FromOrToTouching.ToTouching && frToFinal == FromOrToTouching.FromTouching)
                        {
                            return ExtendingAt.AtEnd;
                        }
                        else
                        {
                            return ExtendingAt.Unknown;
                        }
                    }
                }
            }
            
            //  Indirect return variable, Client extended, added a new segment, new or no source geometry selected but not on the end points
            if (selectedSegLocation == ExtendingAt.Unknown)
            {
                // create connected polygeometry for easier handling of distance returns when doing the checks -- [ ]-[ ]-[ ]-
                IPoint finalPt = (sourceGeometries.Last().GetShape() as IPolyline).ToPoint;
                // The first and last sources stand in for one connected chain, so any gap is
                // measured from the chain's outer ends.
                IPoint initialPt = (sourceGeometries.First().GetShape() as IPolyline).FromPoint;
                IProximityOperator proxOp = finalPt as IProximityOperator;

                //  <distance from source terminal point to target from/to>, <distance from source initial point to target from/to>
                double sdTlFromDist = proxOp.ReturnDistance(targetRouteGeometry.FromPoint);
                double sdTlToDist = proxOp.ReturnDistance(targetRouteGeometry.ToPoint);
                
                IProximityOperator proxOpInitial = initialPt as IProximityOperator;
                double connSdTfFromDist = proxOpInitial.ReturnDistance(targetRouteGeometry.FromPoint);
                double connSdTfToDist = proxOpInitial.ReturnDistance(targetRouteGeometry.ToPoint);

                //  Find the type of extending occurring and the proper point coordinate pair to get the distance between
                IPoint gapPt1;
                IPoint gapPt2;

                //  Find the side of the route the extending source geometry is to lay upon, even if there is a gap across
                //      Mantaining direction is crucial
                if (Math.Min(sdTlToDist, connSdTfToDist) > Math.Min(sdTlFromDist, connSdTfFromDist))
                {
                    extendingWithGapAt = ExtendingAt.AtBeginning;
                    // Takes the chain endpoint farther from the route start, following the remarks
                    // rule that the gap runs from whichever endpoint is farthest away.
                    gapPt1 = (sdTlFromDist > connSdTfFromDist) ? initialPt : finalPt;
                    gapPt2 = targetRouteGeometry.FromPoint;
                }
                else
                {
                    extendingWithGapAt = ExtendingAt.AtEnd;
                    gapPt1 = (sdTlToDist > connSdTfToDist) ? initialPt : finalPt;
                    gapPt2 = targetRouteGeometry.ToPoint;
                }

                //  Compute the actual distance between the pair of points
                if (network.GapCalibration == GapCalibrationType.InterpolateNoOffset)
                {
                    // Straight-line map distance, converted to network units, which can give NaN
                    // if conversion fails.
                    gapLength = gapPt1.GetEuclideanDistance(gapPt2);
                    gapLength = TranslateValueToNetworkUnits(network, redlineFC, gapLength);
                }
                else
                {
                    //  use the stored value since using offset
                    gapLength = network.GapCalibrationOffset;
                }
            }

            // Still Unknown when the gap branch ran; the side is reported only through
            // extendingWithGapAt.
            return selectedSegLocation;
        }

    }

}
