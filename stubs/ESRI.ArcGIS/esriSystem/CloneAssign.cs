// Stand-in for the host application's API (not the real library): only what the parts call.
using System;
using System.Reflection;

namespace ESRI.ArcGIS.esriSystem
{
    /// <summary>IClone.Assign for the stand-in's classes: the target takes the state of a copy of the source.</summary>
    internal static class CloneAssign
    {
        internal static void Copy(IClone src, object target)
        {
            if (src == null)
                throw new ArgumentNullException("src");
            object copy = src.Clone();
            if (!target.GetType().IsInstanceOfType(copy))
                throw new ArgumentException("The source is not of the target's kind.", "src");
            for (Type type = target.GetType(); type != null && type != typeof(object); type = type.BaseType)
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    field.SetValue(target, field.GetValue(copy));
        }
    }
}
