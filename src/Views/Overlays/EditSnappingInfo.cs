namespace LANNOLOR.Welrilio.MapView.Views.Overlays
{
    /// <summary>
    /// Used to record the snapping action when editing object edge.
    /// </summary>
    public class EditSnappingInfo
    {
        /// <summary>
        /// Records one snap: the edited object's muid and position, and the muid and position of
        /// the object it snapped to.
        /// </summary>
        public string EditingMuid { get; private set; }

        public SnappingPosition EditingPos { get; private set; }

        public string SnappingToMuid { get; private set; }

        public SnappingPosition SnappingPos { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="EditSnappingInfo" /> class.
        /// </summary>
        /// <param name="editingMuid">The muid whose vertex is being edited.</param>
        /// <param name="snappingToMuid">The muid whose vertex is snapped to.</param>
        /// <param name="editingPos">The editing position.</param>
        /// <param name="snappingPos">The snapping position.</param>
        public EditSnappingInfo(string editingMuid, string snappingToMuid, SnappingPosition editingPos,
                                SnappingPosition snappingPos)
        {
            this.EditingMuid = editingMuid;
            this.SnappingToMuid = snappingToMuid;
            this.EditingPos = editingPos;
            this.SnappingPos = snappingPos;
        }
    }
}
