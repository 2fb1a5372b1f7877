using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.DesktopEdition;

namespace LANNOLOR.Welrilio.MapView.Views.Overlays
{
    /// <summary>
    /// This class is used for deleting last point added.
    /// </summary>
    internal class WelrilioTrackInteractiveOverlay : TrackInteractiveOverlay
    {
        /// <summary>
        /// Tracking starts with no mode; the middle button removes the last placed vertex, the
        /// right button does nothing here.
        /// </summary>
        private const int MinVertexNum = 2;

        public WelrilioTrackInteractiveOverlay()
        {
            TrackMode = TrackMode.None;
        }

        protected override InteractiveResult MouseDownCore(InteractionArguments interactionArguments)
        {
            if (interactionArguments.MouseButton == MapMouseButton.Right)
            {
                //Press Esc only
            }
            else if (interactionArguments.MouseButton == MapMouseButton.Middle)
            {
                // A polygon needs at least 5 tracked vertices before a vertex can be removed;
                // lines have no such limit here.
                if (TrackMode == TrackMode.Line || Vertices.Count >= MinVertexNum + 3)
                {
                    RemoveLastVertexAdded();
                    // The mouse-down count is lowered so the base tracking stays in step with the
                    // removed vertex.
                    MouseDownCount--;
                }
            }
            else
            {
                return base.MouseDownCore(interactionArguments);
            }
            return new InteractiveResult();
        }

        private void RemoveLastVertexAdded()
        {
            //If later another track mode is added, a new function needs to be added in this interface
            int vertexCount = TrackMode == TrackMode.Line ? MinVertexNum : MinVertexNum + 1;

            //one more because after right-clicking one more vertex is added
            if (Vertices.Count > MinVertexNum)
            {
                // Vertices are changed under the overlay's write lock, so drawing never reads the
                // list mid-change.
                Lock.EnterWriteLock();
                try
                {
                    // Lines drop the second-last vertex and polygons the third-last, because the
                    // end of the list also holds the moving point (and for polygons the closing
                    // vertex).
                    Vertex vertex = Vertices[Vertices.Count - vertexCount];
                    Vertices.Remove(vertex);
                }
                finally
                {
                    Lock.ExitWriteLock();
                }
            }
        }
    }
}
