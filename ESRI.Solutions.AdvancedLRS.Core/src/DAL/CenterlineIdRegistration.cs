/*
 * Gives each distinct old roadway ID on the centerline feature class one new GUID, then carries
 * those GUIDs over to the centerline sequence table. The first pass adds a GUID field and index to
 * the centerlines. It stores a GUID on every row whose old ID is not null and records each old ID,
 * as a string, in a dictionary. The second pass adds the same kind of field to the sequence table
 * and fills it from that dictionary. The centerline pass must therefore run first. Progress goes
 * to an optional step progressor, progress dialog and delegate.
 */
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Properties;
using ESRI.Solutions.AdvancedLRS.Core.Utils;

namespace ESRI.Solutions.AdvancedLRS.Core.DAL
{
	public class CenterlineIdRegistration
	{
		public delegate void UpdateProgressDelegate(int curValue, int minValue, int maxValue, string status);

		private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

		/// <summary>
		/// The two new field names are passed by ref to AddGuidFieldAndIndex, and the loops look
		/// fields up by whatever name it leaves in them.
		/// </summary>
		public static void AddRoadwayFields(IFeatureClass centerlineFC,
			string oldCenterlineRoadwayIdFieldName, ref string newCenterlineRoadwayIdFieldName,
			ITable centerlineSequenceTable, string oldCenterlineSequenceRoadwayIdFieldName,
			ref string newCenterlineSequenceRoadwayIdFieldName,
			ITrackCancel trackCancel = null, IStepProgressor stepProgressor = null, UpdateProgressDelegate updateProgress = null)
		{


			IProgressDialog2 pProgressDlg = null;

			try
			{
				ITable table = centerlineFC as ITable;
				GdbUtil.AddGuidFieldAndIndex(table, ref newCenterlineRoadwayIdFieldName);

				Dictionary<string, Guid> dict = new Dictionary<string, Guid>();

				// The row count is the progress maximum. The count starts at 1, so the delegate's
				// first call reports 1 of the total.
				int countCompleted = table.RowCount(null);
				int count = 1;

				if (stepProgressor != null)
				{
					stepProgressor.MinRange = 0;
					stepProgressor.MaxRange = countCompleted;
					// The step value is only set when the table has rows.
					if (stepProgressor.MaxRange > 0)
						stepProgressor.StepValue = 1;
					stepProgressor.Position = 0;
				}

				// The dialog is used only when the progressor also implements IProgressDialog2,
				// and cancelling is turned off.
				pProgressDlg = stepProgressor as IProgressDialog2;
				if (pProgressDlg != null)
				{
					pProgressDlg.CancelEnabled = false;
					pProgressDlg.Title = Resources.ProgressDialogTitle;
					pProgressDlg.Description = string.Format(Resources.GettingOldAndSettingNewCenterlineIDsFeatureClass, Resources.Centerline);
					pProgressDlg.Animation = esriProgressAnimationTypes.esriProgressRandom;
				}

				Logger.Debug("Getting old and setting new RoadwayIds from/to Centerline FC");

				// Loop thru centerline records
				using (ComReleaser comReleaser = new ComReleaser())
				{
					ICursor cursor = table.Search(null, false);
					if (cursor != null)
					{
						comReleaser.ManageLifetime(cursor);
						int oldCenterlineRoadwayIdFieldIndex = cursor.Fields.FindField(oldCenterlineRoadwayIdFieldName);
						int newCenterlineRoadwayIdFieldIndex = cursor.Fields.FindField(newCenterlineRoadwayIdFieldName);

						IRow row;
						while ((row = Utils.ExtensionMethods.Next(cursor)) != null)
						{
							object oldRoadwayID = row.Value[oldCenterlineRoadwayIdFieldIndex];
							if (oldRoadwayID != System.DBNull.Value)
							{
								var strOldId = oldRoadwayID.ToString();

								// A fresh GUID is made for every row, but it is replaced when the
								// old ID was seen before. For example, old IDs "A", "B", "A" get
								// G1, G2, G1.
								Guid roadwayID = Guid.NewGuid();
								if (dict.ContainsKey(strOldId))
								{
									roadwayID = dict[strOldId];
								}

								// The GUID is written as an upper-case bracketed string, the same
								// form the sequence pass writes.
								row.Value[newCenterlineRoadwayIdFieldIndex] = roadwayID.ToBracketedUpperCaseString();
								row.Store();

								// Only the first GUID made for an old ID goes into the dictionary,
								// so every later row with that ID reuses it.
								if (dict.ContainsKey(strOldId) == false)
								{
									dict.Add(strOldId, roadwayID);
								}
							}

							if (stepProgressor != null)
							{
								stepProgressor.Step();
								// The message is refreshed only at positions 20, 40, 60 and so on,
								// not on every step.
								if (stepProgressor.Position > 0 && (stepProgressor.Position % 20) == 0)
								{
									stepProgressor.Message = string.Format(Resources.ProcessRecord, stepProgressor.Position, stepProgressor.MaxRange);
								}
							}

							if (updateProgress != null)
							{
								updateProgress(count, 0, countCompleted, Resources.UpdateProgress);
							}

							count += 1;
						}
					}
				}

				Logger.Debug("Adding a new column to the CenterlineSequence table");
				GdbUtil.AddGuidFieldAndIndex(centerlineSequenceTable, ref newCenterlineSequenceRoadwayIdFieldName);

				// The counters and progressor range are reset so the second pass reports against
				// the sequence table's own row count.
				countCompleted = centerlineSequenceTable.RowCount(null);
				count = 1;

				if (stepProgressor != null)
				{
					stepProgressor.MinRange = 0;
					stepProgressor.MaxRange = countCompleted;
					if (stepProgressor.MaxRange > 0)
						stepProgressor.StepValue = 1;
					stepProgressor.Position = 0;

					if (pProgressDlg != null)
					{
						pProgressDlg.Description = string.Format(Resources.GettingOldAndSettingNewCenterlineIDsTable, Resources.CenterlineSequence);
					}
				}

				Logger.Debug("Modifying CenterlineSequence table");

				// Loop thru centerlineSequence records
				using (ComReleaser comReleaser = new ComReleaser())
				{
					ICursor cursor = centerlineSequenceTable.Search(null, false);
					if (cursor != null)
					{
						comReleaser.ManageLifetime(cursor);
						int oldCenterlineSequenceRoadwayIdFieldIndex = cursor.Fields.FindField(oldCenterlineSequenceRoadwayIdFieldName);
						int newCenterlineSequenceRoadwayIdFieldIndex = cursor.Fields.FindField(newCenterlineSequenceRoadwayIdFieldName);

						IRow row;
						while ((row = Utils.ExtensionMethods.Next(cursor)) != null)
						{
							object oldRoadwayID = row.Value[oldCenterlineSequenceRoadwayIdFieldIndex];
							if (oldRoadwayID != System.DBNull.Value)
							{
								var strOldId = oldRoadwayID.ToString();
								// Sequence rows whose old ID never appeared on a centerline are
								// skipped, and their new field is left unset.
								if (dict.ContainsKey(strOldId))
								{
									Guid roadwayID = dict[strOldId];
									row.Value[newCenterlineSequenceRoadwayIdFieldIndex] = roadwayID.ToBracketedUpperCaseString();
									row.Store();
								}
							}

							if (stepProgressor != null)
							{
								stepProgressor.Step();
								if (stepProgressor.Position > 0 && (stepProgressor.Position % 20) == 0)
								{
									stepProgressor.Message = string.Format(Resources.ProcessRecord, stepProgressor.Position, stepProgressor.MaxRange);
								}
							}

							if (updateProgress != null)
							{
								updateProgress(count, 0, countCompleted, Resources.PopulateCenterlineSequence);
							}

							count += 1;
						}
					}
				}

				Logger.Debug("Done with CenterlineSequence table modifications");
			}
			finally
			{
				// The dialog is hidden in finally, so it closes even when either pass throws.
				if (pProgressDlg != null)
				{
					pProgressDlg.HideDialog();
				}
			}
		}
	}
}
