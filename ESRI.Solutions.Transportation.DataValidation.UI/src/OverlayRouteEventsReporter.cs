/*
 * Registers a second COM geoprocessing tool that reuses all parameter handling and execution of
 * RouteEventsOverlayer under its own name, display name and help context, and replaces only the
 * license rule.
 */
namespace ESRI.Solutions.Transportation.DataValidation.UI
{
	using System;
	using System.Runtime.InteropServices;

	using ESRI.ArcGIS.Geoprocessing;
	using ESRI.ArcGIS.esriSystem;
	using ESRI.Solutions.Transportation.DataValidation.UI.Properties;

	/// <summary>
	/// 
	/// </summary>
	[Guid("807b9f27-66e0-4270-be8e-2b2bdf22c46f")]
	[ClassInterface(ClassInterfaceType.None)]
	[ProgId("ESRI.Solutions.Transportation.DataValidation.UI.Geoprocessing.OverlayRouteEventsReporter")]
	[ComVisible(true)]
	public class OverlayRouteEventsReporter : RouteEventsOverlayer
	{
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
		public static string GPName = "ReportGenerationHelper";
		public static string GPDisplayName = Resources.ReportGenerationHelper;

		/// <summary>
		/// 
		/// </summary>
		#region Properties
		public static string Description
		{
			get { return Resources.InternalUseOnly; }
		}
		#endregion

		/// <summary>
		/// Goes through the three-argument RouteEventsOverlayer constructor so the base records
		/// this tool's own name and help context 23000016.
		/// </summary>
		public OverlayRouteEventsReporter()
			: base(GPName, GPDisplayName, 23000016)
		{
		}
		
		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public override bool IsLicensed()
		{
			// Replaces the base rule. On ArcGIS Server the tool needs the Location or Location
			// Referencing extension and, in addition, the Data Interoperability extension, each
			// counting when available or already initialized. For example, Location available but
			// Data Interoperability unavailable gives false.
			bool isLicensed = false;

			try
			{
                IAoInitialize aoInit = new AoInitializeClass();

                esriLicenseProductCode prodCode = aoInit.InitializedProduct();

                if (prodCode == esriLicenseProductCode.esriLicenseProductCodeArcServer)
                {
                    var liveRouteLicenseStatus = aoInit.IsExtensionCodeAvailable(prodCode, esriLicenseExtensionCode.esriLicenseExtensionCodeLocation);
                    var lrsNwLicenseStatus = aoInit.IsExtensionCodeAvailable(prodCode, esriLicenseExtensionCode.esriLicenseExtensionCodeLocationReferencing);
                    var advLRSOverlayLicense = aoInit.IsExtensionCodeAvailable(prodCode, esriLicenseExtensionCode.esriLicenseExtensionCodeDataInteroperabilitySupport);
 
                    if ((liveRouteLicenseStatus == esriLicenseStatus.esriLicenseAvailable ||
                        liveRouteLicenseStatus == esriLicenseStatus.esriLicenseAlreadyInitialized ||
                        lrsNwLicenseStatus == esriLicenseStatus.esriLicenseAvailable ||
                        lrsNwLicenseStatus == esriLicenseStatus.esriLicenseAlreadyInitialized) &&
                        (advLRSOverlayLicense == esriLicenseStatus.esriLicenseAvailable ||
                        advLRSOverlayLicense == esriLicenseStatus.esriLicenseAlreadyInitialized))
						{
							isLicensed = true;
						}
				}
				else
				{
                    // Any product other than ArcGIS Server is accepted without checking
                    // extensions, returning before isLicensed is read.
                    return true;
				}
			}
			catch (Exception ex)
			{
				// A failure in the license calls is logged as a warning and yields false, so
				// Execute reports the tool as not licensed.
				Logger.WarnException("IsLicensed() failed: " + ex.Message, ex);
			}

			return isLicensed;
		}
	}
}
