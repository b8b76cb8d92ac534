namespace ESRI.Solutions.AdvancedLRS.UI.Extension
{
    using ArcGIS.esriSystem;
    using ESRI.Solutions.AdvancedLRS.UI.Properties;

    /// <summary>
    /// Holds one IAoInitialize and one extension code, and caches the checkout result in
    /// _extensionStatus so repeated calls do not check out the extension again.
    /// </summary>
    public sealed class LicenseInitializer
    {
        #region Message Resources
    
        /// <summary>
        /// Message strings.
        /// </summary>
        private static readonly string MessageNoLicensesRequested = Resources.NoLicensesRequested;
        private static readonly string MessageProductAvailable = Resources.ProductAvailable;
        private static readonly string MessageProductNotLicensed = Resources.ProductNotLicensed;
        private static readonly string MessageExtensionAvailable = Resources.ExtensionAvailable;
        private static readonly string MessageExtensionNotLicensed = Resources.ExtensionNotLicensed;
        private static readonly string MessageExtensionFailed = Resources.ExtensionFailed;
        private static readonly string MessageExtensionUnavailable = Resources.ExtensionUnavailable;

        #endregion
        
        /// <summary>
        /// Local members
        /// </summary>
        private readonly IAoInitialize _aoInit = new AoInitializeClass();
        
        /// <summary>
        /// Local member fields
        /// </summary>
        private esriLicenseStatus _extensionStatus = esriLicenseStatus.esriLicenseNotInitialized;
        /// <summary>
        /// Set once by the constructor; every checkout, check-in and status query uses this code.
        /// </summary>
        private esriLicenseExtensionCode _extensionCode;
        #region Constructors

        public LicenseInitializer(esriLicenseExtensionCode extensionCode)
        {
            _extensionCode = extensionCode;
    
        }

        #endregion
                //Make sure that the required extension is checked out
        public bool IsExtensionCheckedOut()
        {
            // Asks IAoInitialize directly instead of the cached _extensionStatus, so the answer
            // reflects the live license state.
            return _aoInit.IsExtensionCheckedOut(_extensionCode);
        }
        #region Public Methods

        public esriLicenseProductCode InitializedProduct
        {
            get
            {
                try
                {
                    return _aoInit.InitializedProduct();
                }
                catch
                {
                    // Zero stands for "no product initialized". GetExtensionLicense relies on this
                    // value to stop before requesting the extension.
                    return 0;
                }
            }
        }

        ///<summary>Checkout an extension license.</summary>
        ///<returns>True is the extension has been checked out, false otherwise.</returns>
        public bool GetExtensionLicense() //set _extensionCode before calling
        {
            // first check that a license have been initialized
            esriLicenseProductCode productCode = InitializedProduct;
            // Without an initialized product there is nothing to check the extension against, so
            // the cached status is left untouched.
            if (productCode == 0)
                return false;

            // check if we already have an extension
            if (_extensionStatus == esriLicenseStatus.esriLicenseCheckedOut || _extensionStatus == esriLicenseStatus.esriLicenseAlreadyInitialized)
                return true;

            // request a license for the given extension
            _extensionStatus = _aoInit.IsExtensionCodeAvailable(productCode, _extensionCode);
            // Checkout is attempted only when the extension is reported available. Otherwise the
            // availability status (for example unavailable) stays cached and the method returns
            // false.
            if (_extensionStatus == esriLicenseStatus.esriLicenseAvailable)
                _extensionStatus = _aoInit.CheckOutExtension(_extensionCode);

            // return what we got from the server
            return _extensionStatus == esriLicenseStatus.esriLicenseCheckedOut;
        }

        ///<summary>Return a classified license.</summary>
        ///<remarks>If you do not include this method you will get invalid licenses because you keep
        ///checking out a license for each call to checkExtension and when your done with the license
        ///others will not be able to access the license because ou did not properly return the license.
        ///This member should be called when you are done using the extension (e.g. on Disconnect).</remarks>
        public void ReturnExtensionLicense()
        {
            // nothing todo if we do not hold the license
            if (_extensionStatus == esriLicenseStatus.esriLicenseNotInitialized)
                return;

            // return only liceneses we checked out - not already initialized ones
            // i.e. we are handling extension loading before initialization license checkouts
            if (_aoInit.CheckInExtension(_extensionCode) == esriLicenseStatus.esriLicenseCheckedIn)
                _extensionStatus = esriLicenseStatus.esriLicenseCheckedIn;  // got it back
        }
        #endregion

        #region Messages

        /// <summary>
        /// Generates a message when a product is requested for use.
        /// </summary>
        /// <param name="licInfo">License information class.</param>
        /// <param name="code">The requested product code.</param>
        /// <param name="status">The current license status.</param>
        /// <returns>A string message of usable that occurred during product initialization.</returns>
        private string ReportInformation(ILicenseInformation licInfo, esriLicenseProductCode code, esriLicenseStatus status)
        {

            string productName = string.Empty;
            try
            {
                productName = licInfo.GetLicenseProductName(code);
            }
            catch
            {
                // If the name lookup throws, the enum name is used, so a message can still be
                // built.
                productName = code.ToString();
            }
            string message = string.Empty;

            // CheckedOut and AlreadyInitialized both count as usable. Every other status is
            // reported as not licensed.
            switch (status)
            {
                case esriLicenseStatus.esriLicenseCheckedOut:
                case esriLicenseStatus.esriLicenseAlreadyInitialized:
                    message = string.Format(MessageProductAvailable, productName);
                    break;
                default:
                    message = string.Format(MessageProductNotLicensed, productName);
                    break;
            }

            return message;
        }

        ///<summary>Generates a message when a product extension is requested for use.</summary>
        ///<param name="licInfo">License information class.</param>
        ///<param name="code">The requested extension code.</param>
        ///<param name="status">The current license status.</param>
        ///<returns>A string message of usable that occurred during product initialization.</returns>
        private string ReportInformation(ILicenseInformation licInfo,
                                         esriLicenseExtensionCode code, esriLicenseStatus status)
        {

            string extensionName = string.Empty;
            try
            {
                extensionName = licInfo.GetLicenseExtensionName(code);
            }
            catch
            {
                // If the name lookup throws, the enum name is used instead.
                extensionName = code.ToString();
            }
            string message = string.Empty;

            switch (status)
            {
                case esriLicenseStatus.esriLicenseCheckedOut:
                case esriLicenseStatus.esriLicenseAlreadyInitialized:
                    message = string.Format(MessageExtensionAvailable, extensionName);
                    break;
                case esriLicenseStatus.esriLicenseUnavailable:
                    message = string.Format(MessageExtensionUnavailable, extensionName);
                    break;
                case esriLicenseStatus.esriLicenseFailure:
                    message = string.Format(MessageExtensionFailed, extensionName);
                    break;
                // A checked-in extension produces an empty message.
                case esriLicenseStatus.esriLicenseCheckedIn:
                    break;
                default:
                    message = string.Format(MessageExtensionNotLicensed, extensionName);
                    break;
            }

            return message;
        }

        #endregion
    }
}
