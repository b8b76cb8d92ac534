using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.DataManagementTools;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.DataSourcesRaster;
using NLog;
using ESRI.Solutions.AdvancedLRS.Core.ExtensionMethods;
using ESRI.Solutions.AdvancedLRS.Core.Properties;
using ESRI.Solutions.AdvancedLRS.Core.Utils;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Text;
using System.Runtime.CompilerServices;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.Geoprocessor;

namespace ESRI.Solutions.AdvancedLRS.Core
{
	public partial class IntersectionClassManager
	{
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
		private static readonly string ProductName = ProductEnvironment.GetProductName();

		#region Private Functions

		/// <summary>
		///		Compare if the config file item featureclassname matches the routes feature class name.
		/// </summary>
		/// <param name="item">The config file item that contains the feature class name to compare to the route feature class name.</param>
		/// <returns>True is the config fc name matches, otherwise false.</returns>
		private bool IsNetworkFeatureClassItem(IntersectingFeatureClassProperties item)
			=> item.FeatureClassName.GetLocalTableName(true).IsEqual(((IDataset)NetworkFeatureClass).Name.GetLocalTableName(true), StringComparison.OrdinalIgnoreCase);

		/// <summary>
		///		Use the FeatureLayer param to verify with the routes feature class to use the route layer.
		/// </summary>
		/// <param name="obj">The intersection layer for the route feature classs layer.</param>
		private bool IsNetworkFeatureClassLayer(IntersectingSubLayer obj) => obj.FeatureLayer.FeatureClass == NetworkFeatureClass;

		#endregion

		/// <summary>
		/// Stopwatch subclass that labels its log entry; elapsed time is logged in whole seconds
		/// because ElapsedMilliseconds / 1000 is integer division, so 1999 ms logs as 1.
		/// </summary>
		private class Timer : Stopwatch
		{
			private readonly string _label;
			public Timer(string label, bool startNow = false)
			{
				this._label = label;
			    if (startNow) {
			        this.Start();
			    }
			}

			/// <summary>
			/// Convenience method for stopping and writing elapsed time to log 
			/// </summary>
			public void Stop(bool writeToLog)
			{
				// Stops the underlying Stopwatch first so the logged time excludes the logging
				// call itself.
				base.Stop();
				if (writeToLog)
					Logger.Info(_label + @" Time taken:" + ElapsedMilliseconds/1000);
			}

			/// <summary>
			/// Convenience method for writing elapsed time to log 
			/// </summary>
			public void WriteToLog() => Logger.Info(_label + @" Time taken:" + ElapsedMilliseconds / 1000);
		}
		/// <summary>
		///		This class wraps the GP interfaces for to aggregate network layer properties for routes which intersect routes being being updated.
		/// </summary>
		public class IntersectingSubLayer
		{
			public IFeatureLayer FeatureLayer;
			public IntersectingFeatureClassProperties FeatureClassProperties;
			public Network Network;
			public bool IsEditorTrackingEnabled;
			public string CreatorFieldName;
			public string CreationDateFieldName;
			public string EditorFieldName;
			public string EditDateFieldName;
			public bool IsTimeInUTC;
		}

		/// <summary>
		///		Lightweight representation of an intersection point.
		/// </summary>
		private class IntersectionPointLite : IComparable<IntersectionPointLite>, ICloneable
		{
			public int OID;
			public double X;
			public double Y;
			public string RouteId;
			public string FeatureId;
			public string IntersectionId;
			public string FeatureClassName;
			public string IntersectionName;
			public DateTime? FromDate;
			public DateTime? ToDate;
			public double? Measure;

			/// <summary>
			/// Orders nothing: returns 0 only when every listed field matches, otherwise 1 (or -1
			/// for null), so it serves as an equality test rather than a sort key.
			/// </summary>
			public int CompareTo(IntersectionPointLite other)
			{
				if (other == null)
				{
					return -1;
				}

				// RouteId and OID are not compared here, while IntersectionId and the intersection
				// name are compared exactly; X and Y use exact double equality.
				if (FeatureId.IsEqual(other.FeatureId, StringComparison.OrdinalIgnoreCase)
					&& FeatureClassName.IsEqual(other.FeatureClassName, StringComparison.OrdinalIgnoreCase)
					&& IntersectionName.IsEqual(other.IntersectionName, StringComparison.OrdinalIgnoreCase)
					&& FromDate == other.FromDate
					&& ToDate == other.ToDate
					&& X == other.X
					&& Y == other.Y
					&& IntersectionId == other.IntersectionId
					&& Measure.IsEqual(other.Measure))
				{
					return 0;
				}

				return 1;
			}

			/// <summary>
			/// Tolerant equality used when matching points: RouteId is compared instead of
			/// IntersectionId, and a trailing numeric name suffix is ignored.
			/// </summary>
			public bool Equals(IntersectionPointLite other, double xyTolerance, bool includeMeasure = true)
			{
				if (other == null)
				{
					return false;
				}

				if (FeatureId.IsEqual(other.FeatureId, StringComparison.OrdinalIgnoreCase)
					&& FeatureClassName.IsEqual(other.FeatureClassName, StringComparison.OrdinalIgnoreCase)
					&& RouteId.IsEqual(other.RouteId, StringComparison.OrdinalIgnoreCase)
					&& FromDate == other.FromDate
					&& ToDate == other.ToDate)
				{
					if (includeMeasure && !Measure.IsEqual(other.Measure))
					{
						return false;
					}

					// Squared distance against squared tolerance avoids a square root; with
					// tolerance 0.5, points 0.3 and 0.4 apart (distance 0.5) still match.
					if (Math.Pow(X - other.X, 2d) + Math.Pow(Y - other.Y, 2d) <= Math.Pow(xyTolerance, 2d)
						&& compareIntersectionNames(IntersectionName, other.IntersectionName))
					{
						return true;
					}
				}

				return false;
			}

			/// <summary>
			/// Equals is tied to CompareTo, but GetHashCode is not overridden, so instances should
			/// not be relied on as keys in hashed collections.
			/// </summary>
			public override bool Equals(object obj) => CompareTo(obj as IntersectionPointLite) == 0;

			/// <summary>
			///		Compare intersection names, ignoring a trailing numeric suffix separated by a space.
			/// </summary>
			private static bool compareIntersectionNames(string originalName, string updatedName)
			{
				if (originalName.IsEqual(updatedName, StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}

				// Only a suffix after the last space that parses as an int is stripped, so "Main
				// St 2" becomes "Main St" while "Main St B" stays whole.
				var originalBaseName = originalName;
				if (!string.IsNullOrEmpty(originalName) && originalName.LastIndexOf(" ") > -1
					&& int.TryParse(originalName.Substring(originalName.LastIndexOf(" ") + 1), out var originalSuffix))
				{
					originalBaseName = originalName.Substring(0, originalName.LastIndexOf(" "));
				}

				var updatedBaseName = updatedName;
				if (!string.IsNullOrEmpty(updatedName) && updatedName.LastIndexOf(" ") > -1
					&& int.TryParse(updatedName.Substring(updatedName.LastIndexOf(" ") + 1), out var updatedSuffix))
				{
					updatedBaseName = updatedName.Substring(0, updatedName.LastIndexOf(" "));
				}

				return originalBaseName.IsEqual(updatedBaseName, StringComparison.OrdinalIgnoreCase);
			}

			/// <summary>
			/// Copies every field, including Measure.
			/// </summary>
			public object Clone()
			{
				return new IntersectionPointLite
				{
					FeatureClassName = FeatureClassName,
					FeatureId = FeatureId,
					FromDate = FromDate,
					IntersectionId = IntersectionId,
					IntersectionName = IntersectionName,
					OID = OID,
					RouteId = RouteId,
					ToDate = ToDate,
					X = X,
					Y = Y,
					Measure = Measure
				};
			}
		}

		/// <summary>
		/// Check whether locks are required to update intersections, and that all routes a lock is required for can be acquired.
		/// </summary>
		/// <param name="selectedRouteIds">Routes selected for the tool execution.</param>
		/// <param name="creatingNewIntersections">true if the intersections to be created are for the purpose of a new intersection class.  Used to provide a specific, actionable error message when a reconcile is required.</param>
		/// <param name="lockIntersectingRoutes">If true, attempt to get locks on all routes that intersect any of the selected routes.</param>
		/// <param name="stepProgressor">Used to update progress UI</param>
		/// <param name="gpMessages">Used to add error messages into the execution window if the process fails.</param>
		/// <param name="routesToLock">A collection of all routes we require a lock for before updating intersections for the selected routes.</param>
		/// <param name="allRouteLockStates">Current locks held for all the routes requiring a lock.</param>
		/// <param name="errorCode">If false is returned, indicates the cause of the error - 1 indicates that a reconcile is required, 2 that a conflicting lock exists.</param>
		/// <param name="errorMessage">If false is returned, indicates the cause of the error.</param>
		/// <param name="csvLocks">Returns all conflicting locks in CSV format.</param>
		public bool CanAcquireRouteLocks(List<string> selectedRouteIds, bool creatingNewIntersections, bool lockIntersectingRoutes, IStepProgressor stepProgressor, IGPMessages gpMessages, out IEnumerable<RouteIdentity> routesToLock,
			out IEnumerable<RouteLockState> allRouteLockStates, out int errorCode, out string errorMessage, out string csvLocks)
		{
			// Out parameters are set up front so every early return, including the catch path,
			// leaves them defined.
			routesToLock = null;
			allRouteLockStates = null;
			errorCode = 0;
			errorMessage = "";
			csvLocks = null;
			try
			{
				// An empty or absent selection needs no locks and counts as success.
				if (selectedRouteIds.IsEmpty())
				{
					return true;
				}

				var version = _lrs.IfNotNull(l => l.FeatureWorkspace as IVersion2);
				// Locking only applies to a versioned workspace with conflict prevention switched
				// on; otherwise nothing is checked.
				if (version == null || !_lrs.ConflictPreventionEnabled)
				{
					return true;
				}

				// The surrogate version notice is only a warning and does not stop the check.
				if (gpMessages != null && LrsRouteUtils.ConnectedToSurrogateAncestor(_lrs, out var surrogateName, out var surrogateVersionName))
				{
					var msg = string.Format(Resources.CreateIntersectionsSurrogateVersion, surrogateName, ProductName, surrogateVersionName);
					gpMessages.AddWarning(msg);
				}
				
				var versionedWorkspace = version as IVersionedWorkspace;
				// A changed parent version means a reconcile is needed first; errorCode 1 tells
				// callers to report that case.
				if (versionedWorkspace != null && versionedWorkspace.IsParentVersionChanged(_lrs.DefaultVersionName, version.VersionName))
				{
					errorCode = 1;
					if (gpMessages != null)
					{
						errorMessage = string.Format(Resources.ReconcileRequired, _lrs.DefaultVersionName);
						gpMessages.AddError(0, errorMessage);
					}
					else
					{
						// Without gpMessages the caller shows the text itself, so a wording
						// specific to creating or updating intersections is chosen.
						errorMessage = creatingNewIntersections
							? string.Format(Resources.ReconcileBeforeCreatingIntersection, _lrs.DefaultVersionName)
							: string.Format(Resources.ReconcileBeforeUpdatingIntersection, _lrs.DefaultVersionName);
					}
					return false;
				}
				
				if (stepProgressor != null)
				{
					stepProgressor.Message = Resources.SearchingAffectedRoutes;
				}
				List<string> routesToConsider = selectedRouteIds;
				if (lockIntersectingRoutes)
				{
					var geoprocessor = new Geoprocessor();
					// Output adding to the map is turned off while the intersecting routes are
					// searched and restored in finally even if the search throws.
					var enableViewLogging = geoprocessor.AddOutputsToMap;
					geoprocessor.AddOutputsToMap = false;
					try
					{
						var layers = getIntersectingLayers(_intersectionClass.IntersectingFeatureClassNames, gpMessages);
						var intersectingRoutesAndSelected = getRoutesIntersectingSelectedRoutes(layers, selectedRouteIds, default(DateTime?), null, geoprocessor);
						// The selected routes are added back in case the spatial search did not
						// return them, so they are always locked too.
						intersectingRoutesAndSelected.UnionWith(selectedRouteIds);
						routesToConsider = intersectingRoutesAndSelected.ToList();
					}
					finally
					{
						geoprocessor.AddOutputsToMap = enableViewLogging;
					}
				}

				var newRouteLocks = new List<RouteIdentity>();
				// Every route is assumed to belong to the current network; RouteIdentity values
				// are de-duplicated before the lock lookup.
				var newRoutesToLock = routesToConsider.Select(routeId => new RouteIdentity(_network.NetworkId, routeId));
				newRouteLocks.AddRange(newRoutesToLock.Distinct());
				routesToLock = newRouteLocks.Distinct();

				var repository = new RouteLockRepository(_lrs.FeatureWorkspace, _lrs.UserSchemaPrefix, null);
				allRouteLockStates = repository.GetMultipleRouteLockStates(routesToLock.ToList());

				var currentVersionName = ((IVersion2)_lrs.FeatureWorkspace).VersionName;
				// Any lock held by another user or version on these routes blocks the operation
				// with errorCode 2.
				if (allRouteLockStates.ConflictLockExists(_lrs, currentVersionName, out List<RouteLock> existingLocks))
				{
					errorCode = 2;
					var sb = string.Empty;
					// Builds a readable network list, e.g. three networks A, B, C give "A, B and C
					// networks" and one gives "A network".
					for(int i = 0; i < _lrs.Networks.Count(); i++)
					{
						if (i > 0)
						{
							sb += i == _lrs.Networks.Count - 1 ? " and " : ", ";
						}
						sb += _lrs.Networks[i].Name;
					}
					sb += _lrs.Networks.Count > 1 ? " networks" : " network";
					if (gpMessages != null)
					{
						errorMessage = string.Format(Resources.IntersectionsUpdateConflictingLockExists, sb);
						gpMessages.AddError(0, errorMessage);

						foreach (var rl in existingLocks)
						{
							// Falls back to the numeric network id when the lock refers to a
							// network not in the LRS.
							var networkName = _lrs.Networks.Find(n => n.NetworkId == rl.NetworkId)?.Name ?? rl.NetworkId.ToString();
							gpMessages.AddError(0, string.Format(Resources.ConflictingLockDetails, networkName, rl.RouteId, rl.EventFeatureClass, rl.LockUser, rl.LockVersion, rl.LockDateTime.ToString()));
						}
					}
					else
					{
						// Without gpMessages the error text is just the network list and the
						// details go out as CSV.
						errorMessage = sb;
						var sbCsv = new StringBuilder();
						sbCsv.AppendLine($"{Resources.Network},{Resources.RouteID},{Resources.EventName},{Resources.User},{Resources.Version},{Resources.DateLocked}");
						foreach (var rl in existingLocks)
						{
							var networkName = _lrs.Networks.Find(n => n.NetworkId == rl.NetworkId)?.Name ?? rl.NetworkId.ToString();
							// Every CSV field is wrapped in double quotes so commas inside names
							// do not split columns.
							sbCsv.Append("\"").Append(networkName).Append("\",\"").Append(rl.RouteId).Append("\",\"").Append(rl.EventFeatureClass).Append("\",\"")
								.Append(rl.LockUser).Append("\",\"").Append(rl.LockVersion).Append("\",\"").Append(rl.LockDateTime.ToString()).Append("\"").AppendLine();
						}
						csvLocks = sbCsv.ToString();
					}
					return false;
				}

				return true;
			}
			catch (Exception e)
			{
				// Any failure is logged and reported as "cannot acquire", with errorCode left at 0
				// unless set before the throw.
				Logger.ErrorException(e.Message, e);
				return false;
			}
		}
		
		/// <summary>
		/// Retrieves locks for the specified routes, if required and not already held by the current user with the current edit version
		/// </summary>
		/// <param name="routesToLock">All routes requiring a lock.</param>
		/// <param name="allRouteLockStates">Current locks held for all the specified routes</param>
		/// <param name="gpMessages">Used to add error messages into the execution window if the process fails.</param>
		/// <param name="acquiredLocks">Any new locks acquired for the outstanding routes.</param>
		public bool TryAcquireRouteLocks(IEnumerable<RouteIdentity> routesToLock, IEnumerable<RouteLockState> allRouteLockStates,
			IGPMessages gpMessages, out IList<RouteLock> acquiredLocks)
		{
			acquiredLocks = null;
			try
			{
				var version = _lrs.IfNotNull(l => l.FeatureWorkspace as IVersion2);
				if (version == null || !_lrs.ConflictPreventionEnabled)
				{
					return true;
				}

				var currentVersionName = ((IVersion2)_lrs.FeatureWorkspace).VersionName;
				// Routes already locked by this user in this version are skipped, so rerunning
				// does not duplicate locks.
				var missingLocks = allRouteLockStates.GetRoutesWithoutExistingRouteLockForCurrentUser(routesToLock, currentVersionName);
				if (missingLocks.IsEmpty())
				{
					return true;
				}

				acquiredLocks = new List<RouteLock>();
				// The Windows user and current version identify lock ownership for later checks.
				var windowsUser = RouteLockState.GetWindowsUser();
				foreach (var m in missingLocks)
				{
					acquiredLocks.Add(new RouteLock
					{
						NetworkId = m.NetworkId,
						RouteId = m.RouteId,
						LockUser = windowsUser,
						LockVersion = currentVersionName,
						LockDateTime = DateTime.Now
					});
				}

				var repository = new RouteLockRepository(_lrs.FeatureWorkspace, _lrs.UserSchemaPrefix, null);
				// The repository call either acquires the whole batch or reports failure; 100 is
				// passed through to it unchanged.
				if (!repository.TryAcquireRouteLocks(acquiredLocks, null, 100))
				{
					if (gpMessages != null)
					{
						var sb = Resources.OneOrMoreRoutesLocked;
						gpMessages.AddError(0, sb);
					}
					return false;
				}

				return true;
			}
			catch (Exception e)
			{
				Logger.ErrorException(e.Message, e);
				// Unlike CanAcquireRouteLocks, exceptions here are also surfaced in the execution
				// messages.
				gpMessages?.AddError(0, e.Message);
				return false;
			}
		}

	}
}
