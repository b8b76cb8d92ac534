// Stand-in for the host application's API (not the real library): only what the parts call.
using System.Collections.Generic;

namespace ESRI.ArcGIS.Geodatabase
{
    /// <summary>
    /// The ordered messages of a tool run or of a parameter validation. Replace* of an index past
    /// the end grows the list with empty messages, as validation keeps one slot per parameter.
    /// </summary>
    public class GPMessagesClass : IGPMessages, IGPMessage
    {
        private readonly List<IGPMessage> _messages = new List<IGPMessage>();

        public int Count
        {
            get { return _messages.Count; }
        }

        public IGPMessage GetMessage(int index)
        {
            return _messages[index];
        }

        /// <summary>A copy of the messages as an array.</summary>
        public ESRI.ArcGIS.esriSystem.IArray Messages
        {
            get
            {
                var array = new ESRI.ArcGIS.esriSystem.ArrayClass();
                foreach (var m in _messages) array.Add(m);
                return array;
            }
        }

        public esriGPMessageType MaxSeverity
        {
            get
            {
                var max = esriGPMessageType.esriGPMessageTypeEmpty;
                foreach (var m in _messages)
                {
                    if (m.IsError()) return esriGPMessageType.esriGPMessageTypeError;
                    if (m.IsWarning()) max = esriGPMessageType.esriGPMessageTypeWarning;
                    else if (max == esriGPMessageType.esriGPMessageTypeEmpty && m.Type != esriGPMessageType.esriGPMessageTypeEmpty) max = esriGPMessageType.esriGPMessageTypeInformative;
                }
                return max;
            }
        }

        public void Add(IGPMessage message)
        {
            _messages.Add(message);
        }

        public void AddMessage(string message)
        {
            _messages.Add(Make(esriGPMessageType.esriGPMessageTypeInformative, 0, message));
        }

        public void AddWarning(string message)
        {
            _messages.Add(Make(esriGPMessageType.esriGPMessageTypeWarning, 0, message));
        }

        public void AddError(int errorCode, string message)
        {
            _messages.Add(Make(esriGPMessageType.esriGPMessageTypeError, errorCode, message));
        }

        public void AddAbort(string message)
        {
            _messages.Add(Make(esriGPMessageType.esriGPMessageTypeAbort, 0, message));
        }

        public void Replace(int index, IGPMessage message)
        {
            while (_messages.Count <= index) _messages.Add(new GPMessageClass());
            _messages[index] = message;
        }

        public void ReplaceMessage(int index, string message)
        {
            Replace(index, Make(esriGPMessageType.esriGPMessageTypeInformative, 0, message));
        }

        public void ReplaceWarning(int index, string message)
        {
            Replace(index, Make(esriGPMessageType.esriGPMessageTypeWarning, 0, message));
        }

        public void ReplaceError(int index, int errorCode, string message)
        {
            Replace(index, Make(esriGPMessageType.esriGPMessageTypeError, errorCode, message));
        }

        public void Clear()
        {
            _messages.Clear();
        }

        public void Remove(int index)
        {
            _messages.RemoveAt(index);
        }

        // As a single message the collection answers for its most severe entry.
        esriGPMessageType IGPMessage.Type
        {
            get { return MaxSeverity; }
            set { }
        }

        int IGPMessage.ErrorCode { get; set; }

        string IGPMessage.Description
        {
            get { return string.Join("\n", _messages.ConvertAll(m => m.Description)); }
            set { }
        }

        bool IGPMessage.IsError()
        {
            return MaxSeverity == esriGPMessageType.esriGPMessageTypeError;
        }

        bool IGPMessage.IsWarning()
        {
            return MaxSeverity == esriGPMessageType.esriGPMessageTypeWarning;
        }

        bool IGPMessage.IsInformational()
        {
            return MaxSeverity == esriGPMessageType.esriGPMessageTypeInformative;
        }

        private static IGPMessage Make(esriGPMessageType type, int code, string text)
        {
            return new GPMessageClass { Type = type, ErrorCode = code, Description = text };
        }
    }
}
