using System;
using System.Drawing;
using System.Windows.Forms;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.RoadsAndHighways.UI.HelperClasses;

namespace ESRI.Solutions.RoadsAndHighways.UI.Forms
{
    /// <summary>
    /// One route id field of a multi-field route id: a label with the field name and an input
    /// control for its value. The subtype field gets a drop-down list of the subtypes, every other
    /// field a text box (with look-up suggestions when a lookup table is set).
    /// </summary>
    public partial class LabelAndInputControl : UserControl
    {
        /// <summary>
        /// An entry of the drop-down list: the stored value and the text shown for it.
        /// </summary>
        public class ComboBoxItem
        {
            public ComboBoxItem(string value, string description)
            {
                Value = value;
                Description = description;
            }

            public string Value { get; private set; }
            public string Description { get; private set; }

            public override string ToString()
            {
                return Description;
            }
        }

        private const int LabelWidth = 120;

        private Control _inputControl;

        public IField Field { get; set; }
        public NetworkFieldName NetworkFieldProperties { get; set; }
        public Network Network { get; set; }
        public string PassedInRouteId { get; set; }
        public Lrs Lrs { get; set; }
        public LookupSelection LookupSelection { get; set; }

        /// <summary>
        /// The text box or drop-down list that holds the value; null before Init.
        /// </summary>
        public Control InputControl
        {
            get { return _inputControl; }
        }

        /// <summary>
        /// True when this field is the subtype field of the network feature class.
        /// </summary>
        public bool IsSubtype { get; private set; }

        /// <summary>
        /// True when Init got a value that the lookup table has no display value for.
        /// </summary>
        public bool LookupValueIsMissing { get; private set; }

        /// <summary>
        /// Raised, with the input control as sender, whenever the text of the input control changes.
        /// </summary>
        public event EventHandler InputControlTextChanged;

        public LabelAndInputControl()
        {
            InitializeComponent();
        }

        public string FieldName
        {
            get
            {
                if (Field != null)
                    return Field.Name;
                return NetworkFieldProperties != null ? NetworkFieldProperties.Name : null;
            }
        }

        /// <summary>
        /// The value of the field: the code of the selected list entry, or the typed text. With a
        /// lookup table that does not allow any value, the typed display text is turned into its key.
        /// </summary>
        public string TextValue
        {
            get
            {
                var comboBox = _inputControl as ComboBox;
                if (comboBox != null)
                {
                    var item = comboBox.SelectedItem as ComboBoxItem;
                    return item != null ? item.Value : comboBox.Text;
                }

                if (_inputControl == null)
                    return null;

                if (LookupSelection != null && NetworkFieldProperties != null && !NetworkFieldProperties.AllowAnyLookupValue)
                    return LookupSelection.GetKeyValue(_inputControl.Text);

                return _inputControl.Text;
            }
        }

        /// <summary>
        /// The value padded as the network field configuration asks (see NetworkFieldName.GetPaddedValue).
        /// </summary>
        public string GetPaddedValue()
        {
            string value = TextValue;
            return NetworkFieldProperties != null ? NetworkFieldProperties.GetPaddedValue(value) : value;
        }

        /// <summary>
        /// Builds the label and the input control and shows initVal in it. subtype is the current
        /// subtype of the route (null when not known); it picks the coded values suggested for the field.
        /// </summary>
        public void Init(ISubtypes subtypeTable, int? subtype, string initVal)
        {
            string fieldName = FieldName;
            string labelText = Field != null && !string.IsNullOrEmpty(Field.AliasName) ? Field.AliasName : fieldName;
            lblFieldName.Text = labelText;

            IsSubtype = subtypeTable != null && subtypeTable.HasSubtype && !string.IsNullOrEmpty(fieldName) &&
                        string.Equals(fieldName, subtypeTable.SubtypeFieldName, StringComparison.OrdinalIgnoreCase);

            if (IsSubtype)
            {
                var comboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
                IEnumSubtype subtypes = subtypeTable.Subtypes;
                subtypes.Reset();
                int code;
                string name = subtypes.Next(out code);
                while (!string.IsNullOrEmpty(name))
                {
                    var item = new ComboBoxItem(code.ToString(), name);
                    comboBox.Items.Add(item);
                    if (initVal != null && item.Value == initVal.Trim())
                        comboBox.SelectedItem = item;
                    name = subtypes.Next(out code);
                }
                SetInputControl(comboBox);
            }
            else
            {
                var textBox = new TextBox();
                if (LookupSelection != null)
                {
                    string displayValue = LookupSelection.GetDisplayValue(initVal);
                    LookupValueIsMissing = !string.IsNullOrEmpty(initVal) && string.IsNullOrEmpty(displayValue);
                    textBox.Text = string.IsNullOrEmpty(displayValue) ? initVal : displayValue;
                    textBox.AutoCompleteMode = AutoCompleteMode.Suggest;
                    textBox.AutoCompleteSource = AutoCompleteSource.CustomSource;
                    textBox.AutoCompleteCustomSource = null;
                }
                else
                {
                    textBox.Text = initVal;
                    if (subtypeTable != null && subtype.HasValue && !string.IsNullOrEmpty(fieldName))
                        SuggestCodedValues(textBox, subtypeTable.get_Domain(subtype.Value, fieldName) as ICodedValueDomain);
                    else if (Field != null)
                        SuggestCodedValues(textBox, Field.Domain as ICodedValueDomain);
                }
                SetInputControl(textBox);
            }
        }

        /// <summary>
        /// The subtype of the route changed: the codes of the field's domain for the new subtype
        /// are suggested from now on. The subtype field itself and look-up fields keep theirs.
        /// </summary>
        public void SubtypeChanged(ICodedValueDomain codedValueDomain)
        {
            var textBox = _inputControl as TextBox;
            if (IsSubtype || textBox == null || LookupSelection != null)
                return;

            SuggestCodedValues(textBox, codedValueDomain);
        }

        private static void SuggestCodedValues(TextBox textBox, ICodedValueDomain codedValueDomain)
        {
            if (codedValueDomain == null)
            {
                textBox.AutoCompleteMode = AutoCompleteMode.None;
                textBox.AutoCompleteCustomSource = null;
                return;
            }

            var codes = new AutoCompleteStringCollection();
            for (int i = 0; i < codedValueDomain.CodeCount; i++)
            {
                object value = codedValueDomain.get_Value(i);
                if (value != null)
                    codes.Add(value.ToString());
            }
            textBox.AutoCompleteCustomSource = codes;
            textBox.AutoCompleteSource = AutoCompleteSource.CustomSource;
            textBox.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
        }

        private void SetInputControl(Control inputControl)
        {
            if (_inputControl != null)
            {
                _inputControl.TextChanged -= InputControl_TextChanged;
                Controls.Remove(_inputControl);
            }

            _inputControl = inputControl;
            _inputControl.Location = new Point(LabelWidth, 4);
            _inputControl.Width = Math.Max(50, Width - LabelWidth - 3);
            _inputControl.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            _inputControl.TextChanged += InputControl_TextChanged;
            Controls.Add(_inputControl);
        }

        private void InputControl_TextChanged(object sender, EventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox != null && LookupSelection != null)
                LookupSelection.RefreshAutoCompleteList(textBox);

            if (InputControlTextChanged != null)
                InputControlTextChanged(sender, e);
        }
    }
}
