// Stand-in for the host application's API (not the real library): only what the parts call.
namespace ESRI.ArcGIS.SystemUI
{
    public interface IComboBox
    {
        int DropDownHeight { get; }
        string DropDownWidth { get; }
        bool Editable { get; }
        string HintText { get; }
        bool ShowCaption { get; }
        string Width { get; }
        void OnEditChange(string editString);
        void OnEnter();
        void OnFocus(bool set);
        void OnSelChange(int cookie);
    }
}
