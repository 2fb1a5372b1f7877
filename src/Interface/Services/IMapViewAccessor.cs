/*
 * Declares the map services that other modules call to work with what the user sees: the full
 * extent of the map database's data and the current view, and selections and highlights kept per
 * table as lists of MUIDs. Layers that are not database tables are addressed by layer name and ids
 * instead. Scenario differences are shown from changed fields, added rows and deleted rows, and
 * removed again as a whole. The flags tool starts with a callback that takes a list of strings and
 * the path edges, and ends with EndFlagsTool; GetFlagsMuid and GetPath read the current flags and
 * path back. Track polygons come in as a byte array or as vertices, and the map tools are disabled
 * and enabled as a whole.
 */
using System;
using System.Collections.Generic;
using LANNOLOR.Welrilio.Infrastructure.Interface;
using LANNOLOR.Welrilio.SharedComponents;
using LANNOLOR.Tracing;

namespace LANNOLOR.Welrilio.MapView.Interface.Services
{
    /// <summary>
    /// The map's selection, highlight, flag path and track polygon service for other modules.
    /// </summary>
    public interface IMapViewAccessor
    {
        Rectangle MapDbDataFullExtent { get; }

        Rectangle CurrentMapExtent { get; }

        List<string> GetSelectedMuids(string table);

        void SetSelectionMuids(string table, List<string> muids);

        void SetSelectionMuids(Dictionary<string, List<string>> muidDictionary);

        bool Highlight(string table, List<string> muids, bool refreshMap = true);

        bool HighlightNonDbFeatures(string layerName, List<string> ids, bool bRedraw = true, bool refreshMap = true);

        /// <summary>
        /// Takes pairs rather than a dictionary, so the same table may be given more than once.
        /// </summary>
        bool Highlight(List<KeyValuePair<string, List<string>>> tableMuids);

        bool RemoveHighlight();

        bool RemoveHighlight(string table, List<string> muids);

        bool RemoveHighlight(string table);

        void ShowScenarioDifference(List<IScenarioDifferenceItem> updatedFields, List<IScenarioDifferenceRow> addedRecords, List<IScenarioDifferenceRow> deletedRecords);

        void RemoveScenarioDifference();

        void ClearSelection(string tablename = null);

        void ClearNonDbSelection(string layerName, bool refresh = true);

        void AddFlag(string nodeMuid, bool refresh = true);

        void StartFlagsTool(Action<List<string>, List<EdgeInShortestPath>> pathCreated);

        void EndFlagsTool();

        void ClearFlagsPath();

        List<string> GetFlagsMuid();

        List<EdgeInShortestPath> GetPath();

        void AddTrackPolygon(byte[] geom);

        void DisplayTrackPolygon(Point2D[] sVertices, bool bRedraw = true, bool refreshMap = true);

        string DrawPolygonSelection();

        void RemoveTrackPolygon();

        void UpdateFlagPath();

        void FlagPathRenameNode(string newId, string oldId);

        void DisableMapTools();

        void EnableMapTools();

        void RefreshMap(bool onlyTrackLayer = false, bool buildIndex = false);

        void DrawCatchmentGaps();

        void DrawCatchmentOverlaps();
    }
}
