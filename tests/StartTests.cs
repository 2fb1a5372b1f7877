/*
 * Checks the state right after start-up. The map's database layers hold exactly the MUIDs of their
 * tables, and reopening under the water-distribution model reloads the layers and publishes
 * MapInitializing once. Both helpers sort their MUIDs so layer and table compare by content.
 */
using System.Linq;
using LANNOLOR.Welrilio.DataModule.Interface.DataType;
using LANNOLOR.Welrilio.MapView.Views.MapUtility;
using ThinkGeo.MapSuite.Core;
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

        /// <summary>
        /// Reads every feature of the layer bound to the table, without columns, since only Ids are
        /// compared.
        /// </summary>
        private string[] LayerMuids(string table)
        {
            return _host.Ui(() => ActiveModel.GetDbTargetLayer(table).FeatureSource.GetAllFeatures(ReturningColumnsType.NoColumns).Select(f => f.Id).OrderBy(m => m).ToArray());
        }

        private string[] TableMuids(string table)
        {
            return _host.Ui(() => _host.Shell.DataTables[table].GetMUIDs().OrderBy(m => m).ToArray());
        }

        [Fact]
        public void TheExampleHostShowsTheSampleNetworkInTheDatabaseLayers()
        {
            Assert.NotEmpty(TableMuids("msm_Node"));
            Assert.Equal(TableMuids("msm_Node"), LayerMuids("msm_Node"));
            Assert.Equal(TableMuids("msm_Link"), LayerMuids("msm_Link"));
        }

        [Fact]
        public void OpeningAnotherDatabaseReloadsTheMapAndPublishesItsInitialization()
        {
            // Cleared first, so the count covers only this reopen.
            _host.Events.Clear();
            _host.Reopen(MUModelOption.WaterDistribution);
            Assert.Equal(1, _host.Events.Count("MapInitializing"));
            Assert.Equal(TableMuids("mw_Pipe"), LayerMuids("mw_Pipe"));
            // Reopens in the default model so later tests start from it.
            _host.Reopen();
            Assert.Equal(TableMuids("msm_Link"), LayerMuids("msm_Link"));
        }
    }
}
