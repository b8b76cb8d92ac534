/*
 * Checks that the shared highways tools extension has what an apply operation needs. At the first
 * missing item it shows an information message titled with the ApplyValidation resource and
 * returns Failed. The two specific validators run the core check first. When it passes, they give
 * the extension a new Redline if none is selected, so they change its state as well as checking
 * it.
 */
using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.RoadsAndHighways.Core.Classes;
using Redline = ESRI.Solutions.RoadsAndHighways.Core.Classes.Redline;
using ESRI.Solutions.RoadsAndHighways.Core.Properties;

namespace ESRI.Solutions.RoadsAndHighways.Core.Helpers
{
	public static class ValidationUtils
	{
		private static readonly string Validation = Resources.ApplyValidation;

		/// <summary>
		/// The checks run in the order extension, Lrs, Network, so each later check can dereference
		/// what an earlier one confirmed. Only the first failure is reported.
		/// </summary>
		public static EnumTransCoreApplyReturnValues ExtensionValidateCore(IHighwaysToolsShared ext)
		{
			if (ext == null)
			{
				MsgHelper.ShowInfoMesssage(Resources.ExtensionObjectNotFound, Validation);
				return EnumTransCoreApplyReturnValues.Failed;
			}

			if (ext.Lrs == null)
			{
				MsgHelper.ShowInfoMesssage(Resources.LRSNotFound, Validation);
				return EnumTransCoreApplyReturnValues.Failed;
			}

			if (ext.Network == null)
			{
				MsgHelper.ShowInfoMesssage(Resources.NetworkNotFound, Validation);
				return EnumTransCoreApplyReturnValues.Failed;
			}

			return EnumTransCoreApplyReturnValues.Success;
		}

		public static EnumTransCoreApplyReturnValues ExtensionValidation2(IHighwaysToolsShared highwaysToolsShared)
		{
			if (ExtensionValidateCore(highwaysToolsShared) == EnumTransCoreApplyReturnValues.Failed)
			{
				return EnumTransCoreApplyReturnValues.Failed;
			}

			// A null or empty centerline selection fails. The default redline below is set only
			// after this check passes.
			if (highwaysToolsShared.SelectedCenterlines == null || highwaysToolsShared.SelectedCenterlines.Count == 0)
			{
				MsgHelper.ShowInfoMesssage(Resources.CenterlinesNotSpecified, Validation);
				return EnumTransCoreApplyReturnValues.Failed;
			}

			if (highwaysToolsShared.RedlineSelected == null)
			{
				// Network is non-null here because the core check passed. The new Redline gets a
				// null first argument, the extension's Lrs and the network's field separator.
				Redline r = new Redline(null, highwaysToolsShared.Lrs, highwaysToolsShared.Network.FieldSeparator);
				highwaysToolsShared.RedlineSelected = r;
			}

			return EnumTransCoreApplyReturnValues.Success;
		}

		public static EnumTransCoreApplyReturnValues ExtensionValidationRetireRoute(IHighwaysToolsShared highwaysToolsShared)
		{
			// A null extension short-circuits to Failed without the message the core check would
			// show. Unlike ExtensionValidation2, no centerline selection is required.
			if (highwaysToolsShared == null || ExtensionValidateCore(highwaysToolsShared) == EnumTransCoreApplyReturnValues.Failed)
			{
				return EnumTransCoreApplyReturnValues.Failed;
			}

			if (highwaysToolsShared.RedlineSelected == null)
			{
				Redline r = new Redline(null, highwaysToolsShared.Lrs, highwaysToolsShared.Network.FieldSeparator);
				highwaysToolsShared.RedlineSelected = r;
			}

			return EnumTransCoreApplyReturnValues.Success;
		}
	}
}
