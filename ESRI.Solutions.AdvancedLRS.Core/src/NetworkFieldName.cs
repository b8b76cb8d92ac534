/*
 * Holds the configuration for one named network field: fixed length, padding rules, null handling
 * and an optional lookup table with key and display fields. Each setting is an XML attribute for
 * XmlSerializer, and every setter raises PropertyChanged only when the value actually changes. The
 * lookup table is stored either as a name alone, which is opened through a feature workspace, or
 * as persisted IName bytes, which are reopened on their own. GetPaddedValue applies the padding
 * settings to a raw value.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;

namespace ESRI.Solutions.AdvancedLRS.Core
{
    /// <summary>
    /// Listeners should match PropertyChanged names against the Property* constants below, which
    /// are the only names this class raises.
    /// </summary>
    public class NetworkFieldName : INotifyPropertyChanged
    {
        public const string PropertyName = "Name";
        public const string PropertyFixedLength = "FixedLength";
        public const string PropertyIsFixedLength = "IsFixedLength";
        public const string PropertyIsPaddingEnabled = "IsPaddingEnabled";
        public const string PropertyPaddingCharacter = "PaddingCharacter";
        public const string PropertyPaddingPlace = "PaddingPlace";
        public const string PropertyIsPadNullValues = "IsPadNullValues";
        public const string PropertyIsNullAllowed = "IsNullAllowed";
        public const string PropertyLookupTable = "LookupTable";
        public const string PropertyLookupKeyField = "LookupKeyField";
        public const string PropertyLookupDisplayField = "LookupDisplayField";
        public const string PropertyAllowAnyLookupValue = "AllowAnyLookupValue";

        private string _name;
        private int _fixedLength;
        /// <summary>
        /// Defaults for a new instance: fixed length on, space as the padding character, any lookup
        /// value allowed; every other setting starts at its type's default.
        /// </summary>
        private bool _isFixedLength = true;
        private bool _isPaddingEnabled;
        private char _paddingCharacter = ' ';
        private PaddingPlace _paddingPlace;
        private bool _isPadNullValues;
        private bool _isNullAllowed;
        private string _lookupTableName;
        /// <summary>
        /// Persisted IName of the lookup table. When it is null, the table is treated as local and
        /// opened by name.
        /// </summary>
        private byte[] _lookupTableBytes;
        private string _lookupKeyField;
        private string _lookupDisplayField;
        private bool _allowAnyLookupValue = true;

        public NetworkFieldName() { }

        /// <summary>
        /// A null source leaves every field at its default. Fields are assigned directly, so no
        /// PropertyChanged events fire, and the byte array goes through the LookupTableXml setter
        /// so the new instance gets its own copy.
        /// </summary>
        public NetworkFieldName(NetworkFieldName copy)
        {
            if (copy == null)
                return;

            _name = copy._name;
            _fixedLength = copy._fixedLength;
            _isFixedLength = copy._isFixedLength;
            _isPaddingEnabled = copy._isPaddingEnabled;
            _paddingCharacter = copy._paddingCharacter;
            _paddingPlace = copy._paddingPlace;
            _isPadNullValues = copy._isPadNullValues;
            _isNullAllowed = copy._isNullAllowed;
            LookupTableXml = copy._lookupTableBytes;
            _lookupTableName = copy._lookupTableName;
            _lookupKeyField = copy._lookupKeyField;
            _lookupDisplayField = copy._lookupDisplayField;
            _allowAnyLookupValue = copy._allowAnyLookupValue;
        }

        [XmlAttribute]
        public string Name { get { return _name; } set { if (_name != value) { _name = value; NotifyPropertyChanged(PropertyName); } } }

        [XmlAttribute]
        public int FixedLength { get { return _fixedLength; } set { if (_fixedLength != value) { _fixedLength = value; NotifyPropertyChanged(PropertyFixedLength); } } }

        [XmlAttribute]
        public bool IsFixedLength { get { return _isFixedLength; } set { if (_isFixedLength != value) { _isFixedLength = value; NotifyPropertyChanged(PropertyIsFixedLength); } } }

        [XmlAttribute]
        public bool IsPaddingEnabled { get { return _isPaddingEnabled; } set { if (_isPaddingEnabled != value) { _isPaddingEnabled = value; NotifyPropertyChanged(PropertyIsPaddingEnabled); } } }

        [XmlAttribute]
        public char PaddingCharacter { get { return _paddingCharacter; } set { if (_paddingCharacter != value) { _paddingCharacter = value; NotifyPropertyChanged(PropertyPaddingCharacter); } } }

        [XmlAttribute]
        public PaddingPlace PaddingPlace { get { return _paddingPlace; } set { if (_paddingPlace != value) { _paddingPlace = value; NotifyPropertyChanged(PropertyPaddingPlace); } } }

        [XmlAttribute]
        public bool IsPadNullValues { get { return _isPadNullValues; } set { if (_isPadNullValues != value) { _isPadNullValues = value; NotifyPropertyChanged(PropertyIsPadNullValues); } } }

        [XmlAttribute]
        public bool IsNullAllowed { get { return _isNullAllowed; } set { if (_isNullAllowed != value) { _isNullAllowed = value; NotifyPropertyChanged(PropertyIsNullAllowed); } } }

        /// <summary>
        /// Raises the event under the "LookupTable" constant, not "LookupTableName".
        /// </summary>
        [XmlAttribute]
        public string LookupTableName { get { return _lookupTableName; } set { if (_lookupTableName != value) { _lookupTableName = value; NotifyPropertyChanged(PropertyLookupTable); } } }

        /// <summary>
        /// Serialized as base64, so the persisted IName survives a round trip through XML.
        /// </summary>
        [XmlAttribute(DataType = "base64Binary")]
        public byte[] LookupTableXml
        {
            get { return _lookupTableBytes; }
            set
            {
                // Null and zero-length input both become null, keeping "no bytes" to one state
                // that IsLookupTableLocal and GetLookupTable can test.
                if ((value == null) || (value.Length == 0))
                {
                    _lookupTableBytes = null;
                    return;
                }

                _lookupTableBytes = new byte[value.Length];
                value.CopyTo(_lookupTableBytes, 0);
            }
        }

        /// <summary>
        /// Returns null when no name is set, even if bytes are present. Without bytes it opens the
        /// table by name in the given workspace; with bytes it rebuilds the IName and opens that.
        /// Any exception, including one from a null workspace, is swallowed and ends in null.
        /// </summary>
        public ITable GetLookupTable(IFeatureWorkspace featureWorkspace)
        {
            if (string.IsNullOrEmpty(_lookupTableName)) return null;

            try
            {
                if ((LookupTableXml == null) || (LookupTableXml.Length == 0))
                    return featureWorkspace.OpenTable(_lookupTableName);

                var iName = PersistStream.Load(_lookupTableBytes, true) as IName;
                if (iName != null)
                    return iName.Open() as ITable;
#pragma warning disable 168
            }
            catch (Exception)
#pragma warning restore 168
            {
            }

            return null;
        }

        public void SetLookupTable(IName lookupTableIName)
        {
            // Old bytes are cleared first, so passing null removes the persisted reference but
            // leaves LookupTableName as it was.
            _lookupTableBytes = null;
            if (lookupTableIName == null) return;

            _lookupTableBytes = PersistStream.Save(lookupTableIName);

            // If opening fails, the bytes stay saved but the name is not updated.
            try
            {
                var dataset = lookupTableIName.Open() as IDataset;
                if (dataset != null)
                {
                    var workspacePath = dataset.Workspace.IfNotNull(w => w.PathName);
                    // The workspace path and the dataset name are joined with no separator.
                    LookupTableName = workspacePath + dataset.Name;
                }
            }
#pragma warning disable 168
            catch (Exception)
#pragma warning restore 168
            {
            }
        }

        /// <summary>
        /// Matches the test GetLookupTable uses to choose opening by name.
        /// </summary>
        public bool IsLookupTableLocal()
        {
            return (_lookupTableBytes == null) || (_lookupTableBytes.Length == 0);
        }

        [XmlAttribute]
        public string LookupKeyField { get { return _lookupKeyField; } set { if (_lookupKeyField != value) { _lookupKeyField = value; NotifyPropertyChanged(PropertyLookupKeyField); } } }

        [XmlAttribute]
        public string LookupDisplayField { get { return _lookupDisplayField; } set { if (_lookupDisplayField != value) { _lookupDisplayField = value; NotifyPropertyChanged(PropertyLookupDisplayField); } } }

        [XmlAttribute]
        public bool AllowAnyLookupValue { get { return _allowAnyLookupValue; } set { if (_allowAnyLookupValue != value) { _allowAnyLookupValue = value; NotifyPropertyChanged(PropertyAllowAnyLookupValue); } } }
        
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Only IsPaddingEnabled gates padding; IsFixedLength is not read here. Text is never
        /// truncated, and a FixedLength of zero or less returns the input unchanged before any
        /// negative count can arise.
        /// </summary>
        public string GetPaddedValue(string textToPad)
        {
            if (!IsPaddingEnabled) return textToPad;

            // This writes back through the property setter, so the first call may raise
            // PropertyChanged for PaddingPlace.
            if (PaddingPlace == PaddingPlace.Undefined)
                PaddingPlace = PaddingPlace.Left;

            int textLength = 0;
            if (textToPad != null)
                textLength = textToPad.Length;

            if (textLength >= FixedLength) return textToPad;
            // With IsPadNullValues off, null or empty input is returned as is, so null stays null.
            // With it on, null is treated as length 0 and becomes a string made only of padding
            // characters.
            if ((!IsPadNullValues) && (textLength == 0)) return textToPad;

            int paddingNeeded = FixedLength - textLength;
            switch (PaddingPlace)
            {
                case PaddingPlace.Left:
                    return new string(PaddingCharacter, paddingNeeded) + textToPad;
                case PaddingPlace.LeftAndRight:
                    // The odd character goes on the right: with FixedLength 5, "AB" and a space,
                    // paddingNeeded is 3, giving 1 left and 2 right, which yields " AB  ".
                    int leftPaddingNeeded = paddingNeeded / 2;
                    int rightPaddingNeeded = paddingNeeded - leftPaddingNeeded;
                    return new string(PaddingCharacter, leftPaddingNeeded) + textToPad + new string(PaddingCharacter, rightPaddingNeeded);
                case PaddingPlace.Right:
                    return textToPad + new string(PaddingCharacter, paddingNeeded);
            }

            return textToPad;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propertyName)
        {
            // Checked for null because the event has no subscribers by default.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
