// Stand-in for the host application's API (not the real library): only what the parts call.
using System;
using System.IO;
using System.Runtime.InteropServices;
using ComStream = System.Runtime.InteropServices.ComTypes.IStream;
using STATSTG = System.Runtime.InteropServices.ComTypes.STATSTG;

namespace ESRI.ArcGIS.esriSystem
{
    /// <summary>A stream held in memory; it can be read back as the bytes written to it.</summary>
    public class MemoryBlobStreamClass : IMemoryBlobStream, IMemoryBlobStreamVariant, IStream, ComStream
    {
        private MemoryStream _data = new MemoryStream();

        public uint Size
        {
            get { return (uint)_data.Length; }
        }

        /// <summary>The stream takes a copy of cbSize bytes starting at pMem and reads from their start.</summary>
        public unsafe void AttachToMemory(ref byte pMem, uint cbSize, int bTransferOwnership)
        {
            byte[] copy = new byte[cbSize];
            fixed (byte* start = &pMem)
            {
                Marshal.Copy((IntPtr)start, copy, 0, (int)cbSize);
            }
            _data = new MemoryStream();
            _data.Write(copy, 0, copy.Length);
            _data.Position = 0;
        }

        public void ImportFromVariant(object data)
        {
            byte[] bytes = (byte[])data;
            _data = new MemoryStream();
            _data.Write(bytes, 0, bytes.Length);
            _data.Position = 0;
        }

        public void ExportToVariant(out object data)
        {
            data = _data.ToArray();
        }

        public void SaveToFile(string fileName)
        {
            File.WriteAllBytes(fileName, _data.ToArray());
        }

        public void LoadFromFile(string fileName)
        {
            ImportFromVariant(File.ReadAllBytes(fileName));
        }

        public void Read(byte[] pv, int cb, IntPtr pcbRead)
        {
            int read = _data.Read(pv, 0, cb);
            if (pcbRead != IntPtr.Zero)
                Marshal.WriteInt32(pcbRead, read);
        }

        public void Write(byte[] pv, int cb, IntPtr pcbWritten)
        {
            _data.Write(pv, 0, cb);
            if (pcbWritten != IntPtr.Zero)
                Marshal.WriteInt32(pcbWritten, cb);
        }

        public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition)
        {
            long position = _data.Seek(dlibMove, (SeekOrigin)dwOrigin);
            if (plibNewPosition != IntPtr.Zero)
                Marshal.WriteInt64(plibNewPosition, position);
        }

        public void SetSize(long libNewSize)
        {
            _data.SetLength(libNewSize);
        }

        public void CopyTo(ComStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten)
        {
            byte[] buffer = new byte[Math.Max(0, Math.Min(cb, _data.Length - _data.Position))];
            int read = _data.Read(buffer, 0, buffer.Length);
            pstm.Write(buffer, read, IntPtr.Zero);
            if (pcbRead != IntPtr.Zero)
                Marshal.WriteInt64(pcbRead, read);
            if (pcbWritten != IntPtr.Zero)
                Marshal.WriteInt64(pcbWritten, read);
        }

        public void Commit(int grfCommitFlags)
        {
        }

        public void Revert()
        {
        }

        public void LockRegion(long libOffset, long cb, int dwLockType)
        {
        }

        public void UnlockRegion(long libOffset, long cb, int dwLockType)
        {
        }

        public void Stat(out STATSTG pstatstg, int grfStatFlag)
        {
            pstatstg = new STATSTG { type = 2, cbSize = _data.Length };
        }

        /// <summary>
        /// A COM IStream clone reads the same bytes as its source through its own seek pointer.
        /// This stub gives the clone a copy, so a write through either one is not seen by the
        /// other.
        /// </summary>
        public void Clone(out ComStream ppstm)
        {
            MemoryBlobStreamClass copy = new MemoryBlobStreamClass();
            copy.ImportFromVariant(_data.ToArray());
            copy._data.Position = _data.Position;
            ppstm = copy;
        }
    }
}
