// Stand-in for the host application's API (not the real library): only what the parts call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Geodatabase
{
    /// <summary>
    /// Writes geometries as JSON to the writer it was set up with: points as x/y (z, m), polylines
    /// as paths of [x, y(, z)(, m)] vertices with hasZ/hasM flags, envelopes as their bounds. The
    /// spatial reference (its wkid) is written unless the "SkipSpatialRef" option is true.
    /// </summary>
    public class JSONSerializerGdbClass : IJSONSerializer, IExternalSerializerGdb
    {
        private IJSONWriter _writer;
        private bool _skipSpatialRef;

        public void InitSerializer(IJSONWriter writer, IPropertySet props)
        {
            _writer = writer;
            _skipSpatialRef = false;
            if (props != null)
            {
                try
                {
                    _skipSpatialRef = Convert.ToBoolean(props.GetProperty("SkipSpatialRef"), CultureInfo.InvariantCulture);
                }
                catch (System.Runtime.InteropServices.COMException)
                {
                    // The option is not set.
                }
            }
        }

        public void WriteGeometry(string name, IGeometry geometry)
        {
            if (_writer == null)
                throw new InvalidOperationException("The serializer has not been initialised.");
            StringBuilder text = new StringBuilder();
            if (!string.IsNullOrEmpty(name))
                text.Append('"').Append(name).Append("\":");
            if (geometry == null)
                text.Append("null");
            else
                WriteGeometry(text, geometry);
            _writer.WriteRaw(text.ToString());
        }

        private void WriteGeometry(StringBuilder text, IGeometry geometry)
        {
            List<string> members = new List<string>();
            if (geometry is IPoint point)
            {
                if (point.IsEmpty)
                    members.Add("\"x\":null");
                else
                {
                    members.Add("\"x\":" + Number(point.X));
                    members.Add("\"y\":" + Number(point.Y));
                    if (!double.IsNaN(point.Z))
                        members.Add("\"z\":" + Number(point.Z));
                    if (!double.IsNaN(point.M))
                        members.Add("\"m\":" + Number(point.M));
                }
            }
            else if (geometry is IEnvelope envelope)
            {
                // Only the x and y bounds are written here, while Esri JSON also lets an envelope
                // carry zmin, zmax, mmin and mmax.
                members.Add("\"xmin\":" + Number(envelope.XMin));
                members.Add("\"ymin\":" + Number(envelope.YMin));
                members.Add("\"xmax\":" + Number(envelope.XMax));
                members.Add("\"ymax\":" + Number(envelope.YMax));
            }
            else
            {
                List<List<IPoint>> paths = Paths(geometry);
                bool hasZ = geometry is IZAware z ? z.ZAware : HasValues(paths, p => p.Z);
                bool hasM = geometry is IMAware m ? m.MAware : HasValues(paths, p => p.M);
                if (hasZ)
                    members.Add("\"hasZ\":true");
                if (hasM)
                    members.Add("\"hasM\":true");
                StringBuilder pathText = new StringBuilder("[");
                for (int i = 0; i < paths.Count; i++)
                {
                    if (i > 0)
                        pathText.Append(',');
                    pathText.Append('[');
                    for (int j = 0; j < paths[i].Count; j++)
                    {
                        IPoint vertex = paths[i][j];
                        if (j > 0)
                            pathText.Append(',');
                        pathText.Append('[').Append(Number(vertex.X)).Append(',').Append(Number(vertex.Y));
                        if (hasZ)
                            pathText.Append(',').Append(Number(vertex.Z));
                        if (hasM)
                            pathText.Append(',').Append(Number(vertex.M));
                        pathText.Append(']');
                    }
                    pathText.Append(']');
                }
                pathText.Append(']');
                // Any geometry that reaches this branch and is not a polygon is keyed "paths", a
                // multipoint included, whereas Esri JSON lists a multipoint's vertices under
                // "points".
                string key = geometry.GeometryType == esriGeometryType.esriGeometryPolygon ? "rings" : "paths";
                members.Add("\"" + key + "\":" + pathText);
            }

            // A spatial reference without a positive factory code is dropped here, though Esri
            // JSON can also give a spatial reference by its "wkt" text.
            if (!_skipSpatialRef && geometry.SpatialReference != null && geometry.SpatialReference.FactoryCode > 0)
                members.Add("\"spatialReference\":{\"wkid\":" + geometry.SpatialReference.FactoryCode.ToString(CultureInfo.InvariantCulture) + "}");

            text.Append('{').Append(string.Join(",", members)).Append('}');
        }

        /// <summary>The parts of a multipart geometry, or its vertices as one part.</summary>
        private static List<List<IPoint>> Paths(IGeometry geometry)
        {
            List<List<IPoint>> paths = new List<List<IPoint>>();
            if (geometry is IGeometryCollection parts && !(geometry is IPointCollection && parts.GeometryCount == 0))
            {
                for (int i = 0; i < parts.GeometryCount; i++)
                    paths.Add(Vertices(parts.get_Geometry(i)));
            }
            else
            {
                paths.Add(Vertices(geometry));
            }
            paths.RemoveAll(p => p.Count == 0);
            return paths;
        }

        private static List<IPoint> Vertices(IGeometry geometry)
        {
            List<IPoint> vertices = new List<IPoint>();
            if (geometry is IPointCollection points)
            {
                for (int i = 0; i < points.PointCount; i++)
                    vertices.Add(points.get_Point(i));
            }
            else if (geometry is ICurve curve && !curve.IsEmpty)
            {
                // A curve that is not a point collection keeps only its two end points here,
                // losing any arc shape, whereas Esri JSON writes true curves under "curvePaths" or
                // "curveRings".
                vertices.Add(curve.FromPoint);
                vertices.Add(curve.ToPoint);
            }
            return vertices;
        }

        private static bool HasValues(List<List<IPoint>> paths, Func<IPoint, double> value)
        {
            foreach (List<IPoint> path in paths)
                foreach (IPoint vertex in path)
                    if (!double.IsNaN(value(vertex)))
                        return true;
            return false;
        }

        private static string Number(double value)
        {
            return double.IsNaN(value) || double.IsInfinity(value) ? "null" : value.ToString("R", CultureInfo.InvariantCulture);
        }
    }
}
