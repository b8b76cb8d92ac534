// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    public interface IObjectClass : IClass
    {
        string AliasName { get; }
        int ObjectClassID { get; }
        IEnumRelationshipClass get_RelationshipClasses(esriRelRole Role);
    }
}
