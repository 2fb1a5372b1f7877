/*
 * Two abstract bases for flooding map editing tools. MapToolFloodingEditBase turns Escape into
 * CancelEditing and Return into CommitEditing, both of which subclasses supply.
 * MapToolFlooding2DBoundaryEditBase adds a static snapping layer, filled by
 * InitializeSnappingLayer on activation and cleared on disable. It also keeps a static side flag
 * that holding Ctrl flips while FMModel is set. GetBoundaryMeshNodes uses that flag to pick which
 * way round the mesh periphery a boundary between two nodes runs.
 */
namespace LANNOLOR.Welrilio.MapView.Views.MapTools
{
    using System.Collections.Generic;
    using System.Windows.Forms;

    using LANNOLOR.Welrilio.Flooding.Interface;
    using LANNOLOR.Flooding.Interface.DataModule;

    using ThinkGeo.MapSuite.Core;

    /// <summary>
    /// Base class for map tools of inserting and editing catchments in flooding map.
    /// </summary>
    internal abstract class MapToolFloodingEditBase : MapToolFloodingBase
    {
        #region Protected methods
        /// <summary>
        /// The map hook_ key down.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        protected override void MapHook_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape and Return are handled first, and the base handler still runs for every key,
            // including these two.
            if (e.KeyCode == Keys.Escape)
            {
                this.CancelEditing();
            }
            else if (e.KeyCode == Keys.Return)
            {
                this.CommitEditing();
            }

            base.MapHook_KeyDown(sender, e);
        }

        protected abstract void CancelEditing();
        protected abstract void CommitEditing();
        #endregion
    }

    /// <summary>
    /// Base class for map tools of inserting and editing 2D boundaries in flooding map.
    /// </summary>
    internal abstract class MapToolFlooding2DBoundaryEditBase : MapToolFloodingEditBase
    {
        #region Protected fields
        /// <summary>
        /// Static, so all 2D boundary edit tools share it: true picks the shorter stretch of
        /// periphery between the two end nodes, false the longer one.
        /// </summary>
        protected static bool _meshBoundaryDefaultSide;
        #endregion

        #region Protected constructors
        protected MapToolFlooding2DBoundaryEditBase()
            : base()
        {
            // Every construction resets the shared flag to true, for all instances at once.
            _meshBoundaryDefaultSide = true;
        }
        #endregion

        #region Protected methods
        /// <summary>
        /// The on activated.
        /// </summary>
        /// <returns>
        /// The <see cref="bool" />.
        /// </returns>
        protected override bool OnActivated()
        {
            if (!base.OnActivated())
            {
                return false;
            }

            // The snapping layer is filled only after the base activation has succeeded.
            this.InitializeSnappingLayer();
            return true;
        }

        /// <summary>
        /// The on disabled.
        /// </summary>
        protected override void OnDisabled()
        {
            // The shared snapping layer is emptied so that no snap targets from this tool remain
            // for the next one.
            snappingFeatureLayer.InternalFeatures.Clear();
            base.OnDisabled();
        }

        /// <summary>
        /// Initialize the snapping layer.
        /// </summary>
        /// <remarks>
        /// This method is overridden in derived class.
        /// </remarks>
        protected virtual void InitializeSnappingLayer()
        {
        }

        protected override void MapHook_KeyDown(object sender, KeyEventArgs e)
        {
            // Holding Ctrl in an FM model selects the longer side until the key is released, and
            // KeyUp then restores the shorter side.
            if (FMModel && e.KeyCode == Keys.ControlKey)
            {
                _meshBoundaryDefaultSide = false;
            }

            base.MapHook_KeyDown(sender, e);
        }

        protected override void MapHook_KeyUp(object sender, KeyEventArgs e)
        {
            if (FMModel && e.KeyCode == Keys.ControlKey)
            {
                _meshBoundaryDefaultSide = true;
            }

            base.MapHook_KeyUp(sender, e);
        }

        /// <summary>
        /// Get mesh nodes within boundary zone with specific side (<see cref="_meshBoundaryDefaultSide"/>)
        /// </summary>
        /// <param name="start">The start point of the 2D boundary.</param>
        /// <param name="end">The end point of the 2D boundary.</param>
        /// <returns>Boundary nodes.</returns>
        protected IMeshNode[] GetBoundaryMeshNodes(Vertex start, Vertex end)
        {
            // Searches each periphery ring for nodes whose coordinates exactly equal those of
            // start and end, and uses the first ring that contains both. If a ring contains only
            // one of the two, null is returned, and null is also returned if no ring contains
            // either.
            int startIndex = -1;
            int endIndex = -1;
            List<IMeshNode> boundaryNodes = null;
            List<List<IMeshNode>> meshBoundaryNodes = MapToolBase.floodingService.FloodingDataContainer.MdfContainer.MeshTopoData.MeshDomainPeripheryNodes;
            if (meshBoundaryNodes == null)
            {
                return null;
            }

            foreach (var nodes in meshBoundaryNodes)
            {
                for (int i = 0; i < nodes.Count; i++)
                {
                    if (nodes[i].X == start.X && nodes[i].Y == start.Y)
                    {
                        startIndex = i;
                        break;
                    }
                }

                for (int i = 0; i < nodes.Count; i++)
                {
                    if (nodes[i].X == end.X && nodes[i].Y == end.Y)
                    {
                        endIndex = i;
                        break;
                    }
                }

                if ((startIndex == -1 && endIndex != -1) ||
                    (startIndex != -1 && endIndex == -1))
                {
                    return null;
                }
                else if (startIndex != -1 && endIndex != -1)
                {
                    boundaryNodes = nodes;
                    break;
                }
            }

            if (boundaryNodes == null)
            {
                return null;
            }

            // The indices are ordered so that startIndex <= endIndex, so the result runs in ring
            // order, not necessarily from start to end as passed.
            if (startIndex > endIndex)
            {
                int temp = startIndex;
                startIndex = endIndex;
                endIndex = temp;
            }

            // The other side wraps from endIndex past the last node back to index 0, so both sides
            // include both end nodes. Example: with 10 nodes and indices 2 and 5, the inner side
            // has 5-2+1 = 4 nodes (2..5) and the wrapped side 10-4+2 = 8 nodes (5..9, then 0..2).
            int nodesCountInDefaultSide = endIndex - startIndex + 1;
            int nodesCountInOtherSide = boundaryNodes.Count - nodesCountInDefaultSide + 2;
            IMeshNode[] nodesInEffectiveSide;
            // When the inner span is not longer than the wrapped side, true returns the inner span
            // and false the wrapped side; ties go to the inner span.
            if (nodesCountInDefaultSide <= nodesCountInOtherSide)
            {
                if (_meshBoundaryDefaultSide)
                {
                    nodesInEffectiveSide = new IMeshNode[nodesCountInDefaultSide];
                    for (int i = startIndex, j = 0; i <= endIndex; i++, j++)
                    {
                        nodesInEffectiveSide[j] = boundaryNodes[i];
                    }
                }
                else
                {
                    // The wrapped side is filled from endIndex to the end of the list, then from
                    // index 0 up to and including startIndex.
                    int i = 0;
                    nodesInEffectiveSide = new IMeshNode[nodesCountInOtherSide];
                    for (int j = endIndex; j < boundaryNodes.Count; j++)
                    {
                        nodesInEffectiveSide[i] = boundaryNodes[j];
                        i++;
                    }

                    for (int j = 0; j <= startIndex; j++)
                    {
                        nodesInEffectiveSide[i] = boundaryNodes[j];
                        i++;
                    }
                }
            }
            else
            {
                // Here the wrapped side is the shorter one, so the roles swap: true returns the
                // wrapped side and false the inner span.
                if (_meshBoundaryDefaultSide)
                {
                    int i = 0;
                    nodesInEffectiveSide = new IMeshNode[nodesCountInOtherSide];
                    for (int j = endIndex; j < boundaryNodes.Count; j++)
                    {
                        nodesInEffectiveSide[i] = boundaryNodes[j];
                        i++;
                    }

                    for (int j = 0; j <= startIndex; j++)
                    {
                        nodesInEffectiveSide[i] = boundaryNodes[j];
                        i++;
                    }
                }
                else
                {
                    nodesInEffectiveSide = new IMeshNode[nodesCountInDefaultSide];
                    for (int i = startIndex, j = 0; i <= endIndex; i++, j++)
                    {
                        nodesInEffectiveSide[j] = boundaryNodes[i];
                    }
                }
            }

            return nodesInEffectiveSide;
        }

        protected override void SetupTarget(string domianType)
        {
            // Same mapping as in the select tool: "1" to "3" target grid boundaries and "4" mesh
            // boundaries, while other values leave the targets unchanged.
            switch (domianType)
            {
                case "1":
                case "2":
                case "3":
                    this.TargetLayer = MapToolBase.MapPresenter.CsMapManager.FloodingMapManager.GridBoundary2DLayer;
                    this.TargetOverlay = MapToolBase.MapPresenter.CsMapManager.FloodingMapManager.GridBoundary2DOverlay;
                    break;
                case "4":
                    this.TargetLayer = MapToolBase.MapPresenter.CsMapManager.FloodingMapManager.MeshBoundary2DLayer;
                    this.TargetOverlay = MapToolBase.MapPresenter.CsMapManager.FloodingMapManager.MeshBoundary2DOverlay;
                    break;
            }
        }
        #endregion

        #region Protected fields
        /// <summary>
        /// One layer shared by all 2D boundary edit tools; subclasses fill it in
        /// InitializeSnappingLayer and OnDisabled clears it.
        /// </summary>
        protected static InMemoryFeatureLayer snappingFeatureLayer = new InMemoryFeatureLayer();
        #endregion
    }
}
