/*
 * Base for map tools that work on features of one in-memory layer held in an overlay. A tool is
 * enabled only when a target overlay is set, and it activates only when both the layer and the
 * overlay are set. Activation turns off the default context menu, clears all selections and starts
 * a mouse-move snap that finds the nearest feature and sets a hand cursor over it. Holding Shift
 * pauses that snap, and FireInMemObjOperation publishes operations on in-memory objects on the
 * global event topic.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using LANNOLOR.Welrilio.Infrastructure.Interface;
using LANNOLOR.Welrilio.Infrastructure.Interface.Enum;
using LANNOLOR.Welrilio.MapView.Views.MapUtility;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.EventBroker;
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.DesktopEdition;

namespace LANNOLOR.Welrilio.MapView.Views.MapTools
{
    abstract class MapToolInMemLayerInteractiveBase: MapToolBase
    {
        #region Protected Fields
        protected InMemoryFeatureLayer TargetLayer;
        protected LayerOverlay TargetOverlay;

        protected string SnappingItem;
        protected Feature SnappedFeature;
        #endregion

        #region Overried
        protected override bool IsEnable()
        {
            return TargetOverlay != null && base.IsEnable();
        }

        protected override bool OnActivated()
        {
            // Checked before base.OnActivated so nothing from the base runs when the tool has no
            // target.
            if (TargetLayer == null || TargetOverlay == null || !base.OnActivated())
                return false;

            MapPresenter.View.EnableDefaultContextMenu(false);

            MapCtrl.MouseMove -= MapHook_MouseMove;
            MapCtrl.MouseMove += MapHook_MouseMove;

            MapToolSelectorBase.ClearAllSelection();
            return true;
        }

        protected override void OnDisabled()
        {
            // Turns the default context menu back on, undoing the change made on activation.
            MapPresenter.View.EnableDefaultContextMenu(true);
            MapCtrl.MouseMove -= MapHook_MouseMove;

            base.OnDisabled();
        }

        protected override void MapHook_KeyDown(object sender, KeyEventArgs e)
        {
            // during moving node, skip showing node attribute window
            if (e.KeyCode == Keys.ShiftKey)
                MapCtrl.MouseMove -= MapHook_MouseMove;

            base.MapHook_KeyDown(sender, e);
        }

        protected override void MapHook_KeyUp(object sender, KeyEventArgs e)
        {
            // during moving node, skip showing node attribute window
            if(e.KeyCode == Keys.ShiftKey)
                MapCtrl.MouseMove += MapHook_MouseMove;

            base.MapHook_KeyUp(sender, e);
        }
        #endregion

        #region Public Methods
        internal static void FireInMemObjOperation(InMemObjOperation operation, params object[] inMemObj)
        {
            try
            {
                // The event goes out with a null work item at global scope; when the broker
                // collected a subscriber's exception, that exception reaches the caller unwrapped.
                MapPresenter.WorkItem.EventTopics["InMemMapObjOperation"].Fire(MapPresenter.View, new InMemObjectOpEventArgs(operation, inMemObj), null,
                                                                       PublicationScope.Global);
            }
            catch (EventTopicException e)
            {
                if (e.Exceptions.Count > 0)
                    throw e.Exceptions[0];
                else
                    throw;
            }
        }
        #endregion

        #region Event Handler
        protected virtual void MapHook_MouseMove(object sender, MouseEventArgs e)
        {
            PointShape pointShape = ExtentHelper.ToWorldCoordinate(MapCtrl.CurrentExtent, e.X, e.Y, MapCtrl.Width, MapCtrl.Height);

            // The layer is opened just for this query and closed right after.
            TargetLayer.Open();
            Collection<Feature> features = TargetLayer.FeatureSource.GetFeaturesNearestTo(pointShape, MapCtrl.MapUnit, 1, new List<string>(),
                                                            MapUtils.SelectionDistance(MapCtrl, 6f),
                                                            DistanceUnit.Meter);
            TargetLayer.Close();
            // Reset before the check so leaving a feature clears the previous snap; only a single
            // hit within the selection tolerance counts.
            SnappedFeature = null;
            if (features.Count == 1)
                SnappedFeature = features[0];

            SetToolCursor(SnappedFeature != null);
        }

        protected override void SetupTarget(string layerName)
        {
            // Only null or empty clears the target; any other name leaves both fields unchanged
            // here.
            if (string.IsNullOrEmpty(layerName))
            {
                TargetLayer = null;
                TargetOverlay = null;
            }
        }
        #endregion
    }
}
