/*
 * Reports a field missing from an event table. It carries the field name plus optional LRS,
 * network and event names that callers can use to build their own message. GetObjectData writes
 * the four strings under fixed keys, and the protected constructor reads them back under the same
 * keys. When a property is added or renamed, both methods must change together.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace ESRI.Solutions.AdvancedLRS.Core.Exceptions
{
    [Serializable]
    public class MissingEventFieldException : LrsException
    {
        public string MissingFieldName { get; private set; }

        public string ALRSName { get; set; }

        public string NetworkName { get; set; }

        public string EventName { get; set; }

        /// <summary>
        /// Calls the parameterless base constructor, so Message is the default Exception text and
        /// does not contain the field name. The three context names default to null.
        /// </summary>
        public MissingEventFieldException(string missingFieldName,
            string alrsName = null, string networkName = null, string eventName = null)
        {
            MissingFieldName = missingFieldName;
            ALRSName = alrsName;
            NetworkName = networkName;
            EventName = eventName;
        }

        protected MissingEventFieldException(SerializationInfo info, StreamingContext context)
            :base(info, context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            MissingFieldName = info.GetString("MissingFieldName");
            ALRSName = info.GetString("ALRSName");
            NetworkName = info.GetString("NetworkName");
            EventName = info.GetString("EventName");
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            // The base call stores the standard Exception data first; without it, Message and the
            // inner exception would be lost on deserialization.
            base.GetObjectData(info, context);
            info.AddValue("MissingFieldName", MissingFieldName);
            info.AddValue("ALRSName", ALRSName);
            info.AddValue("NetworkName", NetworkName);
            info.AddValue("EventName", EventName);
        }
    }
}
