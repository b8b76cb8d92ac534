// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.SystemUI
{
    /// <summary>
    /// What the host hands a combo box: its application (Hook) and the list it shows. Add returns
    /// the cookie of the new item; Selected is -1 while nothing is selected.
    /// </summary>
    public interface IComboBoxHook
    {
        object Hook { get; }
        int Selected { get; }
        int Add(string item);
        void Select(int cookie);
        void Clear();
    }
}
