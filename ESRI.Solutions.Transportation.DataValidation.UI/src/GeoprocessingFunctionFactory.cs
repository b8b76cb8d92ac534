namespace ESRI.Solutions.Transportation.DataValidation.UI
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Runtime.InteropServices;

	using ESRI.ArcGIS.esriSystem;
	using ESRI.ArcGIS.Geodatabase;
	using ESRI.ArcGIS.Geoprocessing;

	/// <summary>
	/// The function factory through which the geoprocessing framework finds the tools of this
	/// assembly. It hands out each tool by its Name (the tool's GPName), together with the tool's
	/// name object, and nothing else.
	/// </summary>
	[Guid("5e0f6a4c-2b7d-4c39-9f1e-8d2a4b6c3e71")]
	[ClassInterface(ClassInterfaceType.None)]
	[ProgId("ESRI.Solutions.Transportation.DataValidation.UI.GeoprocessingFunctionFactory")]
	[ComVisible(true)]
	public class GeoprocessingFunctionFactory : IGPFunctionFactory
	{
		#region Member Variables
		private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

		/// <summary>
		/// The toolbox alias. A tool is run by name as Name + "_" + ToolAlias, and its metadata file
		/// is Name + "_" + ToolAlias + ".xml".
		/// </summary>
		public const string ToolAlias = "locref";

		private const string FactoryName = "DataValidationGPFunctionFactory";

		/// <summary>
		/// One entry per tool: its name, display name, description and how it is made. The order is
		/// the order GetFunctionNames lists them in.
		/// </summary>
		private static readonly List<ToolEntry> Tools = new List<ToolEntry>
		{
			new ToolEntry(MValueConverter.GPName, MValueConverter.GPDisplayName, MValueConverter.Description, () => new MValueConverter()),
			new ToolEntry(EventOutOfRangeDetector.GPName, EventOutOfRangeDetector.GPDisplayName, EventOutOfRangeDetector.Description, () => new EventOutOfRangeDetector()),
			new ToolEntry(LinearEventGapDetector.GPName, LinearEventGapDetector.GPDisplayName, LinearEventGapDetector.Description, () => new LinearEventGapDetector()),
			new ToolEntry(LinearEventOverlapDetector.GPName, LinearEventOverlapDetector.GPDisplayName, LinearEventOverlapDetector.Description, () => new LinearEventOverlapDetector()),
			new ToolEntry(NonMonotonicRouteDetector.GPName, NonMonotonicRouteDetector.GPDisplayName, NonMonotonicRouteDetector.Description, () => new NonMonotonicRouteDetector()),
			new ToolEntry(RouteShapeGenerator.GPName, RouteShapeGenerator.GPDisplayName, RouteShapeGenerator.Description, () => new RouteShapeGenerator()),
			new ToolEntry(LrmTranslator.GPName, LrmTranslator.GPDisplayName, LrmTranslator.Description, () => new LrmTranslator()),
			new ToolEntry(CalibrationPointUpdater.GPName, CalibrationPointUpdater.GPDisplayName, CalibrationPointUpdater.Description, () => new CalibrationPointUpdater()),
			new ToolEntry(TableToCsvConverter.GPName, TableToCsvConverter.GPDisplayName, TableToCsvConverter.Description, () => new TableToCsvConverter()),
			new ToolEntry(RouteExporter.GPName, RouteExporter.GPDisplayName, RouteExporter.Description, () => new RouteExporter()),
			new ToolEntry(RelocateEvents.GPName, RelocateEvents.GPDisplayName, RelocateEvents.Description, () => new RelocateEvents()),
			new ToolEntry(IntersectionPointUpdater.GPName, IntersectionPointUpdater.GPDisplayName, IntersectionPointUpdater.Description, () => new IntersectionPointUpdater()),
			new ToolEntry(RouteEventsOverlayer.GPName, RouteEventsOverlayer.GPDisplayName, RouteEventsOverlayer.Description, () => new RouteEventsOverlayer()),
			new ToolEntry(OverlayRouteEventsReporter.GPName, OverlayRouteEventsReporter.GPDisplayName, OverlayRouteEventsReporter.Description, () => new OverlayRouteEventsReporter()),
			new ToolEntry(SampleSectionOverlayer.GPName, SampleSectionOverlayer.GPDisplayName, SampleSectionOverlayer.Description, () => new SampleSectionOverlayer()),
		};
		#endregion

		#region Public Static Properties
		/// <summary>
		/// The folder holding the tools' metadata files: the folder of this assembly, ending with a
		/// separator.
		/// </summary>
		public static string MetadataFileDirectory
		{
			get { return AssemblyDirectory + Path.DirectorySeparatorChar; }
		}

		/// <summary>
		/// The compiled help file the tools' help contexts refer to: it sits beside this assembly
		/// under the assembly's name.
		/// </summary>
		public static string HelpFile
		{
			get { return Path.Combine(AssemblyDirectory, typeof(GeoprocessingFunctionFactory).Assembly.GetName().Name + ".chm"); }
		}
		#endregion

		#region IGPFunctionFactory Members
		/// <summary>
		/// The class identifier of this factory.
		/// </summary>
		public UID CLSID
		{
			get
			{
				UID id = new UIDClass();
				id.Value = GetType().GUID.ToString("B");
				return id;
			}
		}

		public string Name
		{
			get { return FactoryName; }
		}

		public string Alias
		{
			get { return ToolAlias; }
		}

		/// <summary>
		/// Makes a new instance of the tool with the given name; null when no tool of this factory
		/// has that name.
		/// </summary>
		public IGPFunction GetFunction(string Name)
		{
			ToolEntry tool = Find(Name);
			return tool == null ? null : tool.Create();
		}

		/// <summary>
		/// The name object of the tool with the given name; null when no tool of this factory has
		/// that name. Opening the name object asks this factory for the tool.
		/// </summary>
		public IGPName GetFunctionName(string Name)
		{
			ToolEntry tool = Find(Name);
			return tool == null ? null : CreateFunctionName(tool);
		}

		/// <summary>
		/// The name objects of all the tools of this factory.
		/// </summary>
		public IEnumGPName GetFunctionNames()
		{
			IArray names = new EnumGPNameClass();
			foreach (ToolEntry tool in Tools)
			{
				names.Add(CreateFunctionName(tool));
			}
			return (IEnumGPName)names;
		}

		/// <summary>
		/// The tools use no environments of their own.
		/// </summary>
		public IEnumGPEnvironment GetFunctionEnvironments()
		{
			return null;
		}
		#endregion

		#region Private Methods
		private static string AssemblyDirectory
		{
			get { return Path.GetDirectoryName(typeof(GeoprocessingFunctionFactory).Assembly.Location); }
		}

		private static ToolEntry Find(string name)
		{
			ToolEntry tool = Tools.Find(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));
			if (tool == null)
			{
				Logger.Debug("No geoprocessing tool named '" + name + "' in " + FactoryName);
			}
			return tool;
		}

		private IGPName CreateFunctionName(ToolEntry tool)
		{
			IGPName name = new GPFunctionNameClass();
			name.Name = tool.Name;
			name.DisplayName = tool.DisplayName;
			name.Description = tool.Description;
			name.Factory = this;
			return name;
		}

		private class ToolEntry
		{
			public ToolEntry(string name, string displayName, string description, Func<IGPFunction> create)
			{
				Name = name;
				DisplayName = displayName;
				Description = description;
				Create = create;
			}

			public string Name { get; private set; }
			public string DisplayName { get; private set; }
			public string Description { get; private set; }
			public Func<IGPFunction> Create { get; private set; }
		}
		#endregion
	}
}
