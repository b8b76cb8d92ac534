using System;

namespace ESRI.Solutions.Transportation.DataValidation.UI
{
	using ESRI.ArcGIS.esriSystem;
	using ESRI.ArcGIS.Geodatabase;
	using ESRI.ArcGIS.Geoprocessing;

	/// <summary>
	/// Shared base for the LRS geoprocessing tools. It stores name, display name and help context,
	/// and supplies the licence check plus default no-op validation hooks that each tool overrides.
	/// </summary>
	public abstract class BaseGPFunction
	{
		#region Member Variables
		private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
		#endregion

		#region Constructor
		/// <summary>
		/// 
		/// </summary>
		/// <param name="name"></param>
		/// <param name="displayName"></param>
		/// <param name="helpContext"></param>
		protected BaseGPFunction(string name, string displayName, int helpContext)
		{
			Name = name;
			DisplayName = displayName;
			HelpContext = helpContext;
		}
		#endregion
		#region Public Properties
		/// <summary>
		/// 
		/// </summary>
		public UID DialogCLSID
		{
            // Returning null means no custom dialog is registered, so the geoprocessing framework
            // builds the tool dialog from ParameterInfo.
            get { return null; }
		}

		/// <summary>
		/// 
		/// </summary>
		public string DisplayName { get; private set; }

		/// <summary>
		/// 
		/// </summary>
		public string Name { get; private set; }

		/// <summary>
		/// 
		/// </summary>
		public int HelpContext { get; private set; }

		/// <summary>
		/// 
		/// </summary>
		public ESRI.ArcGIS.esriSystem.IName FullName
        {
			get 
            {
                // Any failure is logged with the tool name and then rethrown, so callers still see
                // why the name lookup failed.
                try
                {
                    IGPFunctionFactory gpFunctionFactory = new GeoprocessingFunctionFactory();
                    // The function factory looks the tool up by Name. Name must therefore match
                    // the name the factory registers, or this lookup fails.
                    return (ESRI.ArcGIS.esriSystem.IName)gpFunctionFactory.GetFunctionName(this.Name);
                }
                catch (Exception ex)
                {
                    Logger.ErrorException("Unable to get GP tool FullName for " + Name, ex);
                    throw;  // throw to caller to handle
                }
                
			}
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Returns an instance of IGPRendererProperties
		/// </summary>
		/// <remarks>If there is no property for the parameter, return null.</remarks>
		/// <param name="pParam">The parameter</param>
		/// <returns></returns>
		public object GetRenderer(IGPParameter pParam)
		{
            return null; // currently no parameters with custom renderers
		}

		/// <summary>
		/// 
		/// </summary>
		public string HelpFile
        {
            get { return GeoprocessingFunctionFactory.HelpFile; }
		}

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		public virtual bool IsLicensed()
		{
			bool isLicensed = false;

			// Any exception while checking licences is logged as a warning and the tool is
			// reported as unlicensed. The check never throws.
			try
			{
				IAoInitialize aoInit = new AoInitializeClass();

				esriLicenseProductCode prodCode = aoInit.InitializedProduct();

				// On ArcGIS Server the extension is only tested for availability. On other
				// products it must already be checked out.
				if (prodCode == esriLicenseProductCode.esriLicenseProductCodeArcServer)
				{
					
					var nwLicenseStatus = aoInit.IsExtensionCodeAvailable(prodCode, esriLicenseExtensionCode.esriLicenseExtensionCodeLocationReferencing);
					var liveRouteWSStatus = aoInit.IsExtensionCodeAvailable(prodCode, esriLicenseExtensionCode.esriLicenseExtensionCodeLocation);

					// Either of the two extensions is enough. A status of available or already
					// initialized both count.
					if (nwLicenseStatus == esriLicenseStatus.esriLicenseAvailable ||
						nwLicenseStatus == esriLicenseStatus.esriLicenseAlreadyInitialized ||
						liveRouteWSStatus == esriLicenseStatus.esriLicenseAvailable ||
						liveRouteWSStatus == esriLicenseStatus.esriLicenseAlreadyInitialized)
						{
							isLicensed = true;
						}
				}
				else
				{
					isLicensed = aoInit.IsExtensionCheckedOut(esriLicenseExtensionCode.esriLicenseExtensionCodeLocationReferencing) ||
									  aoInit.IsExtensionCheckedOut(esriLicenseExtensionCode.esriLicenseExtensionCodeLocation);
				}
			}
			catch (Exception ex)
			{
				Logger.WarnException("IsLicensed() failed", ex);
			}

			return isLicensed;
		}

		/// <summary>
		/// The metadata file path - defines the tool's UI
		/// </summary>
		public string MetadataFile
        {
			get
            {
                // Example: a Name of "RelocateEvents" gives MetadataFileDirectory +
                // "RelocateEvents_" + ToolAlias + ".xml". The directory value must end with a
                // separator.
                return GeoprocessingFunctionFactory.MetadataFileDirectory + Name + "_" + GeoprocessingFunctionFactory.ToolAlias + ".xml"; 
			}
		}

		/// <summary>
		/// called after parameter is changed by user
		/// </summary>
		/// <param name="paramValues"></param>
		/// <param name="envMgr"></param>
		/// <param name="messages"></param>
		public virtual void UpdateMessages(IArray paramValues, IGPEnvironmentManager envMgr, IGPMessages messages)
		{ }

		/// <summary>
		/// called immediately after validation
		/// </summary>
		/// <param name="paramValues"></param>
		/// <param name="envMgr"></param>
		public virtual void UpdateParameters(IArray paramValues, IGPEnvironmentManager envMgr)
		{ }

		/// <summary>
		/// Executed after the IGPFunction::UpdateParameters and IGPFunction::UpdateMessages methods.
		/// </summary>
		/// <param name="paramValues"></param>
		/// <param name="updateValues"></param>
		/// <param name="envMgr"></param>
		/// <returns></returns>
		public IGPMessages Validate(IArray paramValues, bool updateValues, IGPEnvironmentManager envMgr)
		{
			// Null is returned here, so nothing is validated at this level.
			return null;
		}
        #endregion
	}
}
