// Stand-in for the host application's API (not the real library): only what the parts call.
using System.Text;

namespace ESRI.ArcGIS.esriSystem
{
    /// <summary>Collects written JSON text in memory; the buffer is the text as UTF-8.</summary>
    public class JSONWriterClass : IJSONWriter
    {
        private StringBuilder _text;

        /// <summary>Starts a new, empty in-memory output.</summary>
        public void WriteToString()
        {
            _text = new StringBuilder();
        }

        public void WriteRaw(string text)
        {
            if (_text == null)
                _text = new StringBuilder();
            _text.Append(text);
        }

        public byte[] GetStringBuffer()
        {
            return Encoding.UTF8.GetBytes(_text == null ? string.Empty : _text.ToString());
        }
    }
}
