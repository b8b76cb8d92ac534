// Stand-in for the host application's API (not the real library): only what the parts call.
using System;
using System.Linq;
using System.Runtime.InteropServices;
using ComStream = System.Runtime.InteropServices.ComTypes.IStream;
using STATSTG = System.Runtime.InteropServices.ComTypes.STATSTG;

namespace ESRI.ArcGIS.esriSystem
{
    /// <summary>
    /// Writes whole objects to the stream it wraps and reads them back: an object is stored as its
    /// class id followed by what its IPersistStream.Save writes; a null object as an empty id.
    /// Reading creates an instance of the class with that id (from the loaded assemblies) and lets
    /// it Load itself. Plain reads and writes go straight to the wrapped stream.
    /// </summary>
    public class ObjectStreamClass : IObjectStream, IStream, ComStream
    {
        public IStream Stream { get; set; }

        private ComStream Inner
        {
            get
            {
                ComStream inner = Stream as ComStream;
                if (inner == null)
                    throw new InvalidOperationException("The object stream has no stream to work on.");
                return inner;
            }
        }

        public void SaveObject(object pUnk)
        {
            if (pUnk == null)
            {
                WriteGuid(Guid.Empty);
                return;
            }
            IPersistStream persist = pUnk as IPersistStream;
            if (persist == null)
                throw new COMException("The object cannot be written to a stream.", unchecked((int)0x80004002));
            Guid classId;
            persist.GetClassID(out classId);
            WriteGuid(classId);
            persist.Save(this, 0);
        }

        public object LoadObject(ref Guid riid, object pUnkOuter)
        {
            byte[] idBytes = new byte[16];
            Inner.Read(idBytes, idBytes.Length, IntPtr.Zero);
            Guid classId = new Guid(idBytes);
            if (classId == Guid.Empty)
                return null;
            Type type = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(GetTypes)
                .FirstOrDefault(t => t.IsClass && !t.IsAbstract && t.GUID == classId && t.GetConstructor(Type.EmptyTypes) != null);
            if (type == null)
                throw new COMException("No class is registered for " + classId.ToString("B") + ".", unchecked((int)0x80040154));
            object instance = Activator.CreateInstance(type);
            ((IPersistStream)instance).Load(this);
            return instance;
        }

        private static Type[] GetTypes(System.Reflection.Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (System.Reflection.ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null).ToArray();
            }
        }

        private void WriteGuid(Guid id)
        {
            byte[] bytes = id.ToByteArray();
            Inner.Write(bytes, bytes.Length, IntPtr.Zero);
        }

        public void Read(byte[] pv, int cb, IntPtr pcbRead) { Inner.Read(pv, cb, pcbRead); }
        public void Write(byte[] pv, int cb, IntPtr pcbWritten) { Inner.Write(pv, cb, pcbWritten); }
        public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition) { Inner.Seek(dlibMove, dwOrigin, plibNewPosition); }
        public void SetSize(long libNewSize) { Inner.SetSize(libNewSize); }
        public void CopyTo(ComStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten) { Inner.CopyTo(pstm, cb, pcbRead, pcbWritten); }
        public void Commit(int grfCommitFlags) { Inner.Commit(grfCommitFlags); }
        public void Revert() { Inner.Revert(); }
        public void LockRegion(long libOffset, long cb, int dwLockType) { Inner.LockRegion(libOffset, cb, dwLockType); }
        public void UnlockRegion(long libOffset, long cb, int dwLockType) { Inner.UnlockRegion(libOffset, cb, dwLockType); }
        public void Stat(out STATSTG pstatstg, int grfStatFlag) { Inner.Stat(out pstatstg, grfStatFlag); }
        public void Clone(out ComStream ppstm) { Inner.Clone(out ppstm); }
    }
}
