namespace ESRI.Solutions.AdvancedLRS.Core.DAL
{
    /// <summary>
    /// Bits of the SQL privileges the current user holds on a dataset (as read from ISQLPrivilege).
    /// </summary>
    [System.Flags]
    internal enum EnumSdeSqlPriviliges
    {
        sdeSQLDelete = 8
    }
}
