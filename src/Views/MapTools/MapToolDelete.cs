using System.Windows.Forms;
using LANNOLOR.Welrilio.Infrastructure;
using LANNOLOR.Welrilio.Infrastructure.Interface;
using LANNOLOR.Welrilio.MapView.Views.Overlays;
using LANNOLOR.Welrilio.DataModule.Interface.DataType;
using LANNOLOR.Welrilio.DataModule.Interface.Services;
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.DesktopEdition;

namespace LANNOLOR.Welrilio.MapView.Views.MapTools
{
	/// <summary>
	/// Map tool that deletes the feature under the cursor when the map is clicked.
	/// </summary>
	internal class MapToolDelete : MapToolDbLayerInteractiveBase
	{
		#region MapToolBase members

		public override MapToolType ToolType { get { return MapToolType.Delete; } }

		/// <summary>
		/// called when the tool is activated
		/// </summary>
		protected override bool OnActivated()
		{
			if (!base.OnActivated())
			{
				return false;
			}
			// Unhook before hooking so repeated activation does not delete twice per click.
			MapCtrl.MapClick -= MapHook_MapClick;
			MapCtrl.MapClick += MapHook_MapClick;
			return true;
		}

		/// <summary>
		/// called when the tool must to be disabled.
		/// </summary>
		protected override void OnDisabled()
		{
			MapCtrl.MapClick -= MapHook_MapClick;
			base.OnDisabled();
		}

		/// <summary>
		/// Change the cross curse
		/// </summary>
		/// <param name="bSet">true to set the tool cross cursor</param>
		protected override void SetToolCursor(bool bSet)
		{
			MapCtrl.Cursor = bSet ? Cursors.Cross : Cursors.Default;
		}

		protected override IDBCommand UpdateDataBase(object muid)
		{
			IDBCommand command = MuTable.DeleteByCommand((string)muid);
			return command;
		}
		#endregion Public method

		private void MapHook_MapClick(object sender, MapClickWinformsMapEventArgs e)
		{
			// A click that snapped to no feature deletes nothing.
			if (string.IsNullOrEmpty(SnappingMuid))
			{
				return;
			}
			// Without a target layer there is no table to delete from, so the click is ignored.
			if (TargetDbLayer != null)
			{
				UpdateDataBase(SnappingMuid);
			}
		}
	}
}
