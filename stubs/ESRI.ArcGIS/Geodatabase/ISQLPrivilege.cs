// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public interface ISQLPrivilege
    {
        void Grant(string UserName, int privileges, bool withGrant);
        void Revoke(string UserName, int privileges);
        int SQLPrivileges { get; }
    }
}
