/*
 * Implements an ArcMap tool that places a calibration point on a network route. Mouse moves snap
 * the cursor position and draw it as an inverted agent, while a left click finds the route near
 * the click through EditCalibrationPointImpl. The click then opens or refreshes a single modeless
 * form and marks the picked point with a violet graphic. When the form closes with OK, its values
 * and the stored _selectedPoint go to CreateCalibrationPoint, and the marker graphic is removed on
 * any close.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;

using ESRI.Solutions.AdvancedLRS.Core;
using ESRI.Solutions.AdvancedLRS.Core.DAL;
using ESRI.Solutions.AdvancedLRS.UI;
using ESRI.Solutions.AdvancedLRS.UI.ExtensionMethods;
using ESRI.Solutions.RoadsAndHighways.Core;
using ESRI.Solutions.RoadsAndHighways.UI.ExtensionMethods;
using ESRI.Solutions.RoadsAndHighways.UI.Forms;
using ESRI.Solutions.RoadsAndHighways.UI.HelperClasses;
using ESRI.Solutions.RoadsAndHighways.UI.Properties;
using ESRI.Solutions.RoadsAndHighways.UI.Utils;

namespace ESRI.Solutions.RoadsAndHighways.UI.Tools
{
	/// <summary>
	/// A tool to create a calibration point along a network route
	/// 
	/// The user selects a point along the route and the Add/Edit Calibration Point Form
	/// appears. When the form is accepted, the calibration point is created and, if
	/// requested, the downstream calibration points on this route are recalibrated.
	/// </summary>
	[Guid("CD70BC73-EDD7-4E78-918B-D8381C92169E")]
	[ClassInterface(ClassInterfaceType.None)]
	[ProgId("ESRI.Solutions.RoadsAndHighways.UI.Tools.AddCalibrationPointTool")]
	[ComVisible(true)]
	public sealed class AddCalibrationPointTool : BaseTool
	{
		#region private properties

		private IApplication _application;
		private IEditor2 _editor;
		/// <summary>
		/// Last snapped location drawn with InvertAgent; inverted drawing is erased by drawing
		/// again at the same spot, so it is kept until the next move, Deactivate or Refresh.
		/// </summary>
		private IPoint _snapPosition;
		/// <summary>
		/// Set by SelectRoute on each left click and read when the form closes; a second click
		/// before closing replaces it, so the latest picked point is the one used.
		/// </summary>
		private IPoint _selectedPoint;

		private IHighwaysToolsShared _ext;
		private EditCalibrationPointImpl _ecpi;

		/// <summary>
		/// Kept so a later click reinitializes the open form instead of opening another; cleared
		/// when the form closes.
		/// </summary>
		private EditCalibrationPointForm _editCalibrationPointForm;

		#endregion

		#region COM Registration Function(s)
		[ComRegisterFunction]
		[ComVisible(false)]
		static void RegisterFunction(Type registerType)
		{
			// Required for ArcGIS Component Category Registrar support
			ArcGISCategoryRegistration(registerType);
		}

		[ComUnregisterFunction]
		[ComVisible(false)]
		static void UnregisterFunction(Type registerType)
		{
			// Required for ArcGIS Component Category Registrar support
			ArcGISCategoryUnregistration(registerType);
		}

		#region ArcGIS Component Category Registrar generated code
		/// <summary>
		/// Required method for ArcGIS Component Category registration -
		/// Do not modify the contents of this method with the code editor.
		/// </summary>
		private static void ArcGISCategoryRegistration(Type registerType)
		{
			// Doubled braces are literal braces in string.Format, giving the CLSID key with the
			// GUID inside braces.
			string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
			MxCommands.Register(regKey);

		}
		/// <summary>
		/// Required method for ArcGIS Component Category unregistration -
		/// Do not modify the contents of this method with the code editor.
		/// </summary>
		private static void ArcGISCategoryUnregistration(Type registerType)
		{
			string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
			MxCommands.Unregister(regKey);

		}

		#endregion
		#endregion

		/// <summary>
		/// Fetched lazily and stays null while no application hook is set; Enabled passes that
		/// value on to CanEnableEditingTool.
		/// </summary>
		private IHighwaysToolsShared RHExtension
		{
			get
			{
				if (_ext == null && _application != null)
				{
					_ext = _application.GetHighwaysToolsSharedExt();
				}

				return _ext;
			}
		}

		public AddCalibrationPointTool()
		{
			base.m_category = "Roads and Highways";
			base.m_caption = Resources.AddCalibrationPoint;
			base.m_message = Resources.AddCalibrationPointMessage;
			base.m_toolTip = Resources.AddCalibrationPoint;
			base.m_name = "Roads and HighwaysAddCalibrationPointTool"; //unique id, non-localizable (e.g. "MyCategory_ArcMapTool")
			base.m_bitmap = Resources.CalPntsAddNew16;

			m_cursor = System.Windows.Forms.Cursors.Cross;
			_snapPosition = null;
			_selectedPoint = null;
			_editCalibrationPointForm = null;
		}

		public override bool Enabled
		{
			get
			{
				return CommandUtils.CanEnableEditingTool(_application, RHExtension);
			}
		}
		public override void OnCreate(object hook)
		{
			_application = hook as IApplication;
			_editor = _application.GetEditor();
			_ext = _application.GetHighwaysToolsSharedExt();
			// The tool is enabled only when the hook is the ArcMap application.
			base.m_enabled = hook is ESRI.ArcGIS.ArcMapUI.IMxApplication;
			_ecpi = new EditCalibrationPointImpl(_application);
		}

		public override void OnClick()
		{
			// Only warns here; the tool still becomes active and OnMouseUp repeats the check
			// before doing any work.
			IFeatureLayer calibrationPointFeatureLayer = EditCalibrationPointImpl.GetCalibrationPointFeatureLayer(RHExtension, _application);
			if (calibrationPointFeatureLayer == null)
			{
				MessageBox.Show(Resources.NoCalibrationPointLayerInTOC
					, "Roads and Highways"
					, MessageBoxButtons.OK
					, MessageBoxIcon.Information);
			}
		}

		public override bool Deactivate()
		{
			// Erases the agent still on screen before forgetting its position; dropping it without
			// inverting would leave a stray mark.
			if (_snapPosition != null)
			{
				_editor.InvertAgent(_snapPosition, 0);
			}
			_snapPosition = null;
			return true;
		}

		public override void OnMouseMove(int button, int shift, int x, int y)
		{
			if (_snapPosition != null)
			{
				_editor.InvertAgent(_snapPosition, 0);
			}
			// Order matters: the old agent is erased first, then the pixel is converted to map
			// coordinates, snapped in place by the snap environment, and drawn.
			_snapPosition = _editor.Display.DisplayTransformation.ToMapPoint(x, y);
			((ISnapEnvironment)_editor).SnapPoint(_snapPosition);
			_editor.InvertAgent(_snapPosition, 0);
		}

		public override void OnMouseUp(int button, int shift, int x, int y)
		{
			//Do not handle any action except LButton
			if (button != 1)
				return;

			IFeatureLayer calibrationPointFeatureLayer = EditCalibrationPointImpl.GetCalibrationPointFeatureLayer(RHExtension, _application);
			if (calibrationPointFeatureLayer == null)
			{
				MessageBox.Show(Resources.NoCalibrationPointLayerInTOC
					, "Roads and Highways"
					, MessageBoxButtons.OK
					, MessageBoxIcon.Information);
				return;
			}

			// Find the route
			NetworkRouteRepository networkRepository = new NetworkRouteRepository(RHExtension.Lrs,
				 RHExtension.Network.NetworkId, false, null) { TemporalViewDate = _ext.TemporalDate };

			IFeature route;
			// Searches within the map document tolerance around pixel x,y and returns the route
			// and the point on it through out parameters.
			_ecpi.SelectRoute(_application, RHExtension.Network, _ext.FeatureLayer, x, y,
				RHExtension.MxdSearchTolerance, networkRepository, out route, out _selectedPoint);

			if (route == null)
			{
				_application.StatusBar.set_Message(0, Resources.NoRouteFound);
				return;
			}

			NetworkRoute networkRoute;
			string routeMeasureReference;
			string routeDescription;
			_ecpi.GetRouteInfo(route, _selectedPoint, networkRepository, RHExtension.Network,
				 out networkRoute, out routeMeasureReference, out routeDescription);

			// Creates a new form when none exists or the old one is disposed; otherwise the open
			// form is reloaded with the new route and point and focused.
			if ((_editCalibrationPointForm == null) || (_editCalibrationPointForm.IsDisposed))
			{
				_editCalibrationPointForm = new EditCalibrationPointForm(_application, RHExtension.Network,
					networkRoute, routeMeasureReference, _selectedPoint, true);
				_editCalibrationPointForm.FormClosed += EditCalibrationPointForm_FormClosed;
				// Wrapping the application window handle makes ArcMap the owner of the modeless
				// form.
				_editCalibrationPointForm.Show(new Win32WindowWrapper(new IntPtr(_application.hWnd)));
			}
			else
			{
				_editCalibrationPointForm.Init(RHExtension.Network, networkRoute, routeMeasureReference,
					_selectedPoint);
				_editCalibrationPointForm.Focus();
			}

			IMap map = _application.GetMap();
			// Removes any earlier marker with the same tag first, so at most one violet point is
			// shown.
			map.RemoveGraphics("9BA0F58E-01D1-4DB0-A55D-7DCDBD9266B2", true);
			map.AddGraphic(_selectedPoint, ArcObjectsColor.RgbColorViolet, ArcObjectsColor.RgbColorViolet, "9BA0F58E-01D1-4DB0-A55D-7DCDBD9266B2", false);
			_application.GetActiveView().PartialRefresh(esriViewDrawPhase.esriViewGraphics, null, null);
			_application.RefreshViewerWindows();
			// Clearing the current tool ends the tool after each pick, which triggers Deactivate;
			// the user reselects the tool to pick again.
			_application.CurrentTool = null;
		}

		private void EditCalibrationPointForm_FormClosed(object sender, FormClosedEventArgs e)
		{
			EditCalibrationPointForm ecpf = sender as EditCalibrationPointForm;
			if (ecpf != null)
			{
				// Detached so the closed form no longer calls back into this tool.
				ecpf.FormClosed -= EditCalibrationPointForm_FormClosed;
				// Only an OK result creates a point; any other close just drops the form and the
				// marker.
				if (ecpf.DialogResult == DialogResult.OK)
				{
					// create the calibration point
					bool created = _ecpi.CreateCalibrationPoint(RHExtension, _editor, ecpf.NetworkId,
						 ecpf.RouteIdText, ecpf.Measure, ecpf.FromDate, ecpf.ToDate,
						 _selectedPoint, ecpf.RecalibrateDownstream);
					// The geography is redrawn only when a point was actually created.
					if (created)
					{
						IActiveView av = _application.GetActiveView();
						if (av != null)
							av.PartialRefresh(esriViewDrawPhase.esriViewGeography, null, null);
					}
				}
				_editCalibrationPointForm = null;
			}

			// Runs even when the sender is not the form, so the marker is always cleared.
			_application.GetMap().RemoveGraphics("9BA0F58E-01D1-4DB0-A55D-7DCDBD9266B2", true);
		}

		/// <summary>
		/// Redraws the agent onto the given device context after the view repaints, keeping the
		/// snap mark in step with the screen.
		/// </summary>
		public override void Refresh(int hDC)
		{
			if (_snapPosition != null)
			{
				_editor.InvertAgent(_snapPosition, hDC);
			}
		}
	}
}
