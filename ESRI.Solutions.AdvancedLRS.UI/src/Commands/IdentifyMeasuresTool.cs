/*
 * A map tool that identifies route locations at a clicked map point by buffering that point and
 * handing the buffer and the point to a control hosted in a dockable window. OnCreate resolves the
 * hook helper, the application, the snapping environment and feedback, and the dockable window,
 * and the tool ends up disabled unless the dockable window is found. OnMouseMove rereads a
 * registry flag on every move and, when it is set, snaps the cursor and stores the snapped
 * location. OnMouseUp then prefers that stored location over the raw click. Refresh forwards
 * repaints to the snapping feedback.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.ADF.BaseClasses;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.ArcMapUI;
using RegistryHelper = ESRI.Solutions.AdvancedLRS.Core.Utils.RegistryHelper;
using ESRI.Solutions.AdvancedLRS.UI.ExtensionMethods;
using ESRI.ArcGIS.Controls;
using ESRI.ArcGIS.esriSystem;
using System.Diagnostics;
using ESRI.ArcGIS.ADF;
using InvalidCastException = System.InvalidCastException;
using NLog;

namespace ESRI.Solutions.AdvancedLRS.UI.Commands
{
	[Guid("51adf937-6381-407c-8033-4b7616317e3f")]
	[ClassInterface(ClassInterfaceType.None)]
	[ProgId("ESRI.Solutions.AdvancedLRS.UI.IdentifyMeasuresTool")]
	[ComVisible(true)]
	public sealed class IdentifyMeasuresTool : BaseTool
	{
		#region Private Member Variables
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Recomputed from the registry on every mouse move, so OnMouseUp uses the setting as read
		/// at the last move.
		/// </summary>
		private bool _useSnapping;
		/// <summary>
		/// Map location of the last successful snap; null when snapping is off or the last move
		/// snapped to nothing.
		/// </summary>
		private IPoint _snapPosition;

		private ISnappingEnvironment _snappingEnv;
		private ISnappingFeedback _snappingFeedback;
		private IHookHelper _hookHelper;
		private IApplication _application;
		private IDockableWindow _dockableWindow;

		/// <summary>
		/// Identifier passed to the window manager in SetupDockableWindow to find the window that
		/// hosts IdentifyMeasuresControl.
		/// </summary>
		private const string DockableWindowGuid = "{FE240599-25B5-4D5D-A114-640693511A27}";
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
			// The doubled braces are format escapes, so the key ends in the GUID wrapped in single
			// braces, as in CLSID\{guid}.
			string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
			MxCommands.Register(regKey);
			ControlsCommands.Register(regKey);
		}
		/// <summary>
		/// Required method for ArcGIS Component Category unregistration -
		/// Do not modify the contents of this method with the code editor.
		/// </summary>
		private static void ArcGISCategoryUnregistration(Type registerType)
		{
			string regKey = string.Format("HKEY_CLASSES_ROOT\\CLSID\\{{{0}}}", registerType.GUID);
			MxCommands.Unregister(regKey);
			ControlsCommands.Unregister(regKey);
		}

		#endregion
		#endregion

	    public IdentifyMeasuresTool()
		{
			m_category = "Roads and Highways";
			m_caption = Properties.Resources.IdentifyLRSRouteLocations;
		    m_message = Properties.Resources.IdentifyMeasuresToolMessage;
			m_toolTip = Properties.Resources.IdentifyLRSRouteLocations;
			m_name = "AdvancedLRS_IdentifyMeasuresTool";

			try
			{
				m_bitmap = Properties.Resources.IdentifyLRMS16;
				// The cursor comes from a resource named after the type,
				// "IdentifyMeasuresTool.cur"; a failure here or in loading the bitmap is only
				// traced, so construction still completes.
				m_cursor = new Cursor(GetType(), GetType().Name + ".cur");
			}
			catch (Exception ex)
			{
				Trace.WriteLine(ex.Message, "Invalid Bitmap");
			}
		}

		public override bool Enabled
		{
			get
			{
				// Decided only by the application captured in OnCreate and the extension check;
				// m_enabled is not consulted here.
				if ((_application == null) || !_application.IsAdvancedLrsExtensionEnabled())
					return false;

				return true;
			}
		}

		public override void OnCreate(object hook)
		{
			try
			{
				// Setting Hook can throw for a hook it cannot wrap; a throw, or a hook with no
				// active view, leaves _hookHelper null and the tool disabled.
				_hookHelper = new HookHelperClass {Hook = hook};
				if (_hookHelper.ActiveView == null)
					_hookHelper = null;
			}
			catch
			{
				_hookHelper = null;
			}

			if (_hookHelper == null)
				m_enabled = false;
			else
			{
				m_enabled = true;
				// _application is set only for an IMxApplication hook, so under any other host the
				// else branch below disables the tool.
				if (hook is IMxApplication)
					_application = hook as IApplication;
			}

			if (_application != null)
			{
				_snappingEnv = _application.FindExtensionByCLSID(new UIDClass { Value = "{E07B4C52-C894-4558-B8D4-D4050018D1DA}" }) as ISnappingEnvironment;
				_snappingFeedback = new SnappingFeedbackClass();
				// The feedback object created here is used unconditionally by OnMouseMove.
				_snappingFeedback.Initialize(_application, _snappingEnv, true);
				SetupDockableWindow();
				if (_dockableWindow != null)
					_dockableWindow.Dock(esriDockFlags.esriDockShow);
				// The final enabled state depends only on the dockable window, because OnMouseUp
				// shows its results there.
				m_enabled = _dockableWindow != null;
			}
			else
			{
				m_enabled = false;
			}
		}
	
		public override void OnClick()
		{
		}

		public override void OnMouseMove(int button, int shift, int x, int y)
		{
			// A missing value or 0 turns snapping off; any other number turns it on.
			var useSnapping = RegistryHelper.GetRegistryKey("SOFTWARE\\EsriLocationReferencing", "UseSnappingToIdentifyMeasures", 0);
			_useSnapping = useSnapping.HasValue && (useSnapping.Value != 0);

			ISnappingResult snapResult = null;
			if (_useSnapping)
			{
				var mxApp = _hookHelper.Hook as IMxApplication;
				if (mxApp != null)
				{
					_snapPosition = mxApp.Display.DisplayTransformation.ToMapPoint(x, y);
					snapResult = _snappingEnv.PointSnapper.Snap(_snapPosition);
				}
			}
			// Update runs on every move, receiving null when snapping is off or nothing was
			// snapped.
			_snappingFeedback.Update(snapResult, 0);
			// Replaces the unsnapped point computed above with the snap location, or null, so only
			// a real snap survives to OnMouseUp.
			_snapPosition = snapResult == null ? null : snapResult.Location;
		}

		public override void OnMouseUp(int button, int shift, int x, int y)
		{
			try
			{
				// Only button 1, the left mouse button in ArcObjects events, starts an identify.
				if (button == 1)
				{
					var mxApp = _hookHelper.Hook as IMxApplication;
					if (mxApp != null)
					{
						var identifyLocation = mxApp.Display.DisplayTransformation.ToMapPoint(x, y);
						// A snapped point wins only if snapping is on and the last move actually
						// snapped.
						if (_useSnapping && _snapPosition != null)
							identifyLocation = _snapPosition;
						var point = (ITopologicalOperator)identifyLocation;
						var app = _hookHelper.Hook as IApplication;
						if (app != null)
						{
							var doc = app.Document as IMxDocument;
							if (doc != null)
							{
								// The point is widened into a polygon whose radius is the
								// document's search tolerance; with a tolerance of 5, the polygon
								// is a circle of radius 5 around the point.
								var polygon = point.Buffer(doc.SearchTolerance);
								// Gives the buffer the spatial reference of the map returned by
								// GetMap.
								polygon.SpatialReference = app.GetMap().SpatialReference;

								_dockableWindow.Show(true);
								var dockableWindowControl = _dockableWindow.UserData as IdentifyMeasuresControl;
								if (dockableWindowControl != null)
								{
									// The hook helper is handed to the control on every identify,
									// before the control receives the polygon and the point.
									dockableWindowControl.HookHelper = _hookHelper;
									dockableWindowControl.IdentifyLocation(polygon, identifyLocation);
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Failures are only logged; the user sees no message.
				Logger.ErrorException(ex.Message, ex);
			}
		}

	    public override void Refresh(int hDC)
		{
			// Guarded because the feedback object exists only if OnCreate found an application.
			if (_snappingFeedback != null)
				_snappingFeedback.Refresh(hDC);
		}

		private void SetupDockableWindow()
		{
			// The lookup runs once; later calls keep the cached window.
			if (_dockableWindow == null)
			{
				var windowManager = _application as IDockableWindowManager;
				if (windowManager != null)
				{
					UID dockWinId = new UIDClass { Value = DockableWindowGuid };
					_dockableWindow = windowManager.GetDockableWindow(dockWinId);
				}
			}
		}
	}
}
