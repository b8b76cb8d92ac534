// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.Geodatabase
{
    /// <summary>
    /// Shared part of the stand-in data values (feature layer, table view, data elements): the
    /// catalog path as text, and the data object itself (a layer, feature class or table) when the
    /// value was made from one (IGPUtilities.MakeGPValueFromObject). Setting the text drops the object.
    /// </summary>
    public abstract class GPDataValueBase : GPValueBase
    {
        private object _dataObject;

        public object DataObject
        {
            get { return _dataObject; }
            set
            {
                _dataObject = value;
                var ds = value as IDataset;
                if (ds != null) SetText(CatalogPathOf(ds));
            }
        }

        public override bool IsEmpty()
        {
            return _dataObject == null && base.IsEmpty();
        }

        public override void Empty()
        {
            _dataObject = null;
            base.Empty();
        }

        protected override bool Parse(string text)
        {
            _dataObject = null;
            return base.Parse(text);
        }

        private static string CatalogPathOf(IDataset ds)
        {
            string ws = null;
            try { ws = ds.Workspace != null ? ds.Workspace.PathName : null; } catch { }
            return string.IsNullOrEmpty(ws) ? ds.Name : System.IO.Path.Combine(ws, ds.Name);
        }
    }
}
