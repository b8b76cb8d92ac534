// Stand-in for the host application's API (not the real library): only what the parts call.
using System;

namespace ESRI.ArcGIS.esriSystem
{
    public interface IJSONObject
    {
        void AddString(string name, string value);
        void AddDouble(string name, double value);
        void AddDoubleEx(string name, double value, int precision);
        void AddLong(string name, int value);
        void AddBoolean(string name, bool value);
        void AddDate(string name, DateTime value);
        void AddNull(string name);
        void AddJSONObject(string name, IJSONObject value);
        void AddJSONArray(string name, IJSONArray value);
        string ToJSONString(IPropertySet props);
    }
}
