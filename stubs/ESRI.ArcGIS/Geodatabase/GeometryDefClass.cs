// Stand-in for the host application's API (not the real library): only what the parts call.
using System.Collections.Generic;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Geodatabase
{
    /// <summary>What a geometry field holds: the geometry type, z and m awareness and the spatial reference.</summary>
    public class GeometryDefClass : IGeometryDefEdit, IClone
    {
        private readonly List<double> _gridSizes = new List<double>();

        public esriGeometryType GeometryType { get; private set; }
        public bool HasM { get; private set; }
        public bool HasZ { get; private set; }
        public ISpatialReference SpatialReference { get; private set; }

        public int GridCount
        {
            get { return _gridSizes.Count; }
        }

        public int AvgNumPoints { get; private set; }
        public int AvgNumPoints_2 { set { AvgNumPoints = value; } }
        public esriGeometryType GeometryType_2 { set { GeometryType = value; } }
        public bool HasM_2 { set { HasM = value; } }
        public bool HasZ_2 { set { HasZ = value; } }
        public ISpatialReference SpatialReference_2 { set { SpatialReference = value; } }

        ISpatialReference IGeometryDefEdit.SpatialReference { get { return SpatialReference; } set { SpatialReference = value; } }
        esriGeometryType IGeometryDefEdit.GeometryType { get { return GeometryType; } set { GeometryType = value; } }
        bool IGeometryDefEdit.HasM { get { return HasM; } set { HasM = value; } }
        bool IGeometryDefEdit.HasZ { get { return HasZ; } set { HasZ = value; } }
        int IGeometryDefEdit.GridCount { get { return GridCount; } set { GridCount_2 = value; } }
        int IGeometryDefEdit.AvgNumPoints { get { return AvgNumPoints; } set { AvgNumPoints = value; } }

        public int GridCount_2
        {
            set
            {
                while (_gridSizes.Count > value)
                    _gridSizes.RemoveAt(_gridSizes.Count - 1);
                while (_gridSizes.Count < value)
                    _gridSizes.Add(0);
            }
        }

        public void set_GridSize(int index, double size)
        {
            _gridSizes[index] = size;
        }

        /// <summary>Takes the state of a copy of the source.</summary>
        public void Assign(IClone src)
        {
            CloneAssign.Copy(src, this);
        }

        public IClone Clone()
        {
            // The copy shares this object's grid-size list and spatial reference, so a later
            // set_GridSize or GridCount_2 on either object changes the grid sizes of both; a clone
            // from the library's IClone has its own state.
            return (IClone)MemberwiseClone();
        }
    }
}
