// Stand-in for ThinkGeo MapSuite Desktop Edition: overlays. An overlay draws itself on a GeoCanvas that covers the
// whole map image; LayerOverlay and AdornmentOverlay draw their layers in order. Interactive overlays receive the
// map's mouse events as InteractionArguments and answer with an InteractiveResult.
namespace ThinkGeo.MapSuite.DesktopEdition
{
    using System;
    using System.Collections.ObjectModel;
    using ThinkGeo.MapSuite.Core;

    /// <summary>Whether the map redraws an interactive overlay after an event.</summary>
    public enum InteractiveOverlayDrawType
    {
        Default = 0,
        Draw = 1,
        DoNotDraw = 2,
    }

    /// <summary>Whether the overlays after this one in <see cref="WinformsMap.InteractiveOverlays"/> get the event.</summary>
    public enum ProcessOtherOverlaysMode
    {
        Default = 0,
        DoNotProcessOtherOverlays = 1,
        ProcessOtherOverlays = 2,
    }

    public enum MapMouseButton
    {
        None,
        Left,
        Right,
        Middle,
    }

    /// <summary>Something the map draws over its whole image.</summary>
    public abstract class Overlay
    {
        public string Name { get; set; } = string.Empty;

        public bool IsVisible { get; set; } = true;

        public DrawingExceptionMode DrawingExceptionMode { get; set; }

        /// <summary>True when the overlay has nothing to draw.</summary>
        public virtual bool IsEmpty => false;

        /// <summary>Draws the overlay when visible.</summary>
        public void Draw(GeoCanvas canvas)
        {
            if (IsVisible)
            {
                DrawCore(canvas);
            }
        }

        protected virtual void DrawCore(GeoCanvas canvas)
        {
        }
    }

    /// <summary>Draws its layers, first at the bottom.</summary>
    public class LayerOverlay : Overlay
    {
        public GeoCollection<Layer> Layers { get; } = new GeoCollection<Layer>();

        protected override void DrawCore(GeoCanvas canvas)
        {
            var labels = new Collection<SimpleCandidate>();
            foreach (Layer layer in Layers)
            {
                if (!layer.IsVisible)
                {
                    continue;
                }

                if (!layer.IsOpen)
                {
                    layer.Open();
                }

                layer.Draw(canvas, labels);
            }
        }
    }

    /// <summary>Screen-space adornments (legend, scale bar, ...) drawn on top of everything.</summary>
    public class AdornmentOverlay : Overlay
    {
        public GeoCollection<AdornmentLayer> Layers { get; } = new GeoCollection<AdornmentLayer>();

        protected override void DrawCore(GeoCanvas canvas)
        {
            var labels = new Collection<SimpleCandidate>();
            foreach (AdornmentLayer layer in Layers)
            {
                if (layer.IsVisible)
                {
                    layer.Draw(canvas, labels);
                }
            }
        }
    }

    /// <summary>What a mouse event on the map was: where (screen and world), which button, on which extent.</summary>
    public class InteractionArguments
    {
        public float ScreenX { get; set; }

        public float ScreenY { get; set; }

        public double WorldX { get; set; }

        public double WorldY { get; set; }

        public MapMouseButton MouseButton { get; set; }

        public int MouseWheelDelta { get; set; }

        /// <summary>The map's extent (a copy); null for arguments not made by a map.</summary>
        public RectangleShape CurrentExtent { get; set; }

        public int MapWidth { get; set; }

        public int MapHeight { get; set; }

        public GeographyUnit MapUnit { get; set; }

        public double CurrentScale { get; set; }

        internal PointShape ToWorld(float screenX, float screenY) =>
            ExtentHelper.ToWorldCoordinate(CurrentExtent, screenX, screenY, MapWidth, MapHeight);

        /// <summary>World units per screen pixel.</summary>
        internal double Resolution => CurrentExtent.Width / MapWidth;
    }

    /// <summary>An interactive overlay's answer to an event.</summary>
    public class InteractiveResult
    {
        public InteractiveOverlayDrawType DrawThisOverlay { get; set; }

        public ProcessOtherOverlaysMode ProcessOtherOverlaysMode { get; set; }

        /// <summary>When set, the map moves to this extent after the event.</summary>
        public RectangleShape NewCurrentExtent { get; set; }

        internal static InteractiveResult Handled() => new InteractiveResult
        {
            DrawThisOverlay = InteractiveOverlayDrawType.Draw,
            ProcessOtherOverlaysMode = ProcessOtherOverlaysMode.DoNotProcessOtherOverlays,
        };
    }

    /// <summary>An overlay that reacts to the mouse. The public methods call the protected virtual ...Core methods.</summary>
    public abstract class InteractiveOverlay : Overlay
    {
        /// <summary>Milliseconds that separate a click from a double click (kept; the control uses the system's detection).</summary>
        public static int InteractiveClickInterval { get; set; } = 200;

        public InteractiveResult MouseDown(InteractionArguments interactionArguments) => MouseDownCore(interactionArguments);

        public InteractiveResult MouseMove(InteractionArguments interactionArguments) => MouseMoveCore(interactionArguments);

        public InteractiveResult MouseUp(InteractionArguments interactionArguments) => MouseUpCore(interactionArguments);

        public InteractiveResult MouseClick(InteractionArguments interactionArguments) => MouseClickCore(interactionArguments);

        public InteractiveResult MouseDoubleClick(InteractionArguments interactionArguments) => MouseDoubleClickCore(interactionArguments);

        public InteractiveResult MouseWheel(InteractionArguments interactionArguments) => MouseWheelCore(interactionArguments);

        protected virtual InteractiveResult MouseDownCore(InteractionArguments interactionArguments) => new InteractiveResult();

        protected virtual InteractiveResult MouseMoveCore(InteractionArguments interactionArguments) => new InteractiveResult();

        protected virtual InteractiveResult MouseUpCore(InteractionArguments interactionArguments) => new InteractiveResult();

        protected virtual InteractiveResult MouseClickCore(InteractionArguments interactionArguments) => new InteractiveResult();

        protected virtual InteractiveResult MouseDoubleClickCore(InteractionArguments interactionArguments) => new InteractiveResult();

        protected virtual InteractiveResult MouseWheelCore(InteractionArguments interactionArguments) => new InteractiveResult();
    }

    /// <summary>Raised by the legend overlay after it moved.</summary>
    public class DrawingOverlayEventArgs : EventArgs
    {
    }

    public class MapMouseClickInteractiveOverlayEventArgs : EventArgs
    {
        public MapMouseClickInteractiveOverlayEventArgs(InteractionArguments interactionArguments)
        {
            InteractionArguments = interactionArguments;
        }

        public InteractionArguments InteractionArguments { get; }
    }

    public class MapMouseDownInteractiveOverlayEventArgs : EventArgs
    {
        public MapMouseDownInteractiveOverlayEventArgs(InteractionArguments interactionArguments)
        {
            InteractionArguments = interactionArguments;
        }

        public InteractionArguments InteractionArguments { get; }
    }
}
