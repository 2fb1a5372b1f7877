using System.Linq;
using LANNOLOR.Welrilio.MapView.Views.MapUtility;
using Xunit;

namespace LANNOLOR.Welrilio.MapView.Tests
{
    [Collection("Host")]
    public class StartTests
    {
        private readonly HostFixture _host;

        public StartTests(HostFixture host)
        {
            _host = host;
        }

        [Fact]
        public void TheExampleHostShowsTheSampleNetworkInTheDatabaseLayers()
        {
            var nodes = _host.Ui(() => ActiveModel.GetDbTargetLayer("msm_Node").FeatureSource.GetAllFeatures(ThinkGeo.MapSuite.Core.ReturningColumnsType.NoColumns).Select(f => f.Id).ToList());
            var expected = _host.Ui(() => _host.Shell.DataTables["msm_Node"].GetMUIDs());
            Assert.NotEmpty(expected);
            Assert.Equal(expected.OrderBy(m => m), nodes.OrderBy(m => m));
        }
    }
}
