/*
 * Holds shared constants for the road and highway core plus two enum helpers. The first helper
 * maps an apply result to display text from the resource class. The second reads an enum member's
 * Description attribute. Activity names and progress dialog captions are static readonly fields
 * read from resource classes once, when the class is first initialized, and they keep those values
 * afterwards. The tolerance values and the list of field types that are not copied are fixed at
 * compile time or at initialization.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using ESRI.ArcGIS.Geodatabase;
using Resources = ESRI.Solutions.RoadsAndHighways.Core.Properties.Resources;

namespace ESRI.Solutions.RoadsAndHighways.Core.Helpers
{
    public static class CorePublicConsts
    {
        public const string ProductName = "RoadsAndHighways";

        /// <summary>
        /// Returns the localized resource text for an apply result; for example, Cancelled yields
        /// Resources.Cancelled.
        /// </summary>
        [SuppressMessage("Microsoft.Naming",
                         "CA1720: Identifiers should not contain type names",
                         MessageId = "int", Justification = "Enumeration naming failure")]
        public static string TranslateEnumTransCoreApplyReturnValues(EnumTransCoreApplyReturnValues enumValue)
        {
            string retValue;
            // Each named member is checked in turn. Any other value, such as an integer cast to
            // the enum that matches no member, falls through to Resources.NoReturnValueFound.
            if (enumValue == EnumTransCoreApplyReturnValues.Unknown)
                retValue = Resources.Unknown;
            else if (enumValue == EnumTransCoreApplyReturnValues.Debugging)
                retValue = Resources.Debugging;
            else if (enumValue == EnumTransCoreApplyReturnValues.Cancelled)
                retValue = Resources.Cancelled;
            else if (enumValue == EnumTransCoreApplyReturnValues.Failed)
                retValue = Resources.Failed;
            else if (enumValue == EnumTransCoreApplyReturnValues.Success)
                retValue = Resources.Success;
            else if (enumValue == EnumTransCoreApplyReturnValues.NoWork)
                retValue = Resources.NoWork;
            else
                retValue = Resources.NoReturnValueFound;
            return retValue;
        }

        /// <summary>
        /// Extension method on any enum value; it returns the Description attribute text if
        /// present, else the member name.
        /// </summary>
        public static string GetEnumDescription(this Enum value)
        {
            // Finds the field named by ToString. For a combined flags value or an undefined
            // number, ToString gives no member name, so GetField returns null and the next call
            // throws NullReferenceException.
            FieldInfo fi = value.GetType().GetField(value.ToString());

            var attributes =
                (DescriptionAttribute[]) fi.GetCustomAttributes(typeof(DescriptionAttribute), false);

            // Only the first Description attribute is used; a member without one falls back to its
            // plain name, so Success without an attribute yields "Success".
            if (attributes.Length > 0)
                return attributes[0].Description;

            return value.ToString();
        }
        #region "activity names"
        // ReSharper disable MemberCanBePrivate.Global
        public static readonly string ActivityNameCreateRoute = AdvancedLRS.Core.Properties.Resources.CreateRoute;
        public static readonly string ActivityNameRealignRoute = AdvancedLRS.Core.Properties.Resources.RealignRoute;
        public static readonly string ActivityNameReverseRoute = AdvancedLRS.Core.Properties.Resources.ReverseRoute;
        public static readonly string ActivityNameRetireRoute = AdvancedLRS.Core.Properties.Resources.RetireRoute;
        public static readonly string ActivityNameExtendRoute = AdvancedLRS.Core.Properties.Resources.ExtendRoute;
        public static readonly string ActivityNameReasignRoute = AdvancedLRS.Core.Properties.Resources.ReassignRoute;
        // ReSharper restore MemberCanBePrivate.Global
        #endregion

        public const double DefaultRouteSymWidth = 8;
        public const double MToleranceIfCpMIsInvalid = 0.0000001;
        public const double XyToleranceIfCpMIsInvalid = 0.0000001;
        public const double EpsilonZ = 0.0000001;
        // ReSharper disable MemberCanBePrivate.Global
        public static readonly Collection<esriFieldType> NonCopyFieldTypes
            = new Collection<esriFieldType> { esriFieldType.esriFieldTypeBlob, esriFieldType.esriFieldTypeOID, esriFieldType.esriFieldTypeGeometry };
        // ReSharper restore MemberCanBePrivate.Global
        #region progress dialog
        // ReSharper disable MemberCanBePrivate.Global
        public static readonly string ProgressDialogValidating = Resources.ValidationAndPreprocessing;
        public static readonly string ProgressDialogUpdatingCl = Resources.UpdatingCenterlines;
        public static readonly string ProgressDialogUpdatingClSeq = Resources.UpdatingCenterlineSequence;
        public static readonly string ProgressDialogUpdatingCp = Resources.UpdatingCalibrationPoints;
        public static readonly string ProgressDialogUpdatingRoute = Resources.UpdatingRoute;
        public static readonly string ProgressDialogUpdatingUpdatingEvents = Resources.UpdatingEvents;
        public static readonly string ProgressDialogUpdatingProcessing = Resources.Processing;
        // ReSharper restore MemberCanBePrivate.Global
        #endregion
    }
}
