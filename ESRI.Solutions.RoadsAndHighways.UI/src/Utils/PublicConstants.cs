namespace ESRI.Solutions.RoadsAndHighways.UI.Utils
{
    using System;
    using System.Linq;
    using ESRI.Solutions.RoadsAndHighways.UI.Properties;
    
    //============= Public Constants  ===============
    public static class PublicConstants
    {
        //==========================================================
        /// <summary>Extension description.</summary>
        public static readonly string ExtensionDescription = string.Format("{0} 10.8.1\r\nCopyright ©1999-2020 Northwind Mapping Inc. All Rights Reserved\r\n\r\n{1}", ProductName, string.Format(Resources.ExtensionDescription, Environment.NewLine));

    
        /// <summary>Highway Roads and Highways extension Guid.</summary>
        public const string RoadsAndHighwaysExtensionGuid = "890e68af-008f-4f4d-83b1-985961a971c0";

        /// <summary>Roads and Highways extension Progid.</summary>
        public const string RoadsAndHighwaysExtensionProgId = "ESRI.Solutions.RoadsAndHighways.UI.RoadsAndHighwaysExtension";

        /// <summary>Product name.</summary>
        public const string ProductName = "Roads and Highways";

        /// <summary>Tools category.</summary>
        public const string ToolsCategory = "Roads and Highways";

        /// <summary>Route maintenance toolbar caption.</summary>
        public const string HighwayDataManagementToolbarCaption = "Roads and Highways";

        /// <summary>Route maintenance toolbar name.</summary>
        public const string HighwayDataManagementToolbarName = "RoadsAndHighwaysEditToolbar";
        //=====================================
        /// <summary>The redline graphic id.</summary>
        public const string RedlineGraphicId = "F3AC363D-8BD4-4973-9763-C342164F77E8";

        /// <summary>The source geometry graphic id.</summary>
        public const string SourceGeometryGraphicId = "B4646DCE-D512-4C3D-82D2-837BB16CD72B";

        /// <summary>The route segment overlap graphic id.</summary>
        public const string RouteSegmentOverlapGraphicId = "5E4F5983-EE38-4A8C-B700-9A6B79833637";

        /// <summary>The route lock graphic id.</summary>
        public const string RouteLockGraphicId = "950C499D-C79C-414B-A685-4E4C21CFAB3B";

        /// <summary>The calibration point graphic id.</summary>
        public const string CalPntGraphicId = "9BA0F58E-01D1-4DB0-A55D-7DCDBD9266B2";

        /// <summary>The from measure graphic id.</summary>
        public const string FromMeasureGraphicId = "50E641E2-E8CF-4DCE-868A-D05BCFC22FDF";

        /// <summary>The to measure graphic id.</summary>
        public const string ToMeasureGraphicId = "34DCC1F5-9DBE-4CC9-9C60-28ECEDBF6532";

        /// <summary>
        /// The second from measure graphic id.
        /// </summary>
        public const string FromMeasureGraphicId2 = "EAC2B4DC-F746-4494-BBB3-A8CE1DF12C39";

        /// <summary>The second to measure graphic id.</summary>
        public const string ToMeasureGraphicId2 = "02DF58EF-90EF-4AEE-80A9-DF6912FC1081";

        /// <summary>
        /// The generic measure graphic id.
        /// </summary>
        public const string GenericMeasureGraphicId = "C8E6A281-476E-4293-81B4-5F977498BB3B";

        /// <summary>The route graphic id.</summary>
        public const string RouteGraphicId = "270CCF7B-8F38-4DD2-9C5B-C20A9371094E";

        /// <summary>
        /// The source geometry order id.
        /// </summary>
        public const string SourceGeoOrderId = "6E3DD2C5-32BF-4CDA-9B1B-736BB0635586";

        //UID used to look up geo feature layers
        public const string UuidIGeoFeatureLayer = "{E156D7E5-22AF-11D3-9F99-00C04F6BC78E}";
    }
}
