/*
 * Lets the user pick a new selection highlight colour, applies it to the point, line and area
 * styles of the selection layer's first zoom level, and redraws the selection overlay; cancelling
 * the dialog changes nothing.
 */
using System.Collections.Generic;
using LANNOLOR.Welrilio.MapView.Views;
using LANNOLOR.Welrilio.MapView.Views.FeatureLayers;
using ThinkGeo.MapSuite.DesktopEdition;
using ThinkGeo.MapSuite.Core;
using LANNOLOR.Projections;
using System.Windows.Forms;
using static LANNOLOR.Welrilio.MapView.Views.MapTools.MapToolSelectorBase;

namespace LANNOLOR.Welrilio.MapView.Views.MapTools
{
    internal class MapToolSelectionColor : MapToolBase
    {
        public override MapToolType ToolType
        {
            get
            {
                return MapToolType.SelectionColor;
            }
        }

        protected override bool IsEnable()
        {
            return base.IsEnable();
        }

        protected override void OnClicked()
        {
            DisableCurrentTool();
            UpdateButtonsCheck(false);
            SelectionColor();
            UpdateControlsStatus();
        }

        protected void SelectionColor(List<Overlay> overlays = null)
        {
            if (MapSelectionLayer != null)
            {
                // create a color picker and set the selected colour
                ColorDialog selColor = new ColorDialog();
                selColor.AllowFullOpen = true;
                selColor.SolidColorOnly = true;
                // Preselects the current selection colour from its red, green and blue parts;
                // alpha is 0 here, and only R, G and B of the picked colour are read back.
                selColor.Color = System.Drawing.Color.FromArgb(0, MapSelectionColour.RedComponent, MapSelectionColour.GreenComponent, MapSelectionColour.BlueComponent);

                // show the RGB colour picker select dialog
                if (selColor.ShowDialog() == DialogResult.OK)
                {
                    // the color that was picked
                    System.Drawing.Color sl = selColor.Color;
                    // set the selected mapping colour of the map layer
                    MapSelectionColour = new GeoColor(sl.R, selColor.Color.G, selColor.Color.B);
                    // internal selection layer which is then flushed to the selection overlay map

                    ((PointBaseStyle)MapSelectionLayer.ZoomLevelSet.ZoomLevel01.DefaultPointStyle).CustomPointStyles[0].SymbolSolidBrush = new GeoSolidBrush(MapSelectionColour);
                    // With the point brush set just above, the line pen and area fill take the
                    // same colour, so points, lines and areas highlight alike; only ZoomLevel01
                    // styles are changed.
                    MapSelectionLayer.ZoomLevelSet.ZoomLevel01.DefaultLineStyle.InnerPen.Color = MapSelectionColour;
                    MapSelectionLayer.ZoomLevelSet.ZoomLevel01.DefaultAreaStyle.FillSolidBrush.Color = MapSelectionColour;

                    // Redraws the selection overlay so the new colour shows at once.
                    MapCtrl.Refresh(MapSelectionOverlay);
                }
            }
        }
    }
}
