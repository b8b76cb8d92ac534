using System.Runtime.InteropServices;
using ESRI.ArcGIS.esriSystem;
using ESRI.Solutions.AdvancedLRS.UI.Extension;
using ESRI.Solutions.RoadsAndHighways.UI.Extension;
using Xunit;

namespace ESRI.Solutions.Tests
{
    /// <summary>Part 005: the extension as the host starts it. The licence service refuses, so it cannot be enabled.</summary>
    [Collection(PreserializedResources.Name)]
    public class RoadsAndHighwaysUiTests
    {
        [Fact]
        public void ExtensionStartsWithTheApplicationButCannotBeEnabled()
        {
            var app = new Host.HostApplication();
            IExtension extension = new RoadsAndHighwaysExtension();
            object initializationData = app;
            extension.Startup(ref initializationData);
            Assert.Equal("Roads and Highways", extension.Name);
            Assert.Same(app, ((IAdvancedLrsExtension)extension).Application);
            Assert.NotNull(((IAdvancedLrsExtension)extension).MxDocumentEventsHandler);

            var config = (IExtensionConfig)extension;
            var refused = Assert.Throws<COMException>(() => config.State = esriExtensionState.esriESEnabled);
            Assert.Equal("The Roads and Highways license is not available.", refused.Message);
            Assert.NotEqual(esriExtensionState.esriESEnabled, config.State);

            config.State = esriExtensionState.esriESDisabled;
            Assert.Equal(esriExtensionState.esriESDisabled, config.State);

            extension.Shutdown();
            Assert.Null(((IAdvancedLrsExtension)extension).Application);
            Assert.Null(((IAdvancedLrsExtension)extension).MxDocumentEventsHandler);
        }
    }
}
