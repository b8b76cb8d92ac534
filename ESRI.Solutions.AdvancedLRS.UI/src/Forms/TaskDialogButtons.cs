namespace ESRI.Solutions.AdvancedLRS.UI.Forms
{
    ///<summary>Specifies which buttons a <para>TaskDialog</para> shows.</summary>
    public enum TaskDialogButtons
    {
        ///<summary>Yes and No</summary>
        YesNo = 0,
        ///<summary>Yes, No, and Cancel</summary>
        YesNoCancel,
        ///<summary>Okay and Cancel.</summary>
        OKCancel,
        ///<summary>Ok.</summary>
        OK,
        ///<summary>Close.</summary>
        Close,
        ///<summary>Cancel.</summary>
        Cancel,
        ///<summary>Nothing</summary>
        None,
    }
}
