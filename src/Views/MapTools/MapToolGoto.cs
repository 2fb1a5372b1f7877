/*
 * Go-to tool: on a map click over a snapped object, it asks the CsEditor accessor for the views
 * that show the object's table and fires a global event to open the first view on that object. The
 * snapped table and id come from the cross-layer base class, which is fed by the mouse-move
 * handler subscribed here. OnActivated and OnDisabled attach and detach the same pair of handlers.
 */
namespace LANNOLOR.Welrilio.MapView.Views.MapTools {
	using LANNOLOR.Welrilio.CSEditors.Interface.Services;
	using System.Collections.Generic;
	using System.Windows.Forms;
	using ThinkGeo.MapSuite.DesktopEdition;

	internal class MapToolGoto : MapToolCrossLayerBase {
		public override MapToolType ToolType => MapToolType.GoTo;

		protected override bool OnActivated() {
			if (!base.OnActivated()) {
				return false;
			}
			MapToolBase.MapCtrl.MapClick -= MapHook_MapClick;
			MapToolBase.MapCtrl.MapClick += MapHook_MapClick;
			MapToolBase.MapCtrl.MouseMove -= MapHook_MouseMove;
			MapToolBase.MapCtrl.MouseMove += MapHook_MouseMove;
			return true;
		}

		private void MapHook_MapClick(object sender, MapClickWinformsMapEventArgs e) {
			// A click with no snapped table or object id does nothing.
			if (this.SnappingTable == null || string.IsNullOrEmpty(this.SnappingMuid)) {
				return;
			}
			ICsEditorAccessor manager = MapToolBase.MapPresenter.WorkItem.Services.Get<ICsEditorAccessor>(true);
			string[] viewNames = manager.GetViewNameFromTable(this.SnappingTable.TableName);
			if (viewNames != null && viewNames.Length > 0) {
				// Only the first view name is used; an empty name, or no view names at all, ends
				// the click.
				if (string.IsNullOrEmpty(viewNames[0])) {
					return;
				}
				// Payload order: the view name, the object id, the topic and name of the map view
				// that sent the request.
				List<string> objsInfo = new List<string> { viewNames[0], this.SnappingMuid, "topic://MapViewModule/MapViewActive", "MapView" };
				try {
					MapToolBase.MapPresenter.WorkItem.EventTopics["topic://MouseModule/CsEditorViewsActive"].Fire(sender, new Microsoft.Practices.CompositeUI.Utility.DataEventArgs<List<string>>(objsInfo), MapToolBase.MapPresenter.WorkItem, Microsoft.Practices.CompositeUI.EventBroker.PublicationScope.Global);
				} catch (Microsoft.Practices.CompositeUI.EventBroker.EventTopicException ex) {
					// A failure inside a subscriber is rethrown as its first inner exception, so
					// callers see the original error type; a bare rethrow is used when none is
					// attached.
					if (ex.Exceptions.Count > 0) {
						throw ex.Exceptions[0];
					}
					throw;
				}
			}
		}

		protected override void OnDisabled() {
			MapToolBase.MapCtrl.MapClick -= MapHook_MapClick;
			MapToolBase.MapCtrl.MouseMove -= MapHook_MouseMove;
			base.OnDisabled();
		}
	}
}
