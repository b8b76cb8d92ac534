using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI.Utils;
using ESRI.Solutions.RoadsAndHighways.Core.Helpers;
using ESRI.Solutions.RoadsAndHighways.UI.HelperClasses;
using ESRI.Solutions.RoadsAndHighways.Core;
using NLog;

namespace ESRI.Solutions.RoadsAndHighways.UI.Forms
{
    public class MultipleRouteIdFieldsInputForm : Form
    {
        private readonly IHighwaysToolsShared _ext;
        private readonly List<LabelAndInputControl> _inputControls = new List<LabelAndInputControl>();
        private readonly ICollection<IField> _routeIdFields;
        private readonly Network _network;
        private readonly string _separator;
        private readonly bool _isSeparatorSpecified;

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly string _inputIsNotCompatibleWithField = Properties.Resources.IncompatibleOrOutOfRange;
        private readonly string _inputContainsSeparator = Properties.Resources.ContainsSeparatorCharacter;
        private readonly string _nonNullableFollowsNullable = Properties.Resources.NonNullableCannotFollowNullableValues;

        private IContainer components;
        private Button buttonOK;
        private StatusStrip statusStrip;
        private ToolStripStatusLabel toolStripStatusLabel1;
        private Button buttonCancel;
        private ToolStripStatusLabel toolStripStatusLabelX;
        private ErrorProvider errorProvider;
        private Label appendedRouteId;
        private Label labelRouteId;
        private ErrorProvider warningProvider;
        private TableLayoutPanel tableLayoutPanel1;
        private FlowLayoutPanel flowLayoutPanel1;

        public Dictionary<string, string> RouteIdFieldNamesAndValues { get; private set; }
        public List<string> RouteIdValues { get; private set; }

        /// <summary>
        /// Form prompts for input fror multiple route id fields 
        /// </summary>
        /// <param name="ext"></param>
        /// <param name="network"></param>
        /// <param name="passedInRouteIdValues"></param>
        public MultipleRouteIdFieldsInputForm(IHighwaysToolsShared ext, Network network, List<string> passedInRouteIdValues, string passedInRouteId)
        {
            InitializeComponent();
            GlobalizationHelper.SetRightToLeft(this);
            GlobalizationHelper.SetRightToLeft(errorProvider);

            // Cancel is the default result, so closing the window any other way reports Cancel;
            // only buttonOK_Click sets OK, and only after validation passes.
            DialogResult = DialogResult.Cancel;

            _ext = ext;

            _network = network;

            _separator = _network.FieldSeparator;
            _isSeparatorSpecified = !string.IsNullOrEmpty(_separator);

            _routeIdFields = LrsRouteUtils.GetRouteIdFields(_ext.Lrs, _network);
            if (_routeIdFields == null)
            {
                MsgHelper.ShowProblemMesssage(Properties.Resources.DefinedRouteIDFieldNotFound, Properties.Resources.MissingField);
                Close();
                return;
            }

            AddControls(passedInRouteIdValues, passedInRouteId);
        }

        ~MultipleRouteIdFieldsInputForm()
        {
            if (!_inputControls.IsEmpty())
            {
                foreach (LabelAndInputControl control in _inputControls)
                {
                    control.InputControlTextChanged -= InputControlTextChanged;
                }
                _inputControls.Clear();
            }
        }

        #region form setup methods
        //Add controls to the form, on-the-fly
        private void AddControls(List<string> passedInRouteIdValues, string passedInRouteId)
        {
            // Explicit per-field values are used as given; the combined route id is parsed only
            // when that list is empty.
            List<string> routeIdVals = passedInRouteIdValues;

            //Route id field validity was previously checked so that it never was empty/null
            if (routeIdVals.IsEmpty())
            {
                //rid is split - default it is on the separator character
                routeIdVals = _network.ParseRouteId(passedInRouteId, _routeIdFields);
            }

            //Optional - whether field values for one field depand on field values for the other field
            ComboBox subtypeCBox = null;

            //A multivalued route id supposes the validity of the network route field names
            var routeFieldNames = _network.GetRouteFieldNames();
            // This ends as the bottom of the last input control. For example, with the label at Y
            // 10 and height 13, the start is 36; three controls of height 30 give 126, and the
            // form height becomes 251. If there are no route field names it stays 0 and the height
            // is 125.
            int yPos = 0;
            if (routeFieldNames != null)
            {
                //Find out if the events for this network are stored in one or multiple subtypes
                var subtypeTable = _ext.Lrs.FeatureWorkspace.OpenFeatureClass(_ext.Lrs.UserSchemaPrefix + _network.PersistedFeatureClassName.GetLocalTableName()) as ISubtypes;
                // A subtype network needs the feature class to have subtypes and one route field
                // to match the subtype field name, ignoring case.
                bool isSubtypeNetwork = subtypeTable != null && subtypeTable.HasSubtype &&
                                        routeFieldNames.Exists(nfn => nfn.Name.IsEqual(subtypeTable.SubtypeFieldName, StringComparison.OrdinalIgnoreCase));


                //a generic subtype value as default (meaning, not in the parsed rid)
                int? subtype = null;

                if (isSubtypeNetwork)
                {
                    //the actual subtype value - if such a field/column exists (should be there!)
                    //We've got a fixed order of routeid query name fields: subtypefield, one ore more route id fields 
                    //(followed by namisng conventions - e.g. sublc, state, county, council; rt_name3, subdir ...)
                    int rteSubtypeColIndex = routeFieldNames.FindIndex(nfn => nfn.Name.IsEqual(subtypeTable.SubtypeFieldName, StringComparison.OrdinalIgnoreCase));
                    // The subtype is read from the value at the subtype field's position in
                    // routeFieldNames. If that index is past the values, or the value is not an
                    // integer, the subtype stays null.
                    int subtypeVal;
                    if (rteSubtypeColIndex > -1 && rteSubtypeColIndex < routeIdVals.Count && int.TryParse(routeIdVals[rteSubtypeColIndex], out subtypeVal))
                        subtype = subtypeVal;
                }

                //Generate the controls one per route id field - initialize them
                //Add to the form right below the default rid lable
                yPos = labelRouteId.Location.Y + labelRouteId.Height * 2;

                //use the table layout panel x position
                //100% width across ...
                int xPos = tableLayoutPanel1.Location.X;

                for (int i = 0; i < routeFieldNames.Count; i++)
                {
                    //one control per route query name
                    //key - field name, initial value, field control properties from config
                    var networkFieldName = routeFieldNames[i];

                    //number of route ids, and it can be different than the number of route id fields -> NetworkFieldName count
                    string initVal = null;
                    // Missing trailing values leave later controls with a null initial value;
                    // surplus values are ignored.
                    if (i < routeIdVals.Count)
                        initVal = routeIdVals[i];

                    //Find the corresponding field
                    //Nomically it exists but if not, schema/data or code is wrong!
                    var routeIdField = _routeIdFields.FirstOrDefault(tmpField => tmpField.Name.IsEqual(networkFieldName.Name, StringComparison.OrdinalIgnoreCase));

                    //Some of the functionality requires the field length so set it here - not in the config
                    if (routeIdField != null && networkFieldName.FixedLength == 0)
                        networkFieldName.FixedLength = routeIdField.FieldLength();

                    LabelAndInputControl control = new LabelAndInputControl
                    {
                        Field = routeIdField,
                        NetworkFieldProperties = networkFieldName,
                        Network = _network,
                        PassedInRouteId = passedInRouteId,
                        Lrs = _ext.Lrs
                    };

                    //Assign lookup selection to support look up values
                    if (!string.IsNullOrEmpty(networkFieldName.LookupKeyField) && !string.IsNullOrEmpty(networkFieldName.LookupTableName))
                    {
                        // Without an openable lookup table no LookupSelection is set.
                        // SetErrorWhenLookupTableIsNotAccessible below then flags the control.
                        ITable lookupTable = networkFieldName.GetLookupTable(_ext.Lrs.FeatureWorkspace);
                        if (lookupTable != null)
                        {
                            var ds = new LookupTableDataSource(lookupTable, networkFieldName.LookupKeyField,
                                                               networkFieldName.LookupDisplayField);
                            control.LookupSelection = new LookupSelection(ds);
                        }
                    }
                    control.Init(subtypeTable, subtype, initVal);

                    // Subscribing only after Init keeps changes made while the initial value is
                    // set out of this handler. The combined label is built once after the loop.
                    control.InputControlTextChanged += InputControlTextChanged;

                    if (control.LookupValueIsMissing)
                    {
                        errorProvider.SetError(control.InputControl, Properties.Resources.CannotFindLookupValue);
                    }
                    // The result is ignored here. A blocking case shows through errorProvider,
                    // otherwise a warning is shown.
                    SetErrorWhenLookupTableIsNotAccessible(control.InputControl, networkFieldName);

                    //the subtype control is the only combobox right now (a lookup field with no associated lookup table)
                    if (control.IsSubtype)
                    {
                        // If more than one control reports IsSubtype, the last one is kept.
                        subtypeCBox = control.InputControl as ComboBox;
                    }

                    int yCoord;
                    //The first control is after the routeid label - we already cooked the y coordinate in the previous step
                    if (i == 0)
                    {
                        yCoord = yPos;
                    }
                    else
                    {
                        // Controls.Add appends, so the last control is the input control added in
                        // the previous iteration. Designer controls were added earlier, and the
                        // first iteration uses yPos instead.
                        var prevControl = Controls[Controls.Count - 1];
                        yCoord = prevControl.Location.Y + prevControl.Height;
                    }
                    var location = new System.Drawing.Point(xPos, yCoord);
                    control.Location = location;

                    //Have to add the controls to the form's controls in order to display them
                    Controls.Add(control);
                    //Horizontal stretch 
                    control.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);

                    _inputControls.Add(control);

                    //control height 
                    yPos += control.Height;
                }
            }
            PopulateLabelFromInputs();

            //We want to refresh the other combo boxes if the subtype one has changed
            //Similar to the main grider - tools that displays event features in composite tables for multiple subtypes
            //Controls can also contain non-subtype comboboxes so one more check ...
            if (subtypeCBox != null)
            {
                // This runs once with null args so the other controls get the domains of the
                // initial subtype before any user change. It then subscribes for later changes.
                HandleSubtypeChange(subtypeCBox, null);
                subtypeCBox.TextChanged += HandleSubtypeChange;
            }

            //125 to keep the size fairly the same
            Height = 125 + yPos;
        }

        /// <summary>
        /// Handle related fields' domain values and ranges
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleSubtypeChange(object sender, EventArgs e)
        {
            try
            {
                if (sender as ComboBox == null)
                    return;
                var selectedItem = (sender as ComboBox).SelectedItem;
                // This covers no selection or typed text that is not a ComboBoxItem; other
                // controls are then left as they are.
                if (selectedItem as LabelAndInputControl.ComboBoxItem == null)
                    return;

                //get the selected combo box value
                //The ComparboxItem holds both the actual value and the description
                var subtypeVal = (selectedItem as LabelAndInputControl.ComboBoxItem).Value.ToNullableInt();
                // A non-integer subtype value leaves the other controls' domains unchanged.
                if (!subtypeVal.HasValue)
                    return;
                int subtype = subtypeVal.Value;

                var subtypeTable = _ext.Lrs.FeatureWorkspace.OpenFeatureClass(_ext.Lrs.UserSchemaPrefix + _network.PersistedFeatureClassName.GetLocalTableName()) as ISubtypes;
                if (subtypeTable == null) return;
                foreach (LabelAndInputControl control in _inputControls)
                {
                    //the subtype control needs no subtype change event handling
                    string fieldName = control.FieldName;
                    // This skips the subtype control itself and controls without a field name.
                    if (string.IsNullOrEmpty(fieldName) || control.IsSubtype) continue;
 
                    //As the subtype control changed for the sender control
                    var codedValueDomain = subtypeTable.Domain[subtype, fieldName] as ICodedValueDomain;
                    control.SubtypeChanged(codedValueDomain);
                }
 
                // Domain changes can alter values, so errors are cleared and the combined label is
                // rebuilt.
                InputControlTextChanged(sender, e);
            }
            catch(Exception ex)
            {
                Logger.ErrorException("HandleSubtypeChange() failed: " + ex.Message, ex);
                // The exception is rethrown after logging, so the caller still sees the failure.
                throw;
            }
        }

        private void InputControlTextChanged(object sender, EventArgs e)
        {
            //clear any previous error for the input control
            SetStatusMsg(sender as Control, string.Empty);
            //clear previous error and error if not nullable
            SetStatusMsg(appendedRouteId, string.Empty);

            PopulateLabelFromInputs();
        }

        //The label area is for the user to see if the the entered route id is what he/she wanted it to be!
        private void PopulateLabelFromInputs()
        {
            var listTextBoxText = new List<string>();
            _inputControls.ForEach(fieldControl => listTextBoxText.Add(fieldControl.GetPaddedValue()));
            string separator = (_isSeparatorSpecified) ? _separator : string.Empty;
            // Padded values are joined in control order. For example, "01" and "0042" with "-"
            // give "01-0042"; with no separator they give "010042".
            appendedRouteId.Text = string.Join(separator, listTextBoxText.ToArray());
        }
        #endregion

        void buttonCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        void buttonOK_Click(object sender, EventArgs e)
        {
            bool isValid = ValidateTextInput();

            // On failure the dialog stays open with the messages shown; neither result property is
            // set.
            if (isValid)
            {
                PopulateRouteIdFieldNamesAndValues();
                PopulateRouteIdValues();
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        private void PopulateRouteIdFieldNamesAndValues()
        {
            RouteIdFieldNamesAndValues = new Dictionary<string, string>();

            _inputControls.ForEach(fieldControl =>
                                   {
                                       string fieldName = fieldControl.FieldName;
                                       // Empty field names are skipped and a repeated field name
                                       // keeps its first value. Empty text is stored as null.
                                       if (!string.IsNullOrEmpty(fieldName) && !RouteIdFieldNamesAndValues.ContainsKey(fieldName))
                                       {
                                           string val = fieldControl.TextValue;
                                           if (string.IsNullOrEmpty(val))
                                               val = null;
                                           RouteIdFieldNamesAndValues.Add(fieldName, val);
                                       }
                                   });
        }

        private void PopulateRouteIdValues()
        {
            RouteIdValues = new List<string>();
            // This keeps one entry per control in control order, including ones skipped by the
            // dictionary above, with empty text as null.
            _inputControls.ForEach(fieldControl =>
            {
                string val = fieldControl.TextValue;
                if (string.IsNullOrEmpty(val))
                    val = null;
                RouteIdValues.Add(val);
            });
        }

        #region validation
        //Input validation method - on a case-by-case approach
        private bool ValidateTextInput()
        {
            bool isValid = true;

            // With a separator the field boundaries are explicit, so no padding or length checks
            // are made. String values still must not contain the separator.
            if (_isSeparatorSpecified)
            {
                //Don not check for padding
                foreach (LabelAndInputControl control in _inputControls)
                {
                    var field = control.Field;
                    if (field == null)
                        continue;
                    var fieldProperties = control.NetworkFieldProperties;
                    var inputVal = control.TextValue;
                    var inputControl = control.InputControl;

                    if (string.IsNullOrEmpty(inputVal))
                    {
                        // An empty value is rejected if either the field or the network
                        // configuration disallows null.
                        if (!field.IsNullable || !fieldProperties.IsNullAllowed)
                        {
                            SetStatusMsg(inputControl, Properties.Resources.FieldCannotBeNull);
                            isValid = false;
                        }
                    }
                    else
                    {
                        // This uses else-if, so a value failing the type/range check gets only
                        // that message, not the separator one.
                        if (!field.CheckFieldValue(inputVal))
                        {
                            SetStatusMsg(inputControl, String.Format(_inputIsNotCompatibleWithField));
                            isValid = false;
                        }
                        else if (field.Type == esriFieldType.esriFieldTypeString && inputVal.Contains(_separator))
                        {
                            SetStatusMsg(inputControl, String.Format(_inputContainsSeparator));
                            isValid = false;
                        }
                    }
                }
            }
            else
            {
                // This flag carries across the loop and is never reset. Once an empty field not
                // padded for nulls is seen, every later non-empty field is rejected. For example,
                // with fields A, B, C, if A is empty and C is "5", then C is flagged.
                bool isNullable = false;

                //Check route field names values and field constraints for single-value route ids
                foreach (LabelAndInputControl control in _inputControls)
                {
                    Control inputControl = control.InputControl;

                    //the value as the user typed it in
                    string inputVal = control.TextValue;
                    // A null value counts as length 0.
                    int inputLen = inputVal?.Length ?? 0;

                    IField routeIdField = control.Field;

                    //The fields may not be attached to the table as there may be multiple tables for the same route id with different schemas
                    //So check the field before check its properties
                    if (routeIdField != null)
                    {
                        NetworkFieldName networkFieldProperties = control.NetworkFieldProperties;

                        //If the field values are padded there is no need to check if the leading/ending zeros are the right length
                        bool isPadded = IsPaddingSet(networkFieldProperties);
                        if (string.IsNullOrEmpty(inputVal))
                        {
                            if (!routeIdField.IsNullable || !networkFieldProperties.IsNullAllowed)
                            {
                                SetStatusMsg(inputControl, Properties.Resources.FieldCannotBeNull);
                                isValid = false;
                            }
                            else if (networkFieldProperties.IsPadNullValues == false)
                            {
                                // nulls do not have to be contiguous when padded because the NetworkFieldProperties are configurable before the ids are
                                // created - e.g. a state field (fips code) null only for guam - the two first characters of the composite rid
                                isNullable = true;
                            }
                        }
                        else
                        {
                            if (isNullable)
                            {
                                SetStatusMsg(inputControl, string.Format(_nonNullableFollowsNullable));
                                isValid = false;
                            }
                            if (!routeIdField.CheckFieldValue(inputVal))
                            {
                                SetStatusMsg(inputControl, String.Format(_inputIsNotCompatibleWithField));
                                isValid = false;
                            }
                            // isValid is cumulative over all earlier controls, so the length check
                            // is skipped after any earlier failure. A FixedLength of 0 falls back
                            // to the field length. For example, with FixedLength 0, a field length
                            // of 4 and input "123", the message gets 3 and 4.
                            if (isValid && !isPadded && networkFieldProperties.IsFixedLength)
                            {
                                int fieldLength = networkFieldProperties.FixedLength;
                                if (fieldLength == 0)
                                {
                                    fieldLength = routeIdField.FieldLength();
                                }
                                if (inputLen != fieldLength)
                                {
                                    SetStatusMsg(inputControl,
                                                 String.Format(Properties.Resources.InputValueToBeValue,
                                                                 inputLen, fieldLength));
                                    isValid = false;
                                }
                            }
                        }
                        // The old warning is cleared before the lookup access is checked again, so
                        // it does not linger.
                        warningProvider.SetError(inputControl, "");
                        // `|` binds tighter than `&&`, so this reads (no error on the control |
                        // isValid) && !SetErrorWhenLookupTableIsNotAccessible(...). The lookup
                        // check runs only when the left part is true; a blocking lookup error then
                        // makes isValid false.
                        if (string.IsNullOrEmpty(errorProvider.GetError(inputControl)) | isValid && !SetErrorWhenLookupTableIsNotAccessible(inputControl, networkFieldProperties))
                            isValid = false;
                    }
                }
            }
            return isValid;
        }

        // ReSharper disable InconsistentNaming
        private bool SetErrorWhenLookupTableIsNotAccessible(Control inputControl, NetworkFieldName networkFieldName)
        {
            //check that lookup table is accessible because for users without spatial db read access it will not be - network fields config may not be accurate
            bool isError;
            if (IsLookupTableSetButNotAccessible(networkFieldName, out isError))
            {
                // This is an error when a display field is configured or free values are not
                // allowed; otherwise it is only a warning and the input is still accepted.
                if (isError)
                {
                    SetStatusMsg(inputControl, Properties.Resources.CannotAccessLookupTable);
                    return false;
                }
                warningProvider.SetError(inputControl, Properties.Resources.CannotAccessLookupTable);
            }
            return true;
        }

        private bool IsPaddingSet(NetworkFieldName networkFieldName)
        {
            return networkFieldName != null && networkFieldName.IsPaddingEnabled;
        }
        // ReSharper restore InconsistentNaming

        /// <summary>
        /// set error message
        /// </summary>
        /// <param name="control"></param>
        /// <param name="msg"></param>
        private void SetStatusMsg(Control control, string msg)
        {
            // The status text is always replaced, even when control is null; an empty message
            // clears it.
            toolStripStatusLabel1.Text = msg;
            if (control != null)
                errorProvider.SetError(control, msg);
        }

        // ReSharper disable InconsistentNaming
        private bool IsLookupTableSetButNotAccessible(NetworkFieldName networkFieldName, out bool isError)
        {
            isError = false;
            // With no lookup configured, this returns false and isError stays false.
            if (networkFieldName == null || string.IsNullOrEmpty(networkFieldName.LookupKeyField) || string.IsNullOrEmpty(networkFieldName.LookupTableName))
            {
                return false;
            }
            if (networkFieldName.GetLookupTable(_ext.Lrs.FeatureWorkspace) == null)
            {
                isError = !string.IsNullOrEmpty(networkFieldName.LookupDisplayField) || !networkFieldName.AllowAnyLookupValue;
                return true;
            }
            return false;
        }
        // ReSharper restore InconsistentNaming
        #endregion

        #region designer
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(MultipleRouteIdFieldsInputForm));
            this.buttonOK = new Button();
            this.statusStrip = new StatusStrip();
            this.toolStripStatusLabelX = new ToolStripStatusLabel();
            this.toolStripStatusLabel1 = new ToolStripStatusLabel();
            this.buttonCancel = new Button();
            this.errorProvider = new ErrorProvider(this.components);
            this.labelRouteId = new Label();
            this.appendedRouteId = new Label();
            this.warningProvider = new ErrorProvider(this.components);
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.flowLayoutPanel1 = new FlowLayoutPanel();
            this.statusStrip.SuspendLayout();
            ((ISupportInitialize)(this.errorProvider)).BeginInit();
            ((ISupportInitialize)(this.warningProvider)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonOK
            // 
            resources.ApplyResources(this.buttonOK, "buttonOK");
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
            // 
            // statusStrip
            // 
            this.statusStrip.Items.AddRange(new ToolStripItem[] {
            this.toolStripStatusLabelX});
            resources.ApplyResources(this.statusStrip, "statusStrip");
            this.statusStrip.Name = "statusStrip";
            // 
            // toolStripStatusLabelX
            // 
            this.toolStripStatusLabelX.Name = "toolStripStatusLabelX";
            resources.ApplyResources(this.toolStripStatusLabelX, "toolStripStatusLabelX");
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            resources.ApplyResources(this.toolStripStatusLabel1, "toolStripStatusLabel1");
            // 
            // buttonCancel
            // 
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new EventHandler(this.buttonCancel_Click);
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            // 
            // labelRouteId
            // 
            resources.ApplyResources(this.labelRouteId, "labelRouteId");
            this.labelRouteId.Name = "labelRouteId";
            // 
            // appendedRouteId
            // 
            resources.ApplyResources(this.appendedRouteId, "appendedRouteId");
            this.appendedRouteId.Name = "appendedRouteId";
            // 
            // warningProvider
            // 
            this.warningProvider.ContainerControl = this;
            resources.ApplyResources(this.warningProvider, "warningProvider");
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.labelRouteId, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.appendedRouteId, 1, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // flowLayoutPanel1
            // 
            resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
            this.flowLayoutPanel1.Controls.Add(this.buttonCancel);
            this.flowLayoutPanel1.Controls.Add(this.buttonOK);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            // 
            // MultipleRouteIdFieldsInputForm
            // 
            this.AcceptButton = this.buttonOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.Controls.Add(this.flowLayoutPanel1);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.statusStrip);
            this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
            this.Name = "MultipleRouteIdFieldsInputForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.statusStrip.ResumeLayout(false);
            this.statusStrip.PerformLayout();
            ((ISupportInitialize)(this.errorProvider)).EndInit();
            ((ISupportInitialize)(this.warningProvider)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
