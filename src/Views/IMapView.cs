/*
 * Declares what a map view offers on top of three database-view interfaces: context menus, a
 * pickup mode over tables, table validation display, overlay refresh, toolbar items, the selection
 * extent and drawing quality.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using LANNOLOR.Welrilio.DataModule.Interface.EventArgs;
using LANNOLOR.Welrilio.DataModule.Interface.Services;
using LANNOLOR.Welrilio.Infrastructure.Interface;
using LANNOLOR.Welrilio.MapView.Interface.Interfaces;
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.DesktopEdition;

namespace LANNOLOR.Welrilio.MapView.Views
{
    public interface IMapView : IDbMapView, IDbViewComm, IDbViewOpListener
    {
        bool ShowValidation { get; }

        bool EnableDefaultContextMenu(bool enable);

        void SetToolContextMenu(ContextMenuStrip contextMenuStrip);

        /// <summary>
        /// Pickup mode is started with several candidate tables, while DisablePickupMode returns a
        /// single table, so the two calls work as a pair.
        /// </summary>
        void EnablePickupMode(IMUTable[] dataTable);

        IMUTable DisablePickupMode();

        void ShowDataTableValidation();

        void MapViewActivated();

        void UpdateDataTableValidation(List<TableValidationInfo> updateTables);
        void ResetOverlaysRefresh(Overlay[] overlays = null);

        void AddMapToolBarItems();

        RectangleShape GetSelectionLayerExtent();

        void SetMapDrawingQuality(bool highQuality);
    }
}
