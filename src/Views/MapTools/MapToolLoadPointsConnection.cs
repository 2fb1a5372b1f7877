/*
 * Connects a load point from msm_LoadPoint to a network node or link in two clicks. The first
 * click on a snapped load point stores its id and enters connecting mode with different cursors.
 * Mouse moves then look for a node within a 6-pixel tolerance, and for a link only if no node is
 * found; for a link they also compute the closest point and the chainage from the link's first
 * point. The second click writes the connection in one transaction through CommitEditing, but a
 * link connection first needs the user to confirm it in a dialog. CancelEditing and CommitEditing
 * reset the same state.
 */
namespace LANNOLOR.Welrilio.MapView.Views.MapTools {
	using LANNOLOR.Welrilio.DataModule.Interface.DataType;
	using LANNOLOR.Welrilio.DataModule.Interface.Services;
	using LANNOLOR.Welrilio.MapView.Views.MapUtility;
	using LANNOLOR.Welrilio.ProjectNodeData;
	using System.Drawing;
	using System.Windows.Forms;
	using ThinkGeo.MapSuite.Core;
	using ThinkGeo.MapSuite.DesktopEdition;

	internal class MapToolLoadPointsConnection : MapToolEditBase {
		private string _loadPointMuid;						//需要建立连接的负荷点
		/// <summary>
		/// True from the first click until commit or cancel; it switches both MapClick and
		/// MouseMove into the second phase.
		/// </summary>
		private bool _isConnecting;
		private PointShape _linkConnectPoint;				//计算得来的连接点
		/// <summary>
		/// The start chainage is set in metres by MapHook_MouseMove and can be replaced, together
		/// with the end chainage, by the connection dialog.
		/// </summary>
		private string _startChainage, _endChainage;

		//cursors
		private Cursor _curCursor;                         //算不上Snap的时候默认的cursor
		private Cursor _snapCursor;                       //点击连接管道的cursor

		public override MapToolType ToolType => MapToolType.ConnectLoadPoint;

		protected override MUModelOption[] BelongingModels => new[] { MUModelOption.HD };

		protected override bool OnActivated() {
			if (!base.OnActivated()) {
				return false;
			}
			MapToolBase.MapCtrl.MapClick -= MapHook_MapClick;
			MapToolBase.MapCtrl.MapClick += MapHook_MapClick;

			_curCursor = Cursors.Default;
			_snapCursor = Cursors.UpArrow;

			return true;
		}

		protected override bool IsEnable() {
			// The tool is enabled only when a database layer is targeted and its table is
			// msm_LoadPoint.
			return this.TargetDbLayer != null && this.MuTable.TableName == "msm_LoadPoint";
		}

		protected override void CancelEditing() {
			//重置数据
			SnappingMuid = null;

			_isConnecting = false;
			_linkConnectPoint = null;
			_loadPointMuid = null;

			//cursor
			_curCursor = Cursors.Default;
			_snapCursor = Cursors.UpArrow;
			MapToolBase.MapCtrl.Cursor = _curCursor;
		}

		protected override void CommitEditing() {
			// At this point SnappingMuid holds the node or link under the pointer at the second
			// click.
			UpdateDataBase(SnappingMuid);
			SnappingMuid = null;

			//Reset 数据
			_isConnecting = false;
			_linkConnectPoint = null;
			_loadPointMuid = null;

			//cursor
			_curCursor = Cursors.Default;
			_snapCursor = Cursors.UpArrow;
			MapToolBase.MapCtrl.Cursor = _curCursor;
		}

		private void MapHook_MapClick(object sender, MapClickWinformsMapEventArgs e) {
			if (_isConnecting) {
				// A second click over empty space is ignored, and the tool stays in connecting
				// mode.
				if (string.IsNullOrEmpty(SnappingMuid)) {
					return;
				}
				bool saveConNameAndUpdateDb = true;
				// Only a link snap sets a connection point, so node connections skip the dialog
				// and commit straight away.
				if (_linkConnectPoint != null) {
					//Load point and Link
					Point point = MapToolBase.MapCtrl.PointToScreen(new Point((int)e.ScreenX, (int)e.ScreenY));
					using (Forms.LoadPointConnectionForm editForm = new Forms.LoadPointConnectionForm(_startChainage)) {
						editForm.StartPosition = FormStartPosition.Manual;
						editForm.Location = point;
						if (editForm.ShowDialog(MapToolBase.MapCtrl) == DialogResult.OK) {
							editForm.GetConnectionInfo(out _startChainage, out _endChainage);
						} else {
							saveConNameAndUpdateDb = false;
						}
					}
				}
				if (!saveConNameAndUpdateDb) {
					//下面的工具会用到SnappingMuid. 所以这里不能设置SnappingMuid = null
					return;
				}
				CommitEditing();
			} else {
				//找要连接的负荷点
				if (string.IsNullOrEmpty(SnappingMuid)) {
					return;
				}
				// Without a database layer the first click is ignored and the tool stays in
				// load-point selection.
				if (TargetDbLayer != null) {
					_isConnecting = true;
					_curCursor = Cursors.PanNorth;
					_snapCursor = Cursors.Hand;
					//load point
					_loadPointMuid = SnappingMuid;
					// The load point id is kept aside and SnappingMuid is cleared, so later mouse
					// moves can find the node or link to connect to.
					SnappingMuid = null;
					_linkConnectPoint = null;
				}
			}
		}

		protected override void MapHook_MouseMove(object sender, MouseEventArgs e) {
			if (_isConnecting) {
				//找link, 计算stationStart
				_linkConnectPoint = null;
				ThinkGeo.MapSuite.Core.PointShape tempPoint = ThinkGeo.MapSuite.Core.ExtentHelper.ToWorldCoordinate(MapToolBase.MapCtrl.CurrentExtent, e.X, e.Y, MapToolBase.MapCtrl.Width, MapToolBase.MapCtrl.Height);

				// Nodes take priority, and links are searched only when no node is within the
				// 6-pixel selection distance.
				SnappingMuid = MapToolBase.MapPresenter.DataTables["msm_Node"].GetNearestMUID(tempPoint.X, tempPoint.Y, MapUtils.SelectionDistance(MapToolBase.MapCtrl, 6), null);
				if (string.IsNullOrEmpty(SnappingMuid)) {
					SnappingMuid = MapToolBase.MapPresenter.DataTables["msm_Link"].GetNearestMUID(tempPoint.X, tempPoint.Y, MapUtils.SelectionDistance(MapToolBase.MapCtrl, 6), null);
					// The link feature is needed for its geometry; when no link id was found, no
					// feature is returned and no connection point is set.
					Feature tempFeature = MapToolBase.GetDbTargetLayer("msm_Link").GetFeature(SnappingMuid);
					if (tempFeature != null) {
						LineShape tempLine = (LineShape)tempFeature.GetShape();
						_linkConnectPoint = tempLine.GetClosestPointTo(new PointShape(tempPoint.X, tempPoint.Y), MapToolBase.MapCtrl.MapUnit);
						// The chainage is the length along the link from its first point to the
						// closest point, in metres; for example, 12.34567 is formatted as
						// "12.3457".
						double length = tempLine.GetLineOnALine(StartingPoint.FirstPoint, _linkConnectPoint).GetLength(MapToolBase.MapCtrl.MapUnit, DistanceUnit.Meter);
						_startChainage = string.Format("{0:#.####}", length);
					}
				}
				this.SetToolCursor(!string.IsNullOrEmpty(SnappingMuid));
			} else {
				base.MapHook_MouseMove(sender, e);
			}
		}

		protected override void SetToolCursor(bool bSet) {
			// The snap cursor shows while something is snapped, and the normal cursor otherwise;
			// the phase chooses which two cursors these are.
			MapToolBase.MapCtrl.Cursor = bSet ? _snapCursor : _curCursor;
		}

		/// <summary>
		/// All writes share one transaction: type 1 with NodeId for a node connection, or type 2
		/// with LinkId and both chainages for a link connection.
		/// </summary>
		protected override IDBCommand UpdateDataBase(object locationMuid) {
			MuTable.DataTables.BeginTransaction();
			//1. Node
			if (_linkConnectPoint == null) {
				MuTable.SetValueByCommand(_loadPointMuid, "LoadConnectionTypeNo", "1", null, true, true, null);    //默认type
				MuTable.SetValueByCommand(_loadPointMuid, "NodeId", (string)locationMuid, null, true, false, null);
			} else {
				//2. Link 
				MuTable.SetValueByCommand(_loadPointMuid, "LoadConnectionTypeNo", "2", null, true, true, null);
				MuTable.SetValueByCommand(_loadPointMuid, "LinkId", (string)locationMuid, null, true, false, null);
				MuTable.SetValueByCommand(_loadPointMuid, "StartChainage", _startChainage, null, true, false, null);
				MuTable.SetValueByCommand(_loadPointMuid, "EndChainage", _endChainage, null, true, false, null);
			}
			return MuTable.DataTables.EndTransaction();
		}

		protected override void OnDisabled() {
			MapToolBase.MapCtrl.MapClick -= MapHook_MapClick;
			// Both cursors fall back to the default, so a later activation starts with neutral
			// cursors until OnActivated sets them again.
			_curCursor = Cursors.Default;
			_snapCursor = Cursors.Default;
			MapToolBase.MapCtrl.Cursor = Cursors.Default;
			base.OnDisabled();
		}
	}
}
