using System;
using System.IO;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.esriSystem;
using System.Runtime.Serialization.Formatters.Binary;
using NLog;

namespace ESRI.Solutions.AdvancedLRS.Core.Utils
{
    /// <summary>
    /// Serialize Object to IPersistStream, some ArcObjects, such as raster catalog, represents itself as a table object that would require 
    /// your developer to know each object type in order to persist and de-serialize. The serialization used means to know the ARChive's full 
    /// namespace and assembly path. This is this is a very tight tie, so if you update your archive to a more recent version of the product, 
    /// assemblies will change, thus breaking the code. If your developer manages the storage and retrieval using reflection techniques, and sets 
    /// the binary serialize ‘Bind to’ assembly, it is possible to cross versions much more seamlessly.
    /// </summary>
    [ComVisible(false)]
    internal sealed class PersistStream
    {
        public const string IID_IUnknown = "00000000-0000-0000-C000-000000000046";
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private static System.Reflection.Assembly ResolveEventHandler(object sender, ResolveEventArgs args)
        {
            // Check the loaded assemblies for a match
            AppDomain currentDomain = AppDomain.CurrentDomain;
            foreach (System.Reflection.Assembly assembly in currentDomain.GetAssemblies())
            {
                if (args.Name.Split(",".ToCharArray())[0].ToUpper() == assembly.FullName.Split(",".ToCharArray())[0].ToUpper())
                {
                    return assembly;
                }
            }
            // Not found. return null
            return null;
        }

        /// <summary>
        /// Get the object from a type System.Runtime.InteropServices.ComTypes.IStream
        /// </summary>
        /// <param name="stream">System.Runtime.InteropServices.ComTypes.IStream - object returned from IXMLAttribute BLOB or Fields Value</param>
        /// <returns>Object else returns null</returns>
        internal static object Load(System.Runtime.InteropServices.ComTypes.IStream stream)
        {
            try
            {
                if (stream == null)
                    return null;

                unsafe
                {
                    UInt64 pcbRead;
                    IntPtr pcbReadPtr = new IntPtr(&pcbRead);
                    byte[] lengthBuffer = new byte[4];
                    stream.Read(lengthBuffer, lengthBuffer.Length, pcbReadPtr);
                    Int32 streamSize = BitConverter.ToInt32(lengthBuffer, 0);
                    byte[] buffer = new byte[streamSize];
                    stream.Read(buffer, streamSize, pcbReadPtr);
                    AppDomain @this = AppDomain.CurrentDomain;
                    @this.AssemblyResolve += ResolveEventHandler;
                    object objFinal = null;
                    try
                    {
                        using (MemoryStream ms = new MemoryStream(buffer))
                        {
                            objFinal = new BinaryFormatter().Deserialize(ms);
                        }
                    }
                    finally
                    {
                        @this.AssemblyResolve -= ResolveEventHandler;    
                    }
                    return objFinal;
                }
            }
            catch (Exception ex)
            {
                _logger.ErrorException(ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// Set the Object from a type System.Runtime.InteropServices.ComTypes.IStream
        /// </summary>
        /// <param name="stream">System.Runtime.InteropServices.ComTypes.IStream - object returned from IXMLAttribute BLOB or Fields Value</param>
        /// <param name="data">Any serializable object</param>
        /// <returns>Nothing</returns>
        internal static void Save(System.Runtime.InteropServices.ComTypes.IStream stream, object data)
        {
            if (stream == null)
                return;

            if (data == null)
                return;

            byte[] buffer = null;
            using (MemoryStream ms = new MemoryStream())
            {
                BinaryFormatter binaryFormatter = new BinaryFormatter();
                binaryFormatter.Serialize(ms, data);
                buffer = ms.ToArray();
            }
            byte[] lengthBuffer = BitConverter.GetBytes(buffer.Length);
            stream.Write(lengthBuffer, lengthBuffer.Length, IntPtr.Zero);
            stream.Write(buffer, buffer.Length, IntPtr.Zero);
        }

        /// <summary>
        /// Gets the ArcObject persisted object, with in the object (ensure knowledge of the subsystem type before passing in, usually the 
        /// object key word of subsystem)
        /// </summary>
        /// <param name="bytes">An array of bytes representing the IStream. Usually a query value from a Geodatabase's XMLAttribute or ITable table row</param>
        /// <returns>Null if an error, else object persisted into the bytes</returns>
        internal static object Load(byte[] bytes, bool suppressLogging = false)
        {
            if (bytes == null)
                return null;

            try
            {
                AppDomain @this = AppDomain.CurrentDomain;
                @this.AssemblyResolve += ResolveEventHandler;

                object objArcobject = null;
                IObjectStream pObjectStream = null;
                IMemoryBlobStream pBlobStream = null;
                try
                {
                    pObjectStream = new ObjectStreamClass();
                    pBlobStream = new MemoryBlobStreamClass();
                    ((IMemoryBlobStreamVariant)pBlobStream).ImportFromVariant(bytes);
                    pObjectStream.Stream = (IStream)pBlobStream;
                    Guid guidUnknown = new Guid(PersistStream.IID_IUnknown);
                    objArcobject = pObjectStream.LoadObject(ref guidUnknown, null);
                }
                finally
                {
                    if (pObjectStream != null)
                        Marshal.ReleaseComObject(pObjectStream);
                    if (pBlobStream != null) 
                        Marshal.ReleaseComObject(pBlobStream);

                    @this.AssemblyResolve -= ResolveEventHandler;   
                }

                return objArcobject;
            }
            catch (Exception ex)
            {
                // This code is here provided for full backwards compatibilty
                try
                {
                    object objFinal = LoadTableDepricated(bytes);
                    ESRI.ArcGIS.esriSystem.IName pName = objFinal as IName;
                    string nameToLog = null;
                    if (pName != null && ! string.IsNullOrEmpty(pName.NameString))
                    {
                        nameToLog = pName.NameString;
                    }
                    else
                    {
                        ESRI.ArcGIS.Geodatabase.IDatasetName pDataSetName = objFinal as ESRI.ArcGIS.Geodatabase.IDatasetName;
                        if (pDataSetName != null)
                            nameToLog = pDataSetName.Name;
                    }

                    _logger.Debug("Deserialized Event Table '" + nameToLog + "' was in the deprecated format.");
                    return objFinal;
                }
                catch
                {
                    if (!suppressLogging)
                    {
                        _logger.ErrorException(ex.Message, ex);
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Saves an object in an array of bytes, ensure the object being persisted is in the assembly search path at compile time
        /// </summary>
        /// <param name="data">Acceptable types are any arcobject that can be represented as IPersistStream</param>
        /// <returns>Returns an array of bytes persisted from the data object past into the function</returns>
        internal static byte[] Save(object data)
        {
            if (data == null)
                return null;

            byte[] bytes = null;
            IObjectStream objectStream = new ObjectStreamClass();
            MemoryBlobStreamClass memoryBlobStream = new MemoryBlobStreamClass();
            try
            {
                objectStream.Stream = (IStream)memoryBlobStream;
                objectStream.SaveObject(data);

                object byteObj;
                (memoryBlobStream).ExportToVariant(out byteObj);

                // copy bytes from the object to the buffer

                bytes = new byte[((byte[])byteObj).Length];
                ((byte[])byteObj).CopyTo(bytes, 0);
            }
            finally
            {
                if (objectStream != null) 
                    Marshal.ReleaseComObject(objectStream);
                if (memoryBlobStream != null) 
                    Marshal.ReleaseComObject(memoryBlobStream);
            }

            return bytes;
        }

        private static object LoadTableDepricated(byte[] bytes)
        {
            if (bytes == null)
                return null;

            if (bytes.Length == 0)
                return null;

            IObjectStream pObjectStream = null;
            IMemoryBlobStream pBlobStream = null;
            GCHandle pinHandle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                byte refType = bytes[0];

                pObjectStream = new ObjectStreamClass();
                pBlobStream = new MemoryBlobStreamClass();
                pBlobStream.AttachToMemory(ref bytes[1], Convert.ToUInt32(bytes.Length - 1), 0);
                pObjectStream.Stream = (IStream)pBlobStream;

                // Could call through IPersistStream to load table. However, some datasets
                // do not have valid loads (like raster catalog). So have to
                // instantiate based on the type saved off in the blob.

                IName pName;

                switch (refType)
                {
                    case 1:
                        pName = new ESRI.ArcGIS.Geodatabase.TableNameClass();
                        break;

                    case 2:
                        pName = new ESRI.ArcGIS.DataSourcesGDB.FgdbTableNameClass();
                        break;

                    case 3:
                        pName = new ESRI.ArcGIS.Geodatabase.FeatureClassNameClass();
                        break;

                    case 4:
                        pName = new ESRI.ArcGIS.DataSourcesGDB.FgdbFeatureClassNameClass();
                        break;

                    case 5:
                        pName = new ESRI.ArcGIS.Geodatabase.RasterCatalogNameClass();
                        break;

                    default:
                        pName = new ESRI.ArcGIS.Geodatabase.TableNameClass();
                        break;
                }

                // Load the data into the type we recognize. This is required since a raster catalog
                // does not have a valid load call from the data object

                ((ESRI.ArcGIS.esriSystem.IPersistStream)pName).Load((IStream)pObjectStream);

                return pName;
            }
            finally
            {
                if (pObjectStream != null)
                    Marshal.ReleaseComObject(pObjectStream);

                if (pBlobStream != null)
                    Marshal.ReleaseComObject(pBlobStream);

                pinHandle.Free();
            }
        }
    }
}
