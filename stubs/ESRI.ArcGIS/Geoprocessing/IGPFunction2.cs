// Stand-in for the host application's API (not the real library): only what the parts call.
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.ArcGIS.Geoprocessing
{
    /// <summary>A tool; it is also an IGPFunction, as the function factory hands tools out as such.</summary>
    public interface IGPFunction2 : IGPFunction
    {
        string Name { get; }
        string DisplayName { get; }
        IArray ParameterInfo { get; }
        UID DialogCLSID { get; }
        IName FullName { get; }
        string HelpFile { get; }
        int HelpContext { get; }
        string MetadataFile { get; }
        bool IsLicensed();
        object GetRenderer(IGPParameter pParam);
        IGPMessages Validate(IArray paramvalues, bool updateValues, IGPEnvironmentManager envMgr);
        void Execute(IArray paramvalues, ITrackCancel TrackCancel, IGPEnvironmentManager envMgr, IGPMessages message);
        void UpdateParameters(IArray paramvalues, IGPEnvironmentManager pEnvMgr);
        void UpdateMessages(IArray paramvalues, IGPEnvironmentManager pEnvMgr, IGPMessages Messages);
    }
}
