/*
 * Pan/zoom overlay that keeps the map scale between two bounds. After each base mouse handler
 * computes a new extent, it resizes that extent until its scale lies inside a minimum and maximum
 * given through write-only properties. Both bounds are expected to be set before any mouse
 * interaction.
 */
namespace LANNOLOR.Welrilio.MapView.Views.Overlays
{
    using System.Windows.Forms;
    using ThinkGeo.MapSuite.Core;
    using ThinkGeo.MapSuite.DesktopEdition;

    public class WelrilioExtentInteractiveOverlay : ExtentInteractiveOverlay
    {
        /// <summary>
        /// Margin for both bounds: the scale must be at least 0.01 above the minimum and at least
        /// 0.01 below the maximum.
        /// </summary>
        internal static readonly double ToleranceValue = 0.01D;

        private double _mapMinimumScale;

        private double _mapMaximumScale;

        #region Properties

        public double MapMinimumScale
        {
            set { this._mapMinimumScale = value; }
        }

        public double MapMaximumScale
        {
            set { this._mapMaximumScale = value; }
        }
        #endregion

        /// <summary>
        /// A null extent, meaning the handler produced no new extent, is left unchanged. Otherwise
        /// the extent object in the result is changed in place. It is first enlarged 5 percent at a
        /// time until it clears the minimum, then shrunk 5 percent at a time until it clears the
        /// maximum. The first check is not repeated after the second loop.
        /// </summary>
        private void AdjustExtent(RectangleShape extent, int mapWidth, GeographyUnit mapUnit)
        {
            if (extent == null)
            {
                return;
            }

            while (ExtentHelper.GetScale(extent, mapWidth, mapUnit) - this._mapMinimumScale < ToleranceValue)
            {
                extent.ScaleUp(5);
            }

            while (this._mapMaximumScale - ExtentHelper.GetScale(extent, mapWidth, mapUnit) < ToleranceValue)
            {
                extent.ScaleDown(5);
            }
        }

        /// <summary>
        /// All five mouse handlers follow the same order. The base handler runs first, then its
        /// NewCurrentExtent is clamped using the map width and unit from the interaction arguments.
        /// </summary>
        protected override InteractiveResult MouseClickCore(InteractionArguments interactionArguments)
        {
            var mouseResult = base.MouseClickCore(interactionArguments);
            this.AdjustExtent(mouseResult.NewCurrentExtent, interactionArguments.MapWidth, interactionArguments.MapUnit);
            return mouseResult;
        }

        protected override InteractiveResult MouseDoubleClickCore(InteractionArguments interactionArguments)
        {
            var mouseResult = base.MouseDoubleClickCore(interactionArguments);
            this.AdjustExtent(mouseResult.NewCurrentExtent, interactionArguments.MapWidth, interactionArguments.MapUnit);
            return mouseResult;
        }

        protected override InteractiveResult MouseDownCore(InteractionArguments interactionArguments)
        {
            var mouseResult = base.MouseDownCore(interactionArguments);
            this.AdjustExtent(mouseResult.NewCurrentExtent, interactionArguments.MapWidth, interactionArguments.MapUnit);
            return mouseResult;
        }

        protected override InteractiveResult MouseUpCore(InteractionArguments interactionArguments)
        {
            var mouseResult = base.MouseUpCore(interactionArguments);
            this.AdjustExtent(mouseResult.NewCurrentExtent, interactionArguments.MapWidth, interactionArguments.MapUnit);
            return mouseResult;
        }

        /// <summary>
        /// Wheel zoom goes through the same clamp, so zooming cannot leave the configured scale
        /// range.
        /// </summary>
        protected override InteractiveResult MouseWheelCore(InteractionArguments interactionArguments)
        {
            var mouseResult = base.MouseWheelCore(interactionArguments);
            this.AdjustExtent(mouseResult.NewCurrentExtent, interactionArguments.MapWidth, interactionArguments.MapUnit);
            return mouseResult;
        }
    }
}
