/*
 * Lets the user pick a database feature on the map and send it to the data view. Mouse moves run
 * the inherited snapping search, which records the nearest table row under the cursor. A click
 * then reads that recorded table and MUID and publishes an Add request for that single row on the
 * DbViewOperationNotification topic. Handlers are attached on activation and removed on disable.
 */
using System.Collections.Generic;
using LANNOLOR.Welrilio.Infrastructure.Interface;
using LANNOLOR.Welrilio.Infrastructure.Interface.Enum;
using LANNOLOR.Welrilio.MapView.Views.MapUtility;
using Microsoft.Practices.CompositeUI.EventBroker;
using ThinkGeo.MapSuite.DesktopEdition;

namespace LANNOLOR.Welrilio.MapView.Views.MapTools.BasisTools
{
    class MapToolIdentifier:MapToolCrossLayerBase
    {
        #region Properties
        public override MapToolType ToolType
        {
            get { return MapToolType.Identify; }
        }
        #endregion

        #region Override
        protected override bool OnActivated()
        {
            if (!base.OnActivated())
                return false;

            // bind map ToolClick event
            MapCtrl.MapClick -= MapHook_MapClick;
            // Paired with the removal above, this keeps one subscription when the tool is
            // activated again.
            MapCtrl.MapClick += MapHook_MapClick;

            MapCtrl.MouseMove -= MapHook_MouseMove;
            MapCtrl.MouseMove += MapHook_MouseMove;
            return true;
        }
        #endregion

        #region Map Event Handler
        //Operate data editor when highlight by mouse-click
        void MapHook_MapClick(object sender, MapClickWinformsMapEventArgs e)
        {
            // Only a snap to a database table counts; a hit on an overlay layer sets
            // SnappingFeatureId instead and is ignored here.
            if (SnappingTable == null || string.IsNullOrEmpty(SnappingMuid))
                return;

            try
            {
                var idDict = new Dictionary<string, List<string>>{{SnappingTable.TableName, new List<string>{SnappingMuid}}};
                MapPresenter.WorkItem.EventTopics["DbViewOperationNotification"].Fire(MapPresenter.View, new DbViewOpEventArgs(DbViewOperation.Add, idDict),
                                                                                                    MapPresenter.WorkItem, PublicationScope.Global);
            }catch(EventTopicException exp)
            {
                // Rethrows the first subscriber's exception so callers see it instead of the
                // broker wrapper.
                if (exp.Exceptions.Count > 0)
                    throw exp.Exceptions[0];
                else
                    throw;
            }
        }

        protected override void OnDisabled()
        {
            MapCtrl.MapClick -= MapHook_MapClick;
            MapCtrl.MouseMove -= MapHook_MouseMove;

            base.OnDisabled();
        }
        #endregion
    }
}
