/*
 * Compares two versions of a calibration point and records which attributes differ. The
 * constructor accepts an original and a new version, either of which may be null, and at once runs
 * CompareVersions to set one flag per attribute. A null original marks an insertion and a null new
 * version a deletion, and then no attribute is compared. IsDifferent combines every flag into a
 * single test.
 */
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    public class CalibrationPointDelta
    {
        public CalibrationPoint OriginalVersion { get; private set; }
        public CalibrationPoint NewVersion { get; private set; }
        public bool IsShapeChanged { get; private set; }
        public bool IsMeasureChanged { get; private set; }
        public bool IsRouteIDChanged { get; private set; }
        public bool IsNetworkIDChanged { get; private set; }
        public bool IsFromDateChanged { get; private set; }
        public bool IsToDateChanged { get; private set; }
        public bool IsDeleted { get; private set; }
        public bool IsInserted { get; private set; }
        /// <summary>
        /// True when any flag set by CompareVersions is true; for an insert or delete the attribute
        /// flags stay false, but IsInserted or IsDeleted still makes this true.
        /// </summary>
        public bool IsDifferent
        {
            get
            {
                return IsShapeChanged || IsMeasureChanged || IsRouteIDChanged ||
                        IsNetworkIDChanged || IsFromDateChanged || IsToDateChanged ||
                        IsDeleted || IsInserted;
            }
        }
        public Lrs LRS { get; set; }
        public List<double> OriginalDistancesAlongRoute;
        public List<double> NewDistancesAlongRoute;
        public string ModifiedClass { get; set; }

        public CalibrationPointDelta(CalibrationPoint originalVersion, CalibrationPoint newVersion)
        {
            // Only two null versions are rejected; a single null version is valid and describes an
            // inserted or deleted point.
            if( originalVersion == null && newVersion == null)
            {
                throw new ArgumentNullException();
            }
            this.OriginalVersion = originalVersion;
            this.NewVersion = newVersion;

            // All flags are fixed here, since their setters are private and nothing else in the
            // class recomputes them.
            this.CompareVersions();
        }

        private void CompareVersions()
        {
            this.IsDeleted = (this.NewVersion == null);
            this.IsInserted = (this.OriginalVersion == null);
            // Insert and delete return before any member access on the versions, which would
            // otherwise dereference the null one.
            if (this.IsInserted || this.IsDeleted)
            {
                return;
            }

            // Each nullable field follows the same rule: two nulls mean unchanged, exactly one
            // null means changed, and two values are compared.
            if (this.OriginalVersion.NetworkId != null)
            {
                if (this.NewVersion.NetworkId != null)
                {
                    this.IsNetworkIDChanged = (this.OriginalVersion.NetworkId.Value != this.NewVersion.NetworkId.Value);
                }
                else
                {
                    this.IsNetworkIDChanged = true;
                }
            }
            else
            {
                this.IsNetworkIDChanged = (this.NewVersion.NetworkId != null);
            }

            if (this.OriginalVersion.LRMMeasure != null)
            {
                if (this.NewVersion.LRMMeasure != null)
                {
                    // Measures count as changed only when they differ by more than 1e-8; for
                    // example, 10.0 and 10.000000005 differ by 5e-9 and stay unchanged.
                    this.IsMeasureChanged = Math.Abs(this.OriginalVersion.LRMMeasure.Value - this.NewVersion.LRMMeasure.Value) > .00000001;
                }
                else
                {
                    this.IsMeasureChanged = true;
                }
            }
            else
            {
                this.IsMeasureChanged = (this.NewVersion.LRMMeasure != null);
            }

            if (this.OriginalVersion.FromDate != null)
            {
                if (this.NewVersion.FromDate != null)
                {
                    this.IsFromDateChanged = (this.OriginalVersion.FromDate.Value != this.NewVersion.FromDate.Value);
                }
                else
                {
                    this.IsFromDateChanged = true;
                }
            }
            else
            {
                this.IsFromDateChanged = (this.NewVersion.FromDate != null);
            }
            if (this.OriginalVersion.ToDate != null)
            {
                if (this.NewVersion.ToDate != null)
                {
                    this.IsToDateChanged = (this.OriginalVersion.ToDate.Value != this.NewVersion.ToDate.Value);
                }
                else
                {
                    this.IsToDateChanged = true;
                }
            }
            else
            {
                this.IsToDateChanged = (this.NewVersion.ToDate != null);
            }
            // Route IDs are compared directly with the inequality operator, without the separate
            // null handling used for the fields above.
            this.IsRouteIDChanged = this.OriginalVersion.RouteId != this.NewVersion.RouteId;

            // Null checks run before the IsEmpty checks, so no empty test is made on a null shape;
            // two null or two empty shapes count as unchanged.
            if (this.OriginalVersion.Shape == null)
            {
                this.IsShapeChanged = (this.NewVersion.Shape != null);
            }
            else if (this.NewVersion.Shape == null)
            {
                this.IsShapeChanged = true;
            }
            else if (this.OriginalVersion.Shape.IsEmpty)
            {
                this.IsShapeChanged = !this.NewVersion.Shape.IsEmpty;
            }
            else if (this.NewVersion.Shape.IsEmpty)
            {
                this.IsShapeChanged = true;
            }
            else
            {
                // For two non-empty shapes, IRelationalOperator.Equals tests spatial equality
                // rather than reference identity.
                IRelationalOperator ro = (this.OriginalVersion.Shape as IRelationalOperator);
                if (ro != null)
                {
                    this.IsShapeChanged = !ro.Equals(this.NewVersion.Shape);
                }
                else
                {
                    this.IsShapeChanged = false;
                }
            }
        }
    }
}
