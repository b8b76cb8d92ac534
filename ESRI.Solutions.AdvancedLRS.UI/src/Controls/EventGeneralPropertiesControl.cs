/*
 * Lets a user define a new LRS event or edit an existing one: where its feature class or table
 * comes from, its table name and alias, and its parent network. Setting ResultedEvent, Networks or
 * ParentNetwork refreshes the form at once. InitializeControls lays out the form for a new or
 * existing, local or external event, and the radio and browse handlers record the chosen source in
 * EventCreationProperties. EventTableChanged is raised with the chosen fields and NetworkChanged
 * with the picked network, and ValidateControl copies the typed names into ResultedEvent before
 * checking them against the geodatabase. Lrs must be set before ResultedEvent, and for new events
 * EventCreationProperties must be set before the source changes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ESRI.ArcGIS.CatalogUI;
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Catalog;
using System.Text.RegularExpressions;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using ESRI.Solutions.AdvancedLRS.UI.ExtensionMethods;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.GeoDatabaseUI;

namespace ESRI.Solutions.AdvancedLRS.UI.Controls
{
	public class EventGeneralPropertiesControl : UserControl
	{
		/// <summary>
		/// Passed to the error message box helper so caught exceptions are logged as well as shown.
		/// </summary>
		private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

		#region Events

		/// <summary>
		/// Raised with the chosen table's fields, or with null fields when a brand-new feature
		/// class is chosen, so listeners can rebuild their field lists.
		/// </summary>
		public event EventTableChangeEventHandler EventTableChanged;

		/// <summary>
		/// Raised only when the user picks a network, not while PopulateNetworksComboBox refills
		/// the list.
		/// </summary>
		public event NetworkChangeEventHandler NetworkChanged;

		protected virtual void OnEventTableChanged(EventTableChangedArgs e)
		{
			if (EventTableChanged != null)
			{
				EventTableChanged(this, e);
			}
		}

		protected virtual void OnNetworkChanged(NetworkChangedArgs e)
		{
			if (NetworkChanged != null)
			{
				NetworkChanged(this, e);
			}
		}

		#endregion

		#region Fields

		/// <summary>
		/// The event being edited. SetCurrentProperties briefly sets this to null while it runs.
		/// </summary>
		private EventTable _resultedEvent;
		private List<Network> _networks;
		/// <summary>
		/// Also overwritten by cbNetwork_SelectedIndexChanged whenever the combo selection changes,
		/// including during repopulation.
		/// </summary>
		private Network _parentNetwork;
		/// <summary>
		/// True only inside PopulateNetworksComboBox. It stops selection changes made in code from
		/// showing warnings or raising NetworkChanged.
		/// </summary>
		private bool _isInitializing;

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets a project event.
		/// </summary>
		public EventTable ResultedEvent
		{
			get
			{
				return _resultedEvent;
			}

			set
			{
				_resultedEvent = value;
				// Does nothing when Lrs is still null, so assign Lrs first.
				SetCurrentProperties();
			}
		}

		/// <summary>
		/// Holds the chosen source and the table names picked in the browse dialog. The source
		/// handlers write to it without a null check, so a new event needs it assigned before
		/// InitializeControls or any source change.
		/// </summary>
		internal EventCreationProperties EventCreationProperties { get; set; }

		/// <summary>
		/// Gets or sets existing networks.
		/// </summary>
		public List<Network> Networks
		{
			get
			{
				return _networks;
			}

			set
			{
				_networks = value;
				// Rebuilds the list and filters it by the current event's IsLocal, so set
				// ResultedEvent first if the filter matters.
				PopulateNetworksComboBox();
			}
		}

		/// <summary>
		/// Gets or sets a parent network.
		/// </summary>
		public Network ParentNetwork
		{
            get
            {
                return _parentNetwork;
            }
            set
            {
                _parentNetwork = value;
                // Reselects this network in the rebuilt combo when its NetworkId is present.
                PopulateNetworksComboBox();
            }
		}

		/// <summary>
		/// Gets or sets a value indicating if current event is new or existing.
		/// </summary>
		public bool IsNewEvent { get; set; }

        /// <summary>
        /// Gets or sets Advanced LRS.
        /// </summary>
        public Lrs Lrs { get; set; }

        /// <summary>
        /// Gets or sets sibling branches.
        /// </summary>
		private List<Lrs> SiblingLrss { get; set; }

		#endregion

		internal void InitializeControls()
		{
			// An existing event keeps its name. The name box shows the feature class name for
			// featurized events and the table name otherwise, and the source choice is hidden.
			if (!IsNewEvent)
			{
                txtNewFeatureClassName.Text = ResultedEvent.IsFeaturized ? ResultedEvent.FeatureClassName : ResultedEvent.TableName;
				txtNewFeatureClassAlias.Text = ResultedEvent.Name;
				txtNewFeatureClassName.ReadOnly = true;
				pnEventSource.Visible = false;

                lblNewFeatureClassName.Text = ResultedEvent.IsFeaturized
                                                  ? Properties.Resources.FeatureClassNameLabel
                                                  : Properties.Resources.ExternalTableNameLabel;
                lblNewFeatureClassAlias.Text = ResultedEvent.IsFeaturized
                                                   ? Properties.Resources.FeatureClassAliasLabel
                                                   : Properties.Resources.AliasLabel;
			}
			else
			{
				// The three source radios act as a marker for the mode already set up: any checked
				// means local, none checked means external. Each branch returns early when its
				// mode is already in place, which also skips the panel visibility and combo
				// refresh below.
				if (ResultedEvent.IsLocal)
				{
					if (rbCreateNewFC.Checked || rbImportSchema.Checked || rbUseExistingFC.Checked)
						return;

					// A local event with no source chosen (after an external setup cleared them)
					// falls back to creating a new feature class.
					rbCreateNewFC.Checked = true;
                    EventCreationProperties.EventSource = EventSource.NewFeatureClass;
                    EventCreationProperties.ExistingTableName = null;
                    EventCreationProperties.SchemaTableName = null;
				}
				else
				{
					if (!rbCreateNewFC.Checked && !rbImportSchema.Checked && !rbUseExistingFC.Checked)
						return;

                    lblNewFeatureClassName.Text = Properties.Resources.EventTableLabel;
                    lblNewFeatureClassAlias.Text = Properties.Resources.EventNameLabel;

					lblExistingFCName.Visible = false;
					txtExistingFeatureClassName.Visible = false;
					lblNewFeatureClassAlias.Visible = true;
					txtNewFeatureClassAlias.Visible = true;
					btnExternalTable.Visible = true;
					btnBrowse.Visible = false;

					// Unchecking all three radios both hides the local choices and marks external
					// mode as set up, so a repeat call returns early instead of clearing the
					// user's text again.
					rbCreateNewFC.Checked = false;
					rbImportSchema.Checked = false;
					rbUseExistingFC.Checked = false;

					txtExistingFeatureClassName.Text = "";
					// Clearing this box fires txtNewFeatureClassName_TextChanged, which also
					// blanks ResultedEvent.FeatureClassName.
					txtNewFeatureClassName.Text = "";

                    EventCreationProperties.EventSource = EventSource.ExternalEvent;
					EventCreationProperties.ExistingTableName = null;
					EventCreationProperties.SchemaTableName = null;
					txtNewFeatureClassName.ReadOnly = true;
				}

				// Only local events can choose a source or view tolerances. External events use a
				// picked table.
				pnEventSource.Visible = ResultedEvent.IsLocal;
				btnToleranceProperties.Visible = ResultedEvent.IsLocal;

                PopulateNetworksComboBox();
			}
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public EventGeneralPropertiesControl()
		{
			// The designer checks rbCreateNewFC, so a fresh control starts in the
			// new-feature-class source.
			InitializeComponent();

            // allow radio button text to grow as needed by content
            rbCreateNewFC.SetSize();
		    rbImportSchema.SetSize();
		    rbUseExistingFC.SetSize();

            // Defaults to a new event. Callers editing an existing one set this to false before
            // InitializeControls.
            IsNewEvent = true;
            
            PopulateNetworksComboBox();
        }

        private void PopulateNetworksComboBox()
		{
			// Raised before the list is cleared, because clearing and selecting fire
			// SelectedIndexChanged. The finally block makes sure it is reset even if a network
			// throws.
			_isInitializing = true;
			try
			{
				// When no network list was given, the combo keeps its current items.
				if (_networks != null)
				{
					cbNetwork.Items.Clear();

				    bool useShapedNetworksOnly = true; // reset to default, in case ResulteEvent is null
                    if (_resultedEvent != null)
                        useShapedNetworksOnly = _resultedEvent.IsLocal;

					// Derived networks are never listed. External events (IsLocal false) get only
					// networks whose SupportsLines is false. For example, with a derived network
					// A, a line network B and a non-line network C, a local event lists B and C
					// and an external event lists only C.
					foreach (Network network in _networks)
					{
                        if (!network.IsDerived) // hide derived networks
                            if (useShapedNetworksOnly || !(network.SupportsLines))
						        cbNetwork.Items.Add(network);
					}

					cbNetwork.DisplayMember = "Name";
				}

				// With a list present, the item whose NetworkId matches is selected, and with no
				// match the selection is left as it is. With an empty list the parent network is
				// shown as the only choice.
				if (_parentNetwork != null)
				{
					if (cbNetwork.Items.Count > 0)
					{
						for (int i = 0; i < cbNetwork.Items.Count; i++)
						{
							if ((cbNetwork.Items[i] as Network).NetworkId == _parentNetwork.NetworkId)
							{
								cbNetwork.SelectedIndex = i;
								break;
							}
						}
					}
					else
					{
						cbNetwork.Items.Clear();
						cbNetwork.Items.Add(_parentNetwork);
						cbNetwork.DisplayMember = "Name";
						cbNetwork.SelectedIndex = 0;
					}
				}
			}
			finally
			{
				_isInitializing = false;
			}
		}


        private void SetCurrentProperties()
        {
            // Nothing happens until both the event and the LRS are known, so this also runs from
            // the ResultedEvent setter with partial state.
            if (_resultedEvent == null || Lrs == null) return;

            txtExistingFeatureClassName.Text = _resultedEvent.Name;

            using (var releaser = new ComReleaser())
            {
                // The external table is opened from the LRS workspace with the user schema prefix.
                // If it cannot be opened, the fields are left as they were and no event is raised.
                ITable vwTable = _resultedEvent.GetExternalTable(Lrs.FeatureWorkspace, Lrs.UserSchemaPrefix);
                if (vwTable == null) return;

                releaser.ManageLifetime(vwTable);

                // With _resultedEvent set to null, PopulateTableFields cannot change IsLocal or
                // TableName here. The event is put back right after.
                EventTable saved = _resultedEvent;
                _resultedEvent = null;
                PopulateTableFields(vwTable);
                _resultedEvent = saved;

                // Raised inside the releaser scope, so listeners read the fields while the table
                // is still held.
                OnEventTableChanged(new EventTableChangedArgs(vwTable.Fields));
            }
        }

        private void PopulateTableFields(ITable table)
        {
            // Marks the event local when the table lives in the LRS workspace, comparing both
            // workspace path names case-insensitively. Empty paths never match.
            if (table == null || Lrs == null) return;

            try
            {
                // check to ensure table is Local, ie, no schema prefix, which is a Dbms property only set when table is instantiated
                var dbTable = table as IDataset;
                var srcWorkspace = Lrs.FeatureWorkspace as IWorkspace;
                if (srcWorkspace != null && dbTable != null && dbTable.Workspace != null)
                {
                    string featureWsPath = srcWorkspace.PathName;
                    string tablePath = dbTable.Workspace.PathName;
                    if (!string.IsNullOrEmpty(featureWsPath) && !string.IsNullOrEmpty(tablePath) && featureWsPath.ToLower() == tablePath.ToLower())
                    {
                        if (_resultedEvent != null) // is already null in some circumstances where called
                        {
                            _resultedEvent.IsLocal = true;
                            _resultedEvent.TableName = dbTable.Name;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Failures are shown to the user and not rethrown, so the caller carries on.
                MessageBoxHelper.ShowErrorMesssageBox(Logger, exc);
            }
        }

		/// <summary>
		/// Validates control.
		/// </summary>
		/// <returns>True if control input is valid, false otherwise.</returns>
		public bool ValidateControl()
		{
			// The typed names are written into ResultedEvent before any check, so the event keeps
			// them even when validation fails.
			ResultedEvent.Name = txtNewFeatureClassAlias.Text;

			if (IsNewEvent)
			{
				ResultedEvent.FeatureClassName =  txtNewFeatureClassName.Text.GetLocalTableName();
				ResultedEvent.TableName = txtNewFeatureClassName.Text.GetLocalTableName();
			    // Dropping InternalTableName for the new and import sources stops an earlier
			    // browse pick from being kept. The import table set by the browse handler replaces
			    // it later.
			    if (rbCreateNewFC.Checked || rbImportSchema.Checked)
			    {
			        ResultedEvent.InternalTableName = null; // if import submitted, will get replaced with import table
			    }
			}

			if (string.IsNullOrEmpty(txtNewFeatureClassName.Text))
			{
                MessageBox.Show(Properties.Resources.ProvideEventFeatureClassName, 
                                Properties.Resources.MissingEventFeatureClassName,
                                MessageBoxButtons.OK, 
                                MessageBoxIcon.Warning);
				return false;
			}

			if (string.IsNullOrEmpty(txtNewFeatureClassAlias.Text))
			{
                MessageBox.Show(Properties.Resources.ProvideEventAlias, 
                                Properties.Resources.MissingEventAlias,
                                MessageBoxButtons.OK, 
                                MessageBoxIcon.Warning);
				return false;
			}

			// The alias may hold only word characters, hyphens, underscores and spaces. For
			// example, "Speed Limit-2" passes and "Speed/Limit" fails.
			var regExpr = new Regex(@"[^\w\-_ ]");
			if (regExpr.IsMatch(txtNewFeatureClassAlias.Text))
			{
                MessageBox.Show(Properties.Resources.EventNameSpecialCharactersNotAllowed, 
                                Properties.Resources.EventNameHasSpecialCharacters,
                                MessageBoxButtons.OK, 
                                MessageBoxIcon.Warning);
				return false;
			}

			// An existing event's name cannot be changed, so only the alias checks above apply to
			// it.
			if (!IsNewEvent)
				return true;

			// Unlike the alias, this pattern also rejects spaces. It checks the schema-source box,
			// which is unused when an existing feature class is chosen.
			regExpr = new Regex(@"[^\w\-_]");
			if (rbUseExistingFC.Checked == false && regExpr.IsMatch(txtExistingFeatureClassName.Text))
			{
                MessageBox.Show(Properties.Resources.EventFeatureClassSpecialCharactersNotAllowed, 
                                Properties.Resources.EventFeatureClassHasSpecialCharacters,
                                MessageBoxButtons.OK, 
                                MessageBoxIcon.Warning);
				return false;
			}

			if (rbImportSchema.Checked && string.IsNullOrEmpty(txtExistingFeatureClassName.Text))
			{
                MessageBox.Show(Properties.Resources.SelectTableOrFeatureClassForEventSchema, 
                                Properties.Resources.MissingSchemaTable,
                                MessageBoxButtons.OK, 
                                MessageBoxIcon.Warning);
				return false;
			}

			if (IsNewEvent)
			{
				// The geodatabase field checker suggests a name that is valid for the LRS
				// workspace. When it differs from the typed name, the user may accept it, and that
				// also updates the text box, or cancel validation.
				var fieldChecker = new FieldCheckerClass();
				fieldChecker.ValidateWorkspace = Lrs.FeatureWorkspace as IWorkspace;

				string validatedName;
				fieldChecker.ValidateTableName(ResultedEvent.FeatureClassName, out validatedName);
				if (!validatedName.IsEqual(ResultedEvent.FeatureClassName))
				{
                    if (MessageBox.Show(string.Format(Properties.Resources.FeatureClassNameNotValidForWorkspace, 
                                                        ResultedEvent.FeatureClassName, validatedName),
                                        Properties.Resources.ALRS,
                                        MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        txtNewFeatureClassName.Text = validatedName;
                        ResultedEvent.FeatureClassName = validatedName;
                    }
                    else
                    {
                        return false;
                    }
				}
			}

            // An existing feature class cannot be used if any LRS branch already uses it as a
            // calibration, centerline, network, event or intersection class.
            if (ResultedEvent.IsLocal && rbUseExistingFC.Checked)
                if (IsFeatureClassAlreadyInUse(txtExistingFeatureClassName.Text.GetLocalTableName()))
				{
                    MessageBox.Show(Properties.Resources.DuplicateFeatureClass, 
                                    Properties.Resources.ALRS,
                                    MessageBoxButtons.OK, 
                                    MessageBoxIcon.Warning);
                    return false;
				}

            // The alias must not clash with another LRS entity. The event's own EventId is passed
            // so that its current name does not count as a clash.
            if (!Lrs.IsLrsEntityNameUnique(_resultedEvent.EventId, txtNewFeatureClassAlias.Text))
            {
                MessageBox.Show(Properties.Resources.SameEventAliasAlreadyExists, 
                                Properties.Resources.EventAliasNotUnique,
                                MessageBoxButtons.OK, 
                                MessageBoxIcon.Warning);
                return false;
            }

			if (rbUseExistingFC.Checked)
			{
				try
				{
                    // Opening the feature class under the user schema prefix proves it exists. Any
                    // failure is reported as an invalid feature class.
                    Lrs.FeatureWorkspace.OpenFeatureClass(Lrs.UserSchemaPrefix + ResultedEvent.FeatureClassName.GetLocalTableName());
				}
				catch (Exception)
				{
                    MessageBox.Show(Properties.Resources.NetworkInvalidFeatureClass, 
                                    Properties.Resources.ALRS,
                                    MessageBoxButtons.OK, 
                                    MessageBoxIcon.Warning);
					return false;
				}
			}
			else if (rbCreateNewFC.Checked || rbImportSchema.Checked)
			{
				// A new feature class name must not already exist as a feature class, table or
				// relationship class. Workspaces without IWorkspace2 skip this check.
				var workspace2 = Lrs.FeatureWorkspace as IWorkspace2;
				if (workspace2 != null)
				{
					if (workspace2.NameExists[esriDatasetType.esriDTFeatureClass, ResultedEvent.FeatureClassName] ||
						workspace2.NameExists[esriDatasetType.esriDTTable, ResultedEvent.FeatureClassName] ||
						workspace2.NameExists[esriDatasetType.esriDTRelationshipClass, ResultedEvent.FeatureClassName])
					{
                        MessageBox.Show(Properties.Resources.NetworkFCAlreadyExists,
                                        Properties.Resources.ALRS,
                                        MessageBoxButtons.OK, 
                                        MessageBoxIcon.Warning);
						return false;
					}
				}
			}

            // For new events TableName was filled from the name box above. An empty value here
            // means no table was set or picked.
            if (string.IsNullOrEmpty(_resultedEvent.TableName))
            {
                MessageBox.Show(Properties.Resources.SelectEventTable,
                                Properties.Resources.MissingEventTable,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Warning);
                return false;
            }

            // In an enterprise geodatabase, a local event built on a feature class must be
            // registered as versioned. Plain tables and other workspace types are not checked.
            if (_resultedEvent.IsLocal && (Lrs.FeatureWorkspace as IWorkspace).Type == esriWorkspaceType.esriRemoteDatabaseWorkspace &&
                _resultedEvent.InternalTableName != null)
            {
                var internalTable = _resultedEvent.InternalTableName.Open() as ITable;
                if (internalTable is IFeatureClass)
                {
                    var versionedObject = internalTable as IVersionedObject3;
                    if (versionedObject != null)
                        if (versionedObject.IsRegisteredAsVersioned == false)
                        {
                            MessageBox.Show(Properties.Resources.LocalEventTableNotRegisteredAsVersioned, 
                                            Properties.Resources.CannotAddALRSEvent,
                                            MessageBoxButtons.OK, 
                                            MessageBoxIcon.Warning);
                            return false;
                        }
                }
            }

		    if (_resultedEvent.IsLocal && rbUseExistingFC.Checked)
		    {
		        // An existing feature class must match the network's spatial reference. Missing
		        // spatial references on either side count as a mismatch.
		        var thisSr = DynamicFeatureClass.GetEventFeatureClass(Lrs, _parentNetwork, _resultedEvent, _resultedEvent.Name, null, null, null).GetSpatialReference();
                var roadsFc = DynamicFeatureClass.GetNetworkFeatureClass(Lrs, _parentNetwork, null);
                var roadsSr = roadsFc.GetSpatialReference();

		        bool srOk = false;
                bool tolOk = false;
		        if (thisSr != null && roadsSr != null)
		        {
		            srOk = thisSr.FactoryCode == roadsSr.FactoryCode;

		            // Tolerances are compared after rounding to the network's measure display
		            // precision, so differences below that precision are ignored.
		            int precision = roadsFc.GetMeasuresDisplayPrecision();

		            var thisSrTol = thisSr as ISpatialReferenceTolerance;
		            var roadsSrTol = roadsSr as ISpatialReferenceTolerance;

		            tolOk = thisSrTol.XYTolerance.Round(precision) == roadsSrTol.XYTolerance.Round(precision) &&
		                    thisSrTol.ZTolerance.Round(precision) == roadsSrTol.ZTolerance.Round(precision) &&
		                    thisSrTol.MTolerance.Round(precision) == roadsSrTol.MTolerance.Round(precision);
		        }

		        // A factory code mismatch always stops validation. A tolerance mismatch only asks
		        // whether to go on.
		        if (!srOk)
		        {
		            MessageBox.Show(string.Format(Properties.Resources.SpatialReferenceMismatchProductName, "Roads and Highways"),
		                            Properties.Resources.SpatialReferenceMismatch,
		                            MessageBoxButtons.OK, 
                                    MessageBoxIcon.Warning);
		            return false;
		        }
                if (!tolOk)
                {
                    if (MessageBox.Show(Properties.Resources.ResolutionToleranceMismatch + Environment.NewLine + 
                                        Properties.Resources.ProceedYesNo,
                                        Properties.Resources.ALRS,
                                        MessageBoxButtons.YesNo, 
                                        MessageBoxIcon.Question) == DialogResult.No)
                    {
                        return false;
                    }
                }
            }
            
			// Raising the event with null fields tells listeners to drop any schema fields from an
			// earlier browse, because a new feature class starts with no source fields.
			if (IsNewEvent && rbCreateNewFC.Checked)
				OnEventTableChanged(new EventTableChangedArgs(null));

			return true;
		}

		private void cbNetwork_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Runs even during repopulation, so _parentNetwork always follows the combo.
			_parentNetwork = (Network)cbNetwork.SelectedItem;

			if (!_isInitializing)
			{
				// Only existing events get warnings, because their shapes must be rebuilt on the
				// new network. The extra text appears when the event can span routes but the new
				// network has no line support.
				if (!IsNewEvent && ResultedEvent != null)
				{
					string notificationMessage = Properties.Resources.UpdateEventShapesWarning;
					if (ResultedEvent.CanSpanRoutes && !_parentNetwork.SupportsLines)
					{
						notificationMessage += (Environment.NewLine + Environment.NewLine + Properties.Resources.EventsSpanRoutesWarning);
					}

                    MessageBox.Show(notificationMessage, 
                                    Properties.Resources.ALRS,
                                    MessageBoxButtons.OK, 
                                    MessageBoxIcon.Information);
				}

				OnNetworkChanged(new NetworkChangedArgs(_parentNetwork));
			}
		}

		/// <summary>
		/// The alias follows the name while it is empty or still equals the previous name. For
		/// example, with name and alias both "Speed", typing "SpeedX" sets the alias to "SpeedX",
		/// but an alias edited to "Limits" stays put.
		/// </summary>
		private void txtNewFeatureClassName_TextChanged(object sender, EventArgs e)
		{
			if (IsNewEvent)
			{
				if (!string.IsNullOrEmpty(txtNewFeatureClassName.Text))
				{
					if (string.IsNullOrEmpty(ResultedEvent.Name) || ResultedEvent.Name == ResultedEvent.FeatureClassName.GetLocalTableName())
					{
						txtNewFeatureClassAlias.Text = txtNewFeatureClassName.Text.GetLocalTableName();
					}
				}
                
			    // This comes after the comparison above on purpose, so the check sees the previous
			    // name before it is replaced.
			    ResultedEvent.FeatureClassName = txtNewFeatureClassName.Text.Trim();
            }
		}

		private void txtNewFeatureClassAlias_TextChanged(object sender, EventArgs e)
		{
			// Typing in the alias box feeds back into the name comparison in
			// txtNewFeatureClassName_TextChanged.
			if (ResultedEvent != null)
				ResultedEvent.Name = txtNewFeatureClassAlias.Text.Trim();
		}

		private void rbCreateNewFC_CheckedChanged(object sender, EventArgs e)
		{
			// CheckedChanged fires for both the radio losing the check and the one gaining it.
			// Each source handler acts only for the radio being checked, and only for new events.
			if (!IsNewEvent) return;

			if (rbCreateNewFC.Checked)
			{
				lblExistingFCName.Visible = false;
				txtExistingFeatureClassName.Visible = false;
				btnBrowse.Visible = false;
                btnExternalTable.Visible = false;
                lblNewFeatureClassName.Text = Properties.Resources.NewFeatureClassNameLabel;
                lblNewFeatureClassAlias.Text = Properties.Resources.NewFeatureClassAliasLabel;
                btnToleranceProperties.Visible = true;

				txtExistingFeatureClassName.Text = "";

				// Both table names are cleared whenever the source changes, so a pick made under
				// another source is not kept.
				EventCreationProperties.EventSource = EventSource.NewFeatureClass;
				EventCreationProperties.ExistingTableName = null;
				EventCreationProperties.SchemaTableName = null;
				txtNewFeatureClassName.ReadOnly = false;
			}
		}

		private void rbImportSchema_CheckedChanged(object sender, EventArgs e)
		{
			if (!IsNewEvent) return;

			if (rbImportSchema.Checked)
			{
				lblExistingFCName.Visible = true;
				txtExistingFeatureClassName.Visible = true;
				btnBrowse.Visible = true;
                btnExternalTable.Visible = false;
                lblExistingFCName.Text = Properties.Resources.FeatureClassOrTableLabel;
                lblNewFeatureClassName.Text = Properties.Resources.NewFeatureClassNameLabel;
                lblNewFeatureClassAlias.Text = Properties.Resources.NewFeatureClassAliasLabel;
                btnToleranceProperties.Visible = true;

				txtExistingFeatureClassName.Text = "";

				EventCreationProperties.EventSource = EventSource.ImportSchema;
				EventCreationProperties.ExistingTableName = null;
				EventCreationProperties.SchemaTableName = null;
				// The schema source name can only come from the browse dialog, while the new name
				// stays editable.
				txtExistingFeatureClassName.ReadOnly = true;
				txtNewFeatureClassName.ReadOnly = false;
			}
		}

		private void rbUseExistingFC_CheckedChanged(object sender, EventArgs e)
		{
			if (!IsNewEvent) return;

			if (rbUseExistingFC.Checked)
			{
				lblExistingFCName.Visible = false;
				txtExistingFeatureClassName.Visible = false;
				btnBrowse.Visible = false;
                btnExternalTable.Visible = true;
                lblNewFeatureClassName.Text = Properties.Resources.FeatureClassLabel;
                lblNewFeatureClassAlias.Text = Properties.Resources.NewFeatureClassAliasLabel;
                btnToleranceProperties.Visible = true;

				txtExistingFeatureClassName.Text = "";
				// The name box is emptied and locked because an existing feature class's name must
				// come from the browse dialog.
				txtNewFeatureClassName.Text = "";

				EventCreationProperties.EventSource = EventSource.UseExistingFeatureClass;
				EventCreationProperties.ExistingTableName = null;
				EventCreationProperties.SchemaTableName = null;
				txtNewFeatureClassName.ReadOnly = true;
			}
		}

		/// <summary>
		/// Shared by btnBrowse and btnExternalTable. It picks a schema source, an existing feature
		/// class or an external table, depending on the source and on IsLocal.
		/// </summary>
		private void btnBrowse_Click(object sender, EventArgs e)
		{
		    if (_resultedEvent == null) return;

			using (var releaser = new ComReleaser())
			{
				var browseDialog = new GxDialog();
				releaser.ManageLifetime(browseDialog);

				var filter = browseDialog as IGxObjectFilterCollection;
				releaser.ManageLifetime(filter);

				var linesFilter = new GxFilterPolylineFeatureClasses();
				releaser.ManageLifetime(linesFilter);
				var pointsFilter = new GxFilterPointFeatureClasses();
				releaser.ManageLifetime(pointsFilter);

				filter.AddFilter(linesFilter, false);
				filter.AddFilter(pointsFilter, false);

				// Plain tables can be picked only for external events or for schema import. Using
				// an existing source needs a point or polyline feature class.
				if (!ResultedEvent.IsLocal || rbImportSchema.Checked)
				{
					var tablesFilter = new GxFilterTables();
					releaser.ManageLifetime(tablesFilter);
					filter.AddFilter(tablesFilter, false);
				}

				try
				{
				    browseDialog.Title = Properties.Resources.BrowseData;
					browseDialog.ButtonCaption = Properties.Resources.Select;
					browseDialog.AllowMultiSelect = false;

                    GxHelper.SetGxDialogStartingLocation(browseDialog, ((Lrs.FeatureWorkspace as IDataset).FullName as IWorkspaceName));

                    IEnumGxObject selection;
                    int hwnd = new Win32WindowWrapper(Handle).Handle.ToInt32();
					// A cancelled dialog returns with every field left untouched.
					if (!browseDialog.DoModalOpen(hwnd, out selection)) return;

                    if (selection != null)
                    {
                        releaser.ManageLifetime(selection);
                    }

					var selected = selection.Next();
                    if (selected != null)
                    {
                        releaser.ManageLifetime(selected);
                    }

					// These are cleared before the pick is checked, so a rejected pick leaves the
					// boxes and stored names empty rather than stale.
					txtNewFeatureClassName.Text = "";
					txtExistingFeatureClassName.Text = "";
					EventCreationProperties.SchemaTableName = null;
					EventCreationProperties.ExistingTableName = null;

					IFields fields = null;
					var newFc = selected.InternalObjectName.Open() as ITable;
                    if (newFc != null)
                    {
                        releaser.ManageLifetime(newFc);
                    }

					if (rbUseExistingFC.Checked)
					{
						// An existing feature class must live in the LRS workspace itself, not
						// just in a similar one, and must not be in use by any branch.
						if ((Lrs.FeatureWorkspace as IWorkspace) != (newFc as IDataset).Workspace)
						{
                            MessageBox.Show(Properties.Resources.SelectFeatureClassPresentInSameGDBAsALRS, 
                                            Properties.Resources.FCNotValid,
                                            MessageBoxButtons.OK,
                                            MessageBoxIcon.Warning);
							return;
						}

						if (IsFeatureClassAlreadyInUse((newFc as IDataset).Name.GetLocalTableName()))
						{
                            MessageBox.Show(Properties.Resources.DuplicateFeatureClass, 
                                            Properties.Resources.FCNotValid,
                                            MessageBoxButtons.OK, 
                                            MessageBoxIcon.Warning);
							return;
						}

						// Missing M or Z values throw, and the catch below shows the message.
						if (!(newFc as IFeatureClass).HasMs())
						{
							throw new Exception(Properties.Resources.EventFeatureClassMZRequiredMDisabled);
						}

                        if (!(newFc as IFeatureClass).HasZs())
                        {
                            throw new Exception(Properties.Resources.EventFeatureClassMZRequiredZDisabled);
                        }
					}

				    // An external table must come from another workspace, and that workspace must
				    // be an enterprise database.
				    if (!ResultedEvent.IsLocal)
				    {
                        if ((Lrs.FeatureWorkspace as IWorkspace) == (newFc as IDataset).Workspace)
                        {
                            MessageBox.Show(Properties.Resources.ExternalEventSameDBMS, 
                                            Properties.Resources.FCNotValid,
                                            MessageBoxButtons.OK, 
                                            MessageBoxIcon.Warning);
                            return;
                        }

				        if ((newFc as IDataset).Workspace.Type != esriWorkspaceType.esriRemoteDatabaseWorkspace)
				        {
                            MessageBox.Show(Properties.Resources.ExternalEventNotSDE, 
                                            Properties.Resources.FCNotValid,
                                            MessageBoxButtons.OK, 
                                            MessageBoxIcon.Warning);
                            return;
				        }
				    }

                    // The schema is cloned so listeners get a field set separate from the opened
                    // table. If the fields cannot be cloned, listeners receive null.
                    var newFcFldsClone = (newFc.Fields as IClone);
				    if (newFcFldsClone != null)
				    {
                        releaser.ManageLifetime(newFcFldsClone);

				        fields = newFcFldsClone.Clone() as IFields;

                        // remove editor tracking fields if present so user is not confused as to whether to use them in creating the event table,
                        // or when choosing which editor tracking fields to use, done else where not here
				        bool enabledEd;
				        IField createdBy, createdDate, editedBy, editedDate;
				        bool enabledDate;
                        (newFc as IDataset).GetEditorTrackingInfo(out enabledEd, out createdBy, out createdDate, out editedBy, out editedDate, out enabledDate);

				        // With editor tracking on, the four tracking fields are left out by name
				        // and every other field is cloned. With tracking off, the full clone is
				        // kept.
				        if (enabledEd)
				        {
				            IFields selectedFields = new FieldsClass();
				            IFieldsEdit selectedFieldsEdit = (IFieldsEdit) selectedFields;

				            for (int i = 0; i < newFc.Fields.FieldCount; i++)
				            {
				                var fld = newFc.Fields.Field[i];
				                if (createdBy == null || createdBy.Name != fld.Name)
                                    if (createdDate == null || createdDate.Name != fld.Name)
                                        if (editedBy == null || editedBy.Name != fld.Name)
                                            if (editedDate == null || editedDate.Name != fld.Name)
    				                            selectedFieldsEdit.AddField(fld.Clone<IField>());
				            }

				            fields = selectedFields;
				        }
				    }

					// For import, the picked table feeds only the schema, so it fills the source
					// box. Otherwise it becomes the event's own table, and setting the name box
					// also updates FeatureClassName through its TextChanged handler.
					if (rbImportSchema.Checked)
					{
						txtExistingFeatureClassName.Text = (newFc as IDataset).Name.GetLocalTableName();
						EventCreationProperties.SchemaTableName = selected.InternalObjectName;
					}
					else
					{
						txtNewFeatureClassName.Text = (newFc as IDataset).Name.GetLocalTableName();
						txtNewFeatureClassAlias.Text = (newFc as IDataset).Name.GetLocalTableName();
						EventCreationProperties.ExistingTableName = selected.InternalObjectName;
					}

					// External and existing tables are bound to the event directly. The dataset
					// name is given the parent's workspace name when the parent is a workspace.
					if (!ResultedEvent.IsLocal || rbUseExistingFC.Checked)
					{
						_resultedEvent.InternalTableName = selected.InternalObjectName;

						if (selected.Parent != null && // if parent is null, then InternalTableName is problably already set to the group lyr, not the parent table
							selected.Parent.InternalObjectName is IWorkspaceName)
						{
							(_resultedEvent.InternalTableName as IDatasetName).WorkspaceName =
								selected.Parent.InternalObjectName as IWorkspaceName;
						}
					}

					OnEventTableChanged(new EventTableChangedArgs(fields));
				}
				catch (Exception exc)
				{
                    MessageBoxHelper.ShowErrorMesssageBox(Logger, exc);
				}
				finally
				{
					browseDialog.ReleaseComObject();
				}
			}
		}

		/// <summary>
		/// Returns true when any branch uses the name for its calibration point or centerline
		/// feature class, or for a network, event or intersection feature class. Events with empty
		/// names are skipped.
		/// </summary>
		private bool IsFeatureClassAlreadyInUse(string featureClassName)
		{
			// The branch list is loaded on first use and kept for the life of the control, so
			// branches added later are not seen.
			if (SiblingLrss == null)
			{
				var lrsRepo = new LrsRepository(Lrs.FeatureWorkspace, Lrs.UserSchemaPrefix);
				SiblingLrss = lrsRepo.GetMultipleAsList(null, true, null, 100);
			}

			// Only a null list falls back to the current LRS. An empty list leads straight to
			// false.
			if (SiblingLrss != null)
			{
				foreach (Lrs branch in SiblingLrss)
				{
                    if (((IDataset)branch.CalibrationPointFeatureClass).Name.IsEqual(featureClassName) ||
                        ((IDataset)branch.CenterlineFeatureClass).Name.IsEqual(featureClassName)) 
                        return true;

				    foreach (Network network in branch.Networks)
					{
                        if (network.PersistedFeatureClassName.IsEqual(featureClassName)) 
                            return true;

                        foreach (EventTable evn in network.EventTables)
                            if (!string.IsNullOrEmpty(evn.FeatureClassName) && evn.FeatureClassName.IsEqual(featureClassName)) return true;

					    foreach (IntersectionClass intersectionClass in network.IntersectionClasses)
					        if (intersectionClass.FeatureClassName.IsEqual(featureClassName)) return true;
					}
				}
			}
            else 
            {
                // if unable to access any branch data, then check current Branch and current Network and Events
                if (((IDataset) Lrs.CalibrationPointFeatureClass).Name.IsEqual(featureClassName) ||
                    ((IDataset) Lrs.CenterlineFeatureClass).Name.IsEqual(featureClassName)) return true;

                foreach (Network network in Lrs.Networks)
                {
                    if (network.PersistedFeatureClassName.IsEqual(featureClassName)) return true;

                    foreach (EventTable evn in network.EventTables)
                        if (!string.IsNullOrEmpty(evn.FeatureClassName) && evn.FeatureClassName.IsEqual(featureClassName))
                            return true;

                    foreach (IntersectionClass intersectionClass in network.IntersectionClasses)
                        if (intersectionClass.FeatureClassName.IsEqual(featureClassName)) return true;
                }
            }

			return false;
		}

		/// <summary>
		/// Shows the tolerance and resolution settings without applying them. An existing event
		/// uses its own feature class, a new event with a picked existing feature class uses that
		/// one, and any other new event uses the network's feature class.
		/// </summary>
		private void btnToleranceProperties_Click(object sender, EventArgs e)
		{
			IFeatureClass evenFc;
			if (!IsNewEvent)
				evenFc = DynamicFeatureClass.GetEventFeatureClass(Lrs, ParentNetwork, ResultedEvent, ResultedEvent.Name, null, null, null);
			else if (EventCreationProperties != null && EventCreationProperties.ExistingTableName is IFeatureClassName)
			{
				evenFc = EventCreationProperties.ExistingTableName.Open() as IFeatureClass;
			}
			else
			{
			    evenFc = DynamicFeatureClass.GetNetworkFeatureClass(Lrs, ParentNetwork, null);
			}

			// The tolerances and resolutions come from the shape field's spatial reference.
			IGeometryDef geoDef = evenFc.Fields.get_Field(evenFc.FindField(evenFc.ShapeFieldName)).GeometryDef;

			bool hasZ = geoDef.HasZ;
			ISpatialReference spatialReference = geoDef.SpatialReference;
			ISpatialReferenceTolerance spatialReferenceTolerance = spatialReference as ISpatialReferenceTolerance;
			double xyTolerance = spatialReferenceTolerance.XYTolerance;
			double mTolerance = spatialReferenceTolerance.MTolerance;
			double zTolerance = spatialReferenceTolerance.ZTolerance;

			ISpatialReferenceResolution spatialReferenceResolution = spatialReference as ISpatialReferenceResolution;
			double xyResolution = spatialReferenceResolution.get_XYResolution(false);
			double zResolution = spatialReferenceResolution.get_ZResolution(false);
			double mResolution = spatialReferenceResolution.MResolution;

			IProjectedCoordinateSystem pcs = spatialReference as IProjectedCoordinateSystem;

			// Units are known only for projected systems. Otherwise they are reported as unknown,
			// with one meter per unit.
			double metersPerUnit = 1;

            esriUnits units = esriUnits.esriUnknownUnits;
			if (pcs != null)
			{
				metersPerUnit = pcs.CoordinateUnit.MetersPerUnit;
				units = GenericUtils.GetEsriUnitsFromMetersPerUnit(metersPerUnit);
			}

            // The network's unit of measure is cast straight to esriUnits, so the two share their
            // numeric values.
            var model = new TolerancePropertiesModel(units, metersPerUnit, (esriUnits)(ParentNetwork.UnitsOfMeasure),
					xyTolerance, xyResolution, mTolerance, mResolution, zTolerance, zResolution, hasZ);
			
			model.CalculateMTolerance();

			// The dialog is modal and owned by the parent form's window.
			var winOwner = new Win32WindowWrapper(ParentForm.Handle);
			var dialog = new ToleranceResolutionForm (model, model.GetMeasuresDisplayPrecision(), true);
			dialog.ShowDialog(winOwner);
		}

		#region Component Designer generated code

		private System.ComponentModel.IContainer components;
		private Label lblNewFeatureClassName;
		internal ComboBox cbNetwork;
		private Label lblNetworkName;
		protected TextBox txtExistingFeatureClassName;
		private ToolTip toolTip1;
		private Label lblExistingFCName;
		private Button btnBrowse;
		protected TextBox txtNewFeatureClassName;
		protected TextBox txtNewFeatureClassAlias;
		private Label lblNewFeatureClassAlias;
		private Button btnToleranceProperties;
		private Button btnExternalTable;
		private TableLayoutPanel tableLayoutPanel1;
		private TableLayoutPanel pnEventSource;
		private RadioButton rbUseExistingFC;
		private RadioButton rbCreateNewFC;
		private RadioButton rbImportSchema;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Only managed components are disposed here. The tooltip is the only one added to the
			// container.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout. btnExternalTable reuses the browse handler, and rbCreateNewFC starts
		/// checked before its CheckedChanged handler is attached, so that handler does not run
		/// during construction.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EventGeneralPropertiesControl));
			this.txtExistingFeatureClassName = new TextBox();
			this.lblNewFeatureClassName = new Label();
			this.cbNetwork = new ComboBox();
			this.lblNetworkName = new Label();
			this.toolTip1 = new ToolTip(this.components);
			this.lblExistingFCName = new Label();
			this.btnBrowse = new Button();
			this.txtNewFeatureClassName = new TextBox();
			this.txtNewFeatureClassAlias = new TextBox();
			this.lblNewFeatureClassAlias = new Label();
			this.btnToleranceProperties = new Button();
			this.btnExternalTable = new Button();
			this.tableLayoutPanel1 = new TableLayoutPanel();
			this.pnEventSource = new TableLayoutPanel();
			this.rbCreateNewFC = new RadioButton();
			this.rbImportSchema = new RadioButton();
			this.rbUseExistingFC = new RadioButton();
			this.tableLayoutPanel1.SuspendLayout();
			this.pnEventSource.SuspendLayout();
			this.SuspendLayout();
			// 
			// txtExistingFeatureClassName
			// 
			resources.ApplyResources(this.txtExistingFeatureClassName, "txtExistingFeatureClassName");
			this.txtExistingFeatureClassName.Name = "txtExistingFeatureClassName";
			// 
			// lblNewFeatureClassName
			// 
			resources.ApplyResources(this.lblNewFeatureClassName, "lblNewFeatureClassName");
			this.lblNewFeatureClassName.Name = "lblNewFeatureClassName";
			// 
			// cbNetwork
			// 
			resources.ApplyResources(this.cbNetwork, "cbNetwork");
			this.cbNetwork.DropDownStyle = ComboBoxStyle.DropDownList;
			this.cbNetwork.FormattingEnabled = true;
			this.cbNetwork.Name = "cbNetwork";
			this.cbNetwork.SelectedIndexChanged += new EventHandler(this.cbNetwork_SelectedIndexChanged);
			// 
			// lblNetworkName
			// 
			resources.ApplyResources(this.lblNetworkName, "lblNetworkName");
			this.lblNetworkName.Name = "lblNetworkName";
			// 
			// lblExistingFCName
			// 
			resources.ApplyResources(this.lblExistingFCName, "lblExistingFCName");
			this.lblExistingFCName.Name = "lblExistingFCName";
			// 
			// btnBrowse
			// 
			resources.ApplyResources(this.btnBrowse, "btnBrowse");
			this.btnBrowse.Name = "btnBrowse";
			this.btnBrowse.UseVisualStyleBackColor = true;
			this.btnBrowse.Click += new EventHandler(this.btnBrowse_Click);
			// 
			// txtNewFeatureClassName
			// 
			resources.ApplyResources(this.txtNewFeatureClassName, "txtNewFeatureClassName");
			this.txtNewFeatureClassName.Name = "txtNewFeatureClassName";
			this.txtNewFeatureClassName.TextChanged += new EventHandler(this.txtNewFeatureClassName_TextChanged);
			// 
			// txtNewFeatureClassAlias
			// 
			resources.ApplyResources(this.txtNewFeatureClassAlias, "txtNewFeatureClassAlias");
			this.txtNewFeatureClassAlias.Name = "txtNewFeatureClassAlias";
			this.txtNewFeatureClassAlias.TextChanged += new EventHandler(this.txtNewFeatureClassAlias_TextChanged);
			// 
			// lblNewFeatureClassAlias
			// 
			resources.ApplyResources(this.lblNewFeatureClassAlias, "lblNewFeatureClassAlias");
			this.lblNewFeatureClassAlias.Name = "lblNewFeatureClassAlias";
			// 
			// btnToleranceProperties
			// 
			resources.ApplyResources(this.btnToleranceProperties, "btnToleranceProperties");
			this.btnToleranceProperties.Name = "btnToleranceProperties";
			this.btnToleranceProperties.UseVisualStyleBackColor = true;
			this.btnToleranceProperties.Click += new EventHandler(this.btnToleranceProperties_Click);
			// 
			// btnExternalTable
			// 
			resources.ApplyResources(this.btnExternalTable, "btnExternalTable");
			this.btnExternalTable.Name = "btnExternalTable";
			this.btnExternalTable.UseVisualStyleBackColor = true;
			this.btnExternalTable.Click += new EventHandler(this.btnBrowse_Click);
			// 
			// tableLayoutPanel1
			// 
			resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
			this.tableLayoutPanel1.Controls.Add(this.lblNetworkName, 0, 7);
			this.tableLayoutPanel1.Controls.Add(this.lblNewFeatureClassAlias, 0, 5);
			this.tableLayoutPanel1.Controls.Add(this.txtNewFeatureClassAlias, 0, 6);
			this.tableLayoutPanel1.Controls.Add(this.btnToleranceProperties, 0, 9);
			this.tableLayoutPanel1.Controls.Add(this.btnExternalTable, 1, 4);
			this.tableLayoutPanel1.Controls.Add(this.cbNetwork, 0, 8);
			this.tableLayoutPanel1.Controls.Add(this.lblExistingFCName, 0, 1);
			this.tableLayoutPanel1.Controls.Add(this.txtExistingFeatureClassName, 0, 2);
			this.tableLayoutPanel1.Controls.Add(this.btnBrowse, 1, 2);
			this.tableLayoutPanel1.Controls.Add(this.txtNewFeatureClassName, 0, 4);
			this.tableLayoutPanel1.Controls.Add(this.lblNewFeatureClassName, 0, 3);
			this.tableLayoutPanel1.Controls.Add(this.pnEventSource, 0, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			// 
			// pnEventSource
			// 
			resources.ApplyResources(this.pnEventSource, "pnEventSource");
			this.pnEventSource.Controls.Add(this.rbCreateNewFC, 0, 0);
			this.pnEventSource.Controls.Add(this.rbImportSchema, 0, 1);
			this.pnEventSource.Controls.Add(this.rbUseExistingFC, 0, 2);
			this.pnEventSource.Name = "pnEventSource";
			// 
			// rbCreateNewFC
			// 
			resources.ApplyResources(this.rbCreateNewFC, "rbCreateNewFC");
			this.rbCreateNewFC.Checked = true;
			this.rbCreateNewFC.Name = "rbCreateNewFC";
			this.rbCreateNewFC.TabStop = true;
			this.rbCreateNewFC.UseVisualStyleBackColor = true;
			this.rbCreateNewFC.CheckedChanged += new EventHandler(this.rbCreateNewFC_CheckedChanged);
			// 
			// rbImportSchema
			// 
			resources.ApplyResources(this.rbImportSchema, "rbImportSchema");
			this.rbImportSchema.Name = "rbImportSchema";
			this.rbImportSchema.TabStop = true;
			this.rbImportSchema.UseVisualStyleBackColor = true;
			this.rbImportSchema.CheckedChanged += new EventHandler(this.rbImportSchema_CheckedChanged);
			// 
			// rbUseExistingFC
			// 
			resources.ApplyResources(this.rbUseExistingFC, "rbUseExistingFC");
			this.rbUseExistingFC.Name = "rbUseExistingFC";
			this.rbUseExistingFC.TabStop = true;
			this.rbUseExistingFC.UseVisualStyleBackColor = true;
			this.rbUseExistingFC.CheckedChanged += new EventHandler(this.rbUseExistingFC_CheckedChanged);
			// 
			// EventGeneralPropertiesControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.tableLayoutPanel1);
			this.Name = "EventGeneralPropertiesControl";
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.pnEventSource.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
