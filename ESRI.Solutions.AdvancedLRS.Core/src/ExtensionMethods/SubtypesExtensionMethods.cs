using System.Collections.Generic;
using System.Runtime.InteropServices;

using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core.DAL;

using NLog;

namespace ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods
{
	/// <summary>
	/// Contains {{ISubtypes}} extension methods
	/// </summary>
	public static class SubtypesExtensionMethods
	{
		// Attributes
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Get the subtypes contained in the IEnumSubtype of the {{ISubtypes}}
		/// </summary>
		/// <param name="subtypes">{{ISubtypes}} containing the {{IEnumSubtype}}.</param>
		/// <returns>{{List&lt;CodedValueSubtype&gt;}}</returns>
		public static List<CodedValueSubtype> GetSubtype(this ISubtypes subtypes)
		{
			if (subtypes == null)
				return null;

			// Reset is required because the enumerator may already have been advanced by an
			// earlier caller.
			IEnumSubtype enumSubtype = subtypes.Subtypes;
			enumSubtype.Reset();

			var codedValues = new List<CodedValueSubtype>();
			try
			{
				string subtypeValue;
				int subtypeCode;
				// A null name from Next marks the end of the enumeration.
				while ((subtypeValue = enumSubtype.Next(out subtypeCode)) != null)
					codedValues.Add(new CodedValueSubtype { Code = subtypeCode, Value = subtypeValue });
			}
			catch (COMException comExc)
			{
				Logger.WarnException(comExc.Message, comExc);
			}

			return codedValues;
		}

		/// <summary>
		/// Get the coded value subtype correspoding to the specified code.
		/// </summary>
		/// <param name="subtypes">{{ISubtypes}}.</param>
		/// <param name="code">Code to search for.</param>
		/// <param name="value">Value of the subtype if the code is found; otherwise <see langword="null"/>.</param>
		/// <returns>true if the code is found; false otherwise.</returns>
		public static bool TryGetValue(this ISubtypes subtypes, int code, out string value)
		{
			value = null;
			if (subtypes == null)
				return false;

			try
			{
				IEnumSubtype enumSubtype = subtypes.Subtypes;
				enumSubtype.Reset();

				string subtypeValue;
				int subtypeCode;
				// The first subtype whose code matches wins; the scan stops there.
				while ((subtypeValue = enumSubtype.Next(out subtypeCode)) != null)
				{
					if (code != subtypeCode)
						continue;

					value = subtypeValue;
					return true;
				}
			}
			catch (COMException comExc)
			{
				Logger.WarnException(comExc.Message, comExc);
			}

			return false;
		}
	}
}
