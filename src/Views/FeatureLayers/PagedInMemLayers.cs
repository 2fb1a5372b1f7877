using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.DesktopEdition;
using Microsoft.Practices.CompositeUI.Utility;
using LANNOLOR.Welrilio.DataModule.Interface.Services;

/// <summary>
/// This namespace provides a layer overlay which could cover all the layers of table whose geomery is complex. It provides these functions:
/// 1) A layer overlay consists of several in-memory layers, and each in-memory layer consists of part of geometries of table. Using
/// a quad-tree, all geometries are grouped into in-memory layers whose numbers of geometries are not greater than a gaven number. 
/// 2) The layers in overlay could be added or removed from a map hook as the extent of map changes.
/// 3) Coresponding operations of geometries in the layers could be invoked using geometry's muid.
/// </summary>
namespace LANNOLOR.Welrilio.MapView.Views.FeatureLayers
{
    /// <summary>
    /// This class provides a collection of overlays that are grouped using a quad-tree style,  each overlay consists of 
    /// the geometries in the overlay extent. The displayed gemerical entities in the map hook could be controlled using this class
    /// as the extent of the map hook changed. Normally all gemerical entities of a table in the database should be display in the 
    /// map, this class should be used. But if only a subset of geometrical entity of a table should be display in the map, the other
    /// overlays should be used.
    /// </summary>
    public class PagedInMemLayers : LayerOverlay
    {
        /// <summary>
        /// This internal type is used to build the quad tree for the in-memeory layer overlay.
        /// </summary>
        private class PagedOverlaysQuadTreeNode
        {
            private string _treeNodeName;
            private int _compactCount;

            /// <summary>
            /// The extent of the quad tree node
            /// </summary>
            private RectangleShape _extent;

            /// <summary>
            /// Child quad tree nodes of this node, it may be null if no child when this
            /// node is a leaf quad tree node. 
            /// </summary>
            private PagedOverlaysQuadTreeNode[] _children;

            /// <summary>
            /// The paged layer overlay.
            /// </summary>
            private LayerOverlay _layerOverlay;

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="extent">The extent of this quad tree node</param>
            public PagedOverlaysQuadTreeNode(RectangleShape extent)
            {
                _extent = extent;
            }
            /// <summary>
            /// Quad Tree Node Name
            /// </summary>
            public string TreeNodeName
            {
                get { return _treeNodeName; }
                set { _treeNodeName = value; }
            }
            /// <summary>
            /// The extent of the quad tree node
            /// </summary>
            public RectangleShape Extent
            {
                get { return _extent; }
                set { _extent = value; }
            }
            /// <summary>
            /// Child quad tree nodes of this node, it may be null if no child 
            /// when this node is a leaf quad tree node. 
            /// </summary>
            public IEnumerable<PagedOverlaysQuadTreeNode> Children
            {
                get { return _children; }
            }
            /// <summary>
            /// Node paged layer overlay. It is not null if the node is a leaf quad tree node.
            /// </summary>
            public LayerOverlay NodeOverlay
            {
                get { return _layerOverlay; }
                set { _layerOverlay = value; }
            }
            /// <summary>
            /// the owner of paged in mem overlays
            /// </summary>
            public PagedInMemLayers pagedLayers { get; set; }

            /// <summary>
            /// Clear all data
            /// </summary>
            public void Clear()
            {
                _extent = null;
                _children = null;
                _layerOverlay = null;
            }
            /// <summary>
            /// Split this quad tree node into four child nodes.
            /// </summary>
            public void QuadSplit()
            {
                RectangleShape[] extents = QuadSplitExtent();
                _children = new PagedOverlaysQuadTreeNode[4];
                for (int i = 0; i < _children.Length; i++)
                {
                    _children[i] = new PagedOverlaysQuadTreeNode(extents[i])
                    {
                        pagedLayers = pagedLayers,
                        TreeNodeName = _treeNodeName == null ? null : _treeNodeName + "_" + i
                    };
                }
                // Splitting unregisters this node's layer and overlay, but the layer object keeps
                // its features. AddToIntersectionOverlay still reads them after this call to
                // redistribute them.
                if (_layerOverlay != null)
                {
                    if (pagedLayers.MapHook != null)
                        pagedLayers.MapHook.Overlays.Remove(_layerOverlay);
                    pagedLayers.RemovePagedOvelay(
                        (AmlInMemoryFeatureLayer)_layerOverlay.Layers.First());
                    _layerOverlay = null;
                }
            }
            /// <summary>
            /// Split extent of this quad tree node into four extents
            /// </summary>
            /// <returns>Splitted four extents</returns>
            private RectangleShape[] QuadSplitExtent()
            {
                RectangleShape[] extents = new RectangleShape[4];

                double newWidth = 0.5 * (_extent.LowerLeftPoint.X + _extent.LowerRightPoint.X);
                double newHeight = 0.5 * (_extent.LowerLeftPoint.Y + _extent.UpperLeftPoint.Y);

                extents[0] = new RectangleShape(_extent.LowerLeftPoint.X, _extent.UpperLeftPoint.Y,
                            newWidth, newHeight);
                extents[1] = new RectangleShape(newWidth, _extent.UpperLeftPoint.Y,
                            _extent.LowerRightPoint.X, newHeight);
                extents[2] = new RectangleShape(_extent.LowerLeftPoint.X, newHeight,
                            newWidth, _extent.LowerLeftPoint.Y);
                extents[3] = new RectangleShape(newWidth, newHeight,
                            _extent.LowerRightPoint.X, _extent.LowerLeftPoint.Y);

                return extents;
            }
            /// <summary>
            /// Compact quad tree to remove nodes whoes feature count is smaller than the 
            /// given paged layer count. This is useful for large data sets.
            /// </summary>
            public void CompactQuadTreeNode()
            {
                _CompactQuadTreeNode(this);
            }

            private void _CompactQuadTreeNode(PagedOverlaysQuadTreeNode node)
            {
                if (node == null)
                    return;

                if (node._children == null)
                {
                    // A leaf's count is the number of features in its page, or zero when it has no
                    // page.
                    node._compactCount = node._layerOverlay == null ? 0 : 
                        ((AmlInMemoryFeatureLayer)node._layerOverlay.Layers[0]).InternalFeatures.Count;
                    return;
                }
                node._compactCount = 0;
                foreach (PagedOverlaysQuadTreeNode child in node._children)
                {
                    _CompactQuadTreeNode(child);
                    node._compactCount += child._compactCount;
                }
                if (node._compactCount < pagedLayers._pageSize)
                {
                    // The children's pages are merged into one page of this node, so their
                    // features still answer extent queries.
                    PagedOverlaysQuadTreeNode[] children = node._children;
                    node._children = null;
                    List<Overlay> overlays = new List<Overlay>();
                    HashSet<string> mergedIds = new HashSet<string>();
                    foreach (PagedOverlaysQuadTreeNode child in children.Where(c => c._layerOverlay != null))
                    {
                        if (pagedLayers.MapHook != null)
                            pagedLayers.MapHook.Overlays.Remove(child._layerOverlay);
                        AmlInMemoryFeatureLayer childLayer = (AmlInMemoryFeatureLayer)child._layerOverlay.Layers.First();
                        pagedLayers.RemovePagedOvelay(childLayer);
                        foreach (Feature fea in childLayer.InternalFeatures)
                        {
                            pagedLayers.RemoveIdLayer(fea.Id, childLayer);
                            if (mergedIds.Add(fea.Id))
                                node.AddToIntersectionOverlay(fea, overlays);
                        }
                    }
                    if (!string.IsNullOrEmpty(_treeNodeName))
                        pagedLayers.Presenter.LogService.AddToView(
                            string.Format("Map Quadtree node '{0}' compacted for {1}",
                            node._treeNodeName, pagedLayers.MsmTable.TableName),
                            TraceEventType.Information);
                }
            }
            /// <summary>
            /// Get all paged layer overlays that are intersected with the given extent. This method is 
            /// recursived if some of the quad tree nodes are null.
            /// </summary>
            /// <param name="extent">The extent</param>
            /// <param name="overlays">The resulted overlays.</param>
            public void GetIntersectionOverlays(RectangleShape extent, List<Overlay> overlays)
            {
                // A null extent, or a tree that has no extent yet, yields no overlays.
                if (extent == null || _extent == null || !_extent.Intersects(extent))
                    return;

                if (_children == null)
                {
                    if (_layerOverlay != null)
                        overlays.Add(_layerOverlay);
                }
                else
                {
                    foreach (PagedOverlaysQuadTreeNode child in _children)
                    {
                        child.GetIntersectionOverlays(extent, overlays);
                    }
                }
            }
            /// <summary>
            /// Add a feature to the paged overlays that the feature is intersectes with.
            /// </summary>
            /// <param name="feature">The feature to be added</param>
            /// <param name="overlays">The overlay that the feature is added to.</param>
            /// <returns>true if the featrue is added, otherwise return false</returns>
            public bool AddToIntersectionOverlay(Feature feature, List<Overlay> overlays)
            {
                // Returning false tells the caller the feature lies outside the tree, and the
                // caller then stores it in the outside-extent layer.
                if (feature == null || _extent == null || !_extent.Intersects(feature))
                    return false;

                if (_children == null)
                {
                    if (_layerOverlay == null)
                    {
                        _layerOverlay = pagedLayers.CreatePagedOverlay();
                        ((AmlInMemoryFeatureLayer)_layerOverlay.Layers.First()).QuadTreeNode = this;
                    }
                    // Guards the leaf case: a leaf without an overlay cannot take features.
                    if (_layerOverlay == null)
                        throw new Exception("CreatePagedOvelay return null.");

                    if (!overlays.Contains(_layerOverlay))
                        overlays.Add(_layerOverlay);

                    AmlInMemoryFeatureLayer pagedLayer = (AmlInMemoryFeatureLayer)_layerOverlay.Layers.First();
                    pagedLayer.InternalFeatures.Add(feature.Id, feature);
                    pagedLayers.AddIdLayer(feature.Id, pagedLayer);

                    // Once a leaf holds more than _pageSize features, it splits into four children
                    // and hands its features on to them. The old layer is dropped from the
                    // registries in QuadSplit.
                    if (pagedLayer.InternalFeatures.Count > pagedLayers._pageSize)
                    {
                        QuadSplit();
                        if (_children == null)
                        {
                            throw new Exception("QuadSplit create children is null.");
                        }
                        foreach (Feature fea in pagedLayer.InternalFeatures)
                        {
                            // The id's link to the discarded leaf layer is removed before the
                            // feature is re-added, so _id2PagedLayer never points at a layer that
                            // is no longer registered.
                            pagedLayers.RemoveIdLayer(fea.Id, pagedLayer);
                            foreach (PagedOverlaysQuadTreeNode child in _children)
                            {
                                // During redistribution a feature goes only to the first child
                                // that accepts it. A new feature arriving at an inner node goes to
                                // every child it intersects, so one id can map to several layers.
                                if (child.AddToIntersectionOverlay(fea, overlays))
                                    break;
                            }
                        }
                    }

                    return true;
                }
                else
                {
                    // A feature crossing a child boundary is added to each intersecting child.
                    // This is why _id2PagedLayer keeps a list of layers per id.
                    foreach (PagedOverlaysQuadTreeNode child in _children)
                    {
                        child.AddToIntersectionOverlay(feature, overlays);
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// This type provides an in-memory layer that could be uased to hold features.
        /// </summary>
        private class AmlInMemoryFeatureLayer : InMemoryFeatureLayer
        {
            /// <summary>
            /// The quad tree node of this type.
            /// </summary>
            public PagedOverlaysQuadTreeNode QuadTreeNode { get; set; }
        }

        private readonly Dictionary<string, List<AmlInMemoryFeatureLayer>> _id2PagedLayer;
        private readonly Dictionary<AmlInMemoryFeatureLayer, LayerOverlay> _layer2Overlay;
        private readonly Set<AmlInMemoryFeatureLayer> _pagedLayers;
        private readonly PagedOverlaysQuadTreeNode _extentQuadTreeRoot;
        private readonly AmlInMemoryFeatureLayer _editingOutsideExtentLayer;
        private readonly LayerOverlay _editingOutsideExtentOverlay;
        private RectangleShape _editingOutsideExtent;

        private int _pageSize; //The maximum features could be holded by a paged draw layer overlay

        private readonly Func<bool, bool> _checkIfCancelAndProgressBarUpdate;

        private readonly Image _linkbasedImage;

        internal Image LinkbasedImage { get { return _linkbasedImage; } }

        private Style _style;

        internal Style Style
        {
            get { return _style; }
            set
            {
                _style = value;

                // The precedence is class-break style, then value style, then the base style. The
                // text style is added last, so labels draw over the geometry.
                Style style = (Style)_classBreakStyle ?? _valueStyle ?? _style;
                foreach (AmlInMemoryFeatureLayer amlLayer in _pagedLayers)
                {
                    amlLayer.ZoomLevelSet.ZoomLevel01.CustomStyles.Clear();
                    if (style != null)
                    {
                        amlLayer.ZoomLevelSet.ZoomLevel01.CustomStyles.Add(style);
                        if (_textStyle != null)
                            amlLayer.ZoomLevelSet.ZoomLevel01.CustomStyles.Add(_textStyle);
                    }
                }
            }
        }

        private TextStyle _textStyle;

        internal TextStyle TextStyle
        {
            get { return _textStyle; }
            set
            {
                _textStyle = value;

                AmlTextStyle amlTextStyle = _textStyle as AmlTextStyle;
                if (amlTextStyle != null)
                {
                    amlTextStyle.LogService = _presenter.LogService;
                    amlTextStyle.MsmTable = MsmTable;
                }
                Style style = (Style)_classBreakStyle ?? _valueStyle ?? _style;
                foreach (AmlInMemoryFeatureLayer amlLayer in _pagedLayers)
                {
                    // The layer is opened around the Columns change, and only the styled column
                    // and label column are requested.
                    amlLayer.Open();
                    amlLayer.Columns.Clear();
                    if (_classBreakStyle != null)
                        amlLayer.Columns.Add(new FeatureSourceColumn(_classBreakStyle.ColumnName));
                    if (_valueStyle != null)
                        amlLayer.Columns.Add(new FeatureSourceColumn(_valueStyle.ColumnName));
                    if (_textStyle != null)
                        amlLayer.Columns.Add(new FeatureSourceColumn(_textStyle.TextColumnName));
                    amlLayer.Close();
                    amlLayer.ZoomLevelSet.ZoomLevel01.CustomStyles.Clear();
                    if (style != null)
                    {
                        amlLayer.ZoomLevelSet.ZoomLevel01.CustomStyles.Add(style);
                        if (_textStyle != null)
                            amlLayer.ZoomLevelSet.ZoomLevel01.CustomStyles.Add(_textStyle);
                    }
                }
            }
        }

        private ClassBreakStyle _classBreakStyle;

        internal ClassBreakStyle ClassBreakStyle
        {
            get { return _classBreakStyle; }
            set
            {
                _classBreakStyle = value;

                if (_classBreakStyle != null && _style!=null)
                {
                    if (_style is PointStyle)
                    {
                        // A break at Double.MinValue is inserted first, so values below every
                        // other break still draw with the base style.
                        _classBreakStyle.ClassBreaks.Insert(0,
                            new ClassBreak(Double.MinValue, (PointStyle)_style));
                    }
                    else if (_style is LineStyle)
                    {
                        _classBreakStyle.ClassBreaks.Insert(0,
                            new ClassBreak(Double.MinValue, (LineStyle)_style));
                    }
                    else if (_style is AreaStyle)
                    {
                        _classBreakStyle.ClassBreaks.Insert(0,
                            new ClassBreak(Double.MinValue, (AreaStyle)_style));
                    }
                    else
                    {
                        // Only point, line and area styles can act as the fallback break.
                        throw new ArgumentException("The style to be set is invalid");
                    }
                }

                Style style = (Style)_classBreakStyle ?? _valueStyle ?? _style;
                foreach (AmlInMemoryFeatureLayer amlLayer in _pagedLayers)
                {
                    if (_classBreakStyle != null)
                    {
                        AmlSymbClassBreakStyle amlClassBreakStyle = _classBreakStyle as AmlSymbClassBreakStyle;
                        if (amlClassBreakStyle != null)
                        {
                            amlClassBreakStyle.LogService = _presenter.LogService;
                            amlClassBreakStyle.MsmTable = MsmTable;
                        }

                        // The columns are rebuilt only when a class-break style is set. With none,
                        // only the drawing styles change.
                        amlLayer.Open();
                        amlLayer.Columns.Clear();
                        if (_classBreakStyle != null)
                            amlLayer.Columns.Add(new FeatureSourceColumn(_classBreakStyle.ColumnName));
                        if(_textStyle!=null)
                            amlLayer.Columns.Add(new FeatureSourceColumn(_textStyle.TextColumnName));
                        amlLayer.Close();
                    }
                    amlLayer.ZoomLevelSet.ZoomLevel01.CustomStyles.Clear();
                    if (style != null)
                    {
                        amlLayer.ZoomLevelSet.ZoomLevel01.CustomStyles.Add(style);
                        if (_textStyle != null)
                            amlLayer.ZoomLevelSet.ZoomLevel01.CustomStyles.Add(_textStyle);
                    }
                }
            }
        }

        private ValueStyle _valueStyle;

        internal ValueStyle ValueStyle
        {
            get { return _valueStyle; }
            set
            {
                _valueStyle = value;

                // Here the value style takes precedence over the class-break style, the reverse of
                // the other setters.
                Style style = (Style)_valueStyle ?? _classBreakStyle ?? _style;
                foreach (AmlInMemoryFeatureLayer amlLayer in _pagedLayers)
                {
                    if (_valueStyle != null)
                    {
                        AmlValueStyle amlValueStyle = _valueStyle as AmlValueStyle;
                        if (amlValueStyle != null)
                        {
                            amlValueStyle.LogService = _presenter.LogService;
                            amlValueStyle.MsmTable = MsmTable;
                        }

                        amlLayer.Open();
                        amlLayer.Columns.Clear();
                        if (_valueStyle != null)
                            amlLayer.Columns.Add(new FeatureSourceColumn(_valueStyle.ColumnName));
                        if (_textStyle != null)
                            amlLayer.Columns.Add(new FeatureSourceColumn(_textStyle.TextColumnName));
                        amlLayer.Close();
                    }
                    amlLayer.ZoomLevelSet.ZoomLevel01.CustomStyles.Clear();
                    if (style != null)
                    {
                        amlLayer.ZoomLevelSet.ZoomLevel01.CustomStyles.Add(style);
                        if (_textStyle != null)
                            amlLayer.ZoomLevelSet.ZoomLevel01.CustomStyles.Add(_textStyle);
                    }
                }
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">Layer overlay name</param>
        /// <param name="map">Map hook for the overlay</param>
        /// <param name="checkIfCancelAndProgressBarUpdate">call back to check if cancel and update progress prfess bar</param>
        /// <param name="pageSize">The maximum geometries count could be added to each paged overlay</param>
        /// <param name="linkbasedImage"></param>
        public PagedInMemLayers(string name, WinformsMap map, Func<bool, bool> checkIfCancelAndProgressBarUpdate, Image linkbasedImage=null, int pageSize = 5000)
        {
            Name = name;
            _mapHook = map;
            _checkIfCancelAndProgressBarUpdate = checkIfCancelAndProgressBarUpdate;

            _layer2Overlay = new Dictionary<AmlInMemoryFeatureLayer, LayerOverlay>();
            _id2PagedLayer = new Dictionary<string, List<AmlInMemoryFeatureLayer>>();
            _pagedLayers = new Set<AmlInMemoryFeatureLayer>();
            // The root has no extent until Initialize or SetExtent sets one, so until then every
            // add misses the tree and goes to the outside-extent layer.
            _extentQuadTreeRoot = new PagedOverlaysQuadTreeNode(null) { pagedLayers = this };

            _editingOutsideExtentLayer = new AmlInMemoryFeatureLayer();
            _editingOutsideExtentLayer.ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;
            _editingOutsideExtentOverlay = new LayerOverlay();
            _editingOutsideExtentOverlay.Layers.Add(_editingOutsideExtentLayer);
            _pagedLayers.Add(_editingOutsideExtentLayer);
            _layer2Overlay.Add(_editingOutsideExtentLayer, _editingOutsideExtentOverlay);

            _stopWatch = new Stopwatch();
            _pageSize = pageSize;

            _linkbasedImage = linkbasedImage;

            IsShowOnMap = true;
        }
        /// <summary>
        /// Clear all geometries in the overlay
        /// </summary>
        public void Clear()
        {
            // Clear empties every registry, so the outside-extent layer is re-registered
            // afterwards to keep it always present.
            IsShowOnMap = true;

            _id2PagedLayer.Clear();
            _pagedLayers.Clear();
            _layer2Overlay.Clear();
            _extentQuadTreeRoot.Clear();

            _editingOutsideExtentLayer.InternalFeatures.Clear();
            _featureLoadedCount = 0;

            _progressBarStep = 0;

            //empty outside extent layer
            _pagedLayers.Add(_editingOutsideExtentLayer);
            _layer2Overlay.Add(_editingOutsideExtentLayer, _editingOutsideExtentOverlay);
        }
        /// <summary>
        /// This method is used to serverl features that are created outside of the exteng containning
        /// all features.
        /// </summary>
        /// <param name="extent"></param>
        private void InitalizeEditingExtent(RectangleShape extent)
        {
            if (extent == null)
                return;

            PointShape upperLeft = extent.UpperLeftPoint;
            // This builds a 1 by 1 box up and to the left of the root's upper-left corner, so it
            // starts disjoint from the tree. For example, an upper-left corner of (100, 50) gives
            // the corners (98, 52) and (99, 51). ExpandToInclude later grows it to cover each
            // feature stored outside the tree.
            PointShape lowerLeft = new PointShape(upperLeft.X - 2, upperLeft.Y + 2);
            PointShape lowerRight = new PointShape(lowerLeft.X + 1, lowerLeft.Y - 1);

            RectangleShape tableExtent = new RectangleShape(lowerLeft, lowerRight);
            _editingOutsideExtent = tableExtent;
        }
        public List<Feature> GetAllFeatures()
        {
            List<Feature> features = new List<Feature>();
            foreach (var layer in _id2PagedLayer)
            {
                AmlInMemoryFeatureLayer featureLayer = layer.Value[0];
                features.Add(featureLayer.InternalFeatures[layer.Key]);
            }
            return features;
        }
        public Feature GetFeatureFromMuid(string muid)
        {
            if (muid != null && _id2PagedLayer.ContainsKey(muid))
            {
                AmlInMemoryFeatureLayer fLayer = _id2PagedLayer[muid].First();
                return fLayer.InternalFeatures[muid];
            }
            return null;
        }
        public List<Feature> GetFeaturesFromMuids(IEnumerable<string> muids)
        {
            if (muids == null)
                return null;

            List<Feature> features = new List<Feature>();
            foreach (var muid in muids)
            {
                if (muid != null && _id2PagedLayer.ContainsKey(muid))
                {
                    AmlInMemoryFeatureLayer fLayer = _id2PagedLayer[muid].First();
                    features.Add(fLayer.InternalFeatures[muid]);
                }
            }
            return features;
        }
        private Feature _CreateFeature(GeometryContainer geometryContainer, string tableName)
        {
            Feature feature = new Feature(geometryContainer.WKB, geometryContainer.Name);
            feature.Tag = tableName;
            if (geometryContainer.ColumnNames != null)
            {
                for (int i = 0; i < geometryContainer.ColumnNames.Count; i++)
                {
                    feature.ColumnValues.Add(geometryContainer.ColumnNames[i], geometryContainer.ColumnValues[i]);
                }
            }
            return feature;
        }
        /// <summary>
        /// Rename a feature's muid
        /// </summary>
        /// <param name="muids">All geometry muid of a table, including the muid of the geometry to be changed. All odd index of
        /// array is new MUID, and previous index is its dependent old MUID</param>
        public void RenameFeatureMuid(string[] muids, out List<Overlay> overlays)
        {
            List<string> newMuids = new List<string>();
            List<string> oldMuids = new List<string>();
            foreach (string muid in muids)
            {
                // Each entry must be "new;old". An entry without ';' throws
                // IndexOutOfRangeException.
                string[] splits = muid.Split(new char[] { ';' });
                newMuids.Add(splits[0]);
                oldMuids.Add(splits[1]);
            }
            // The old ids are deleted before the new ones are added, so a reused id does not
            // collide in the dictionaries.
            DeleteFeatures(oldMuids.ToArray(), out overlays);
            List<Overlay> overlaysTmp;
            AddFeatures(newMuids.ToArray(), out overlaysTmp);
            overlays.AddRange(overlaysTmp);
        }
        /// <summary>
        /// Update a feature by removing it from its paged layers and adding it again.
        /// </summary>
        /// <param name="feature">The geometry to be updated</param>
        /// <param name="overlays">All overlays if any changed</param>
        /// <returns>The overlay to be added to map if a new overlay is created</returns>
        public LayerOverlay UpdateFeature(Feature feature, out List<Overlay> overlays)
        {
            overlays = new List<Overlay>();

            List<Overlay> overlaysRemoved;
            // Update is delete followed by add. The returned list merges both without duplicates,
            // so the caller refreshes each overlay once.
            DeleteFeature(feature.Id, out overlaysRemoved);
            overlays.AddRange(overlaysRemoved);

            List<Overlay> overlaysAdded;
            LayerOverlay overlayAdded = AddFeature(feature, out overlaysAdded);
            foreach (Overlay overlayAdd in overlaysAdded)
            {
                if (!overlays.Contains(overlayAdd))
                    overlays.Add(overlayAdd);
            }
            return overlayAdded;
        }
        public LayerOverlay UpdateFeatures(string[] muids, out List<Overlay> overlays)
        {
            // The features are reloaded from the database by muid after deletion. Muids not found
            // in the table are simply dropped.
            DeleteFeatures(muids, out overlays);
            List<Overlay> overlaysAdded;
            LayerOverlay overlayAdded = AddFeatures(muids, out overlaysAdded);

            foreach (Overlay overlayAdd in overlaysAdded)
            {
                if (!overlays.Contains(overlayAdd))
                    overlays.Add(overlayAdd);
            }
            return overlayAdded;
        }
        /// <summary>
        /// Add a feature.
        /// </summary>
        /// <param name="feature">The feature to be added</param>
        /// <param name="overlays">All overlays if any changed</param>
        /// <returns>The overlay to be added to map if a new overlay is created</returns>
        public LayerOverlay AddFeature(Feature feature, out List<Overlay> overlays)
        {
            overlays = new List<Overlay>();

            if (feature == null)
                return null;

            if (!_extentQuadTreeRoot.AddToIntersectionOverlay(feature, overlays))
            {
                // Dictionary.Add throws if this id is already stored outside the tree.
                _editingOutsideExtentLayer.InternalFeatures.Add(feature.Id, feature);
                // The outside-extent area exists only after Initialize with a whole extent. Before
                // that, adding outside the tree throws.
                if (_editingOutsideExtent == null)
                    throw new Exception("Editing layer extent is null.");

                _editingOutsideExtent.ExpandToInclude(feature);
                _id2PagedLayer.Add(feature.Id, new List<AmlInMemoryFeatureLayer>()
                    { (AmlInMemoryFeatureLayer)_editingOutsideExtentLayer });
                overlays.Add(_editingOutsideExtentOverlay);
                return _editingOutsideExtentOverlay;
            }
            return null;
        }
        /// <summary>
        /// Add geometries in the given muids.
        /// </summary>
        /// <param name="muids">The muid list of geometries to be added. The geometries should be in the database.</param>
        /// <param name="overlays">All overlays if any changed</param>
        /// <returns>The overlay to be added to map if a new overlay is created</returns>
        public LayerOverlay AddFeatures(string[] muids, out List<Overlay> overlays)
        {
            LayerOverlay lastOverlay = null;
            List<Feature> features = new List<Feature>();
            int cnt = muids.Length;
            for (int i = 0; i < cnt; i++)
            {
                GeometryContainer gc = _presenter.GetGeometryContainer(MsmTable.TableName, muids[i]);
                if (gc != null)
                    features.Add(_CreateFeature(gc, MsmTable.TableName));
            }
            overlays = new List<Overlay>();
            foreach (Feature feature in features)
            {
                if (!_extentQuadTreeRoot.AddToIntersectionOverlay(feature, overlays))
                {
                    _editingOutsideExtentLayer.InternalFeatures.Add(feature.Id, feature);
                    if (_editingOutsideExtent == null)
                        throw new Exception("Editing layer extent is null.");

                    _editingOutsideExtent.ExpandToInclude(feature);
                    _id2PagedLayer.Add(feature.Id, new List<AmlInMemoryFeatureLayer>()
                        { (AmlInMemoryFeatureLayer)_editingOutsideExtentLayer });
                    overlays.Add(_editingOutsideExtentOverlay);
                    lastOverlay = _editingOutsideExtentOverlay;
                }
            }
            return lastOverlay;
        }
        /// <summary>
        /// Delete a geometry.
        /// </summary>
        /// <param name="muid">The geometry's muid, it should be in the paged overlay</param>
        /// <param name="overlays">Overlays to be updated if any</param>
        public void DeleteFeature(string muid, out List<Overlay> overlays)
        {
            overlays = new List<Overlay>();
            if (muid != null && _id2PagedLayer.ContainsKey(muid))
            {
                List<AmlInMemoryFeatureLayer> layers = _id2PagedLayer[muid];
                _id2PagedLayer.Remove(muid);
                foreach (AmlInMemoryFeatureLayer layer in layers)
                {
                    layer.InternalFeatures.Remove(muid);
                    overlays.Add(_layer2Overlay[layer]);
                    // Only tree pages are unregistered when they become empty. The outside-extent
                    // layer has no QuadTreeNode, so it always stays registered.
                    if (layer.QuadTreeNode != null && layer.InternalFeatures.Count == 0)
                    {
                        _pagedLayers.Remove(layer);
                        _layer2Overlay.Remove(layer);
                        // Clearing NodeOverlay makes the next add to this leaf create a fresh
                        // page.
                        layer.QuadTreeNode.NodeOverlay = null;
                    }


                }
            }
        }
        /// <summary>
        /// Delete geometry list.
        /// </summary>
        /// <param name="muids">The muid list of features to be deleted</param>
        /// <param name="overlays">Overlays to be updated if any</param>
        public void DeleteFeatures(string[] muids, out List<Overlay> overlays)
        {
            _stopWatch.Restart();

            overlays = new List<Overlay>();
            foreach (string muid in muids)
            {
                // Unknown muids are skipped. A null muid throws from ContainsKey.
                if (_id2PagedLayer.ContainsKey(muid))
                {
                    List<AmlInMemoryFeatureLayer> layers = _id2PagedLayer[muid];
                    _id2PagedLayer.Remove(muid);
                    foreach (AmlInMemoryFeatureLayer layer in layers)
                    {
                        layer.InternalFeatures.Remove(muid);
                        LayerOverlay overlay = _layer2Overlay[layer];
                        // Each overlay is reported once even when several deleted features shared
                        // it.
                        if (layer.QuadTreeNode != null && layer.InternalFeatures.Count == 0)  // a leaf quad tree node layer
                        {
                            _pagedLayers.Remove(layer);
                            _layer2Overlay.Remove(layer);
                            layer.QuadTreeNode.NodeOverlay = null;
                        }
                        if (!overlays.Contains(overlay))
                            overlays.Add(overlay);
                    }
                }
            }
            _stopWatch.Stop();
            _presenter.LogService.AddToView(
                string.Format("Paged layer Delete features count = {0}, time = {1}",
                    muids.Length, _stopWatch.ElapsedMilliseconds),TraceEventType.Verbose);
        }
        /// <summary>
        /// Create a new paged overlay when there is no exsiting overlay that could contain
        /// given extent. This is vest used when adding new feature in map edit mode.
        /// </summary>
        /// <returns></returns>
        public LayerOverlay CreatePagedOverlay()
        {
            AmlInMemoryFeatureLayer pagedLayer = CreateCmpInMemLayer();
            if (pagedLayer != null)
                return _layer2Overlay[pagedLayer];
            else
                return null;
        }
        /// <summary>
        /// Remove a childe quad tree layer overlay from this overlays, using a given layer.
        /// This is mainly used to remove the previously added layer overlay when deleting all features
        /// in a paged layer overlay.
        /// </summary>
        /// <param name="layer">The paged in-mem layer to be removed</param>
        public void RemovePagedOvelay(InMemoryFeatureLayer layer)
        {
            AmlInMemoryFeatureLayer pagedLayer = layer as AmlInMemoryFeatureLayer;
            if (pagedLayer != null)
            {
                _pagedLayers.Remove(pagedLayer);
                _layer2Overlay.Remove(pagedLayer);
            }
        }

        private void RemoveIdLayer(string id, AmlInMemoryFeatureLayer layer)
        {
            List<AmlInMemoryFeatureLayer> layers = _id2PagedLayer[id];
            layers.Remove(layer);

            if (layers.Count == 0)
            {
                _id2PagedLayer.Remove(id);
            }
        }

        private void AddIdLayer(string id, AmlInMemoryFeatureLayer layer)
        {
            if (_id2PagedLayer.ContainsKey(id))
            {
                _id2PagedLayer[id].Add(layer);
            }
            else
            {
                _id2PagedLayer.Add(id, new List<AmlInMemoryFeatureLayer> { layer });
            }
        }


        private AmlInMemoryFeatureLayer CreateCmpInMemLayer()
        {
            AmlInMemoryFeatureLayer pagedLayer = new AmlInMemoryFeatureLayer();
            LayerOverlay overlay = new LayerOverlay();
            _pagedLayers.Add(pagedLayer);
            overlay.Layers.Add(pagedLayer);
            _layer2Overlay.Add(pagedLayer, overlay);

            // Zoom level 1 applies through level 20, so one style set covers all scales.
            pagedLayer.ZoomLevelSet.ZoomLevel01.ApplyUntilZoomLevel = ApplyUntilZoomLevel.Level20;
            Style style = (Style)_classBreakStyle ?? _valueStyle ?? _style;
            if (style != null)
            {
                pagedLayer.ZoomLevelSet.ZoomLevel01.CustomStyles.Add(style);
                if (_textStyle != null)
                    pagedLayer.ZoomLevelSet.ZoomLevel01.CustomStyles.Add(_textStyle);
            }
            if (_classBreakStyle != null || _valueStyle != null || _textStyle != null)
            {
                pagedLayer.Open();
                if (_classBreakStyle != null)
                    pagedLayer.Columns.Add(new FeatureSourceColumn(_classBreakStyle.ColumnName));
                if (_valueStyle != null)
                    pagedLayer.Columns.Add(new FeatureSourceColumn(_valueStyle.ColumnName));
                if (_textStyle != null)
                    pagedLayer.Columns.Add(new FeatureSourceColumn(_textStyle.TextColumnName));
                pagedLayer.Close();
            }

            return pagedLayer;
        }
        /// <summary>
        /// Initialize the overlay using database query. This method is kept here for potential isssue. 
        /// Not removed.
        /// </summary>
        /// <param name="features"></param>
        public void Initialize(List<Feature> features)
        {
            if (features == null || features.Count == 0)
                return;

            Stopwatch timeWatch = new Stopwatch();
            timeWatch.Restart();
            Clear();

            RectangleShape extent = _presenter.GetTableExtent(MsmTable.TableName);
            _extentQuadTreeRoot.Extent = extent;
            List<Overlay> overlays = new List<Overlay>();
            foreach (Feature feature in features)
            {
                _extentQuadTreeRoot.AddToIntersectionOverlay(feature, overlays);
            }

            timeWatch.Stop();
            _presenter.LogService.AddToView(
                string.Format("{0} Initialization time: {1:#.##}", MsmTable.TableName, timeWatch.Elapsed.TotalMilliseconds),TraceEventType.Verbose);
        }
        /// <summary>
        /// Initialize the quad tree using an extent that covers all features in a table.
        /// This initialization will fast read all features of a table using
        /// a query the limited number of entities on a nodes are less than the 
        /// given number.
        /// </summary>
        /// <param name="wholeExtent">It must be the extent of whole table. </param>
        /// <param name="totalCount"></param>
        /// <param name="progressBarStep"></param>
        /// <param name="connection"></param>
        public void Initialize(RectangleShape wholeExtent, long totalCount,
            int progressBarStep, object connection = null)
        {
            Stopwatch timeWatch = new Stopwatch();
            timeWatch.Restart();
            Clear();

            _connection = connection;
            _progressBarStep = progressBarStep;
            _extentQuadTreeRoot.Extent =
                new RectangleShape(wholeExtent.UpperLeftPoint, wholeExtent.LowerRightPoint);
            // Grows the root extent by 20 percent, so features edited slightly outside the table
            // extent still fall inside the tree.
            _extentQuadTreeRoot.Extent.ScaleUp(20);
            _extentQuadTreeRoot.TreeNodeName = MsmTable.TableName;

            // The outside-extent area is derived from the enlarged root, so it must be set after
            // ScaleUp.
            InitalizeEditingExtent(_extentQuadTreeRoot.Extent);

            // Only the root is split, once, and then each child is filled by a single query with
            // no further count check. One page can therefore hold more than _pageSize features.
            if (totalCount > _pageSize)
            {
                _extentQuadTreeRoot.QuadSplit();

                foreach (var node in _extentQuadTreeRoot.Children)
                {
                    BuildupQuadTreeNodeUsingMapExtentTable(node);
                }
            }
            else
                BuildupQuadTreeNodeUsingMapExtentTable(_extentQuadTreeRoot);

            _connection = null;
            timeWatch.Stop();

            _presenter.LogService.AddToView(string.Format(
               "{0} Initialization time: {1:#.##}", MsmTable.TableName, timeWatch.Elapsed.TotalMilliseconds),
               TraceEventType.Verbose);
        }

        private void BuildupQuadTreeNodeUsingMapExtentTable(PagedOverlaysQuadTreeNode node)
        {
            if (node == null || node.Extent == null)
                return;

            if (_checkIfCancelAndProgressBarUpdate != null && _checkIfCancelAndProgressBarUpdate(false))
                return;

            node.NodeOverlay = _CreateBoundingBoxFeaturesFromDBEx(
             MsmTable.TableName, node.Extent);
            if (node.NodeOverlay == null)
                return;

            AmlInMemoryFeatureLayer pagedLayer =
                (AmlInMemoryFeatureLayer)node.NodeOverlay.Layers.First();
            pagedLayer.QuadTreeNode = node;
        }

        private void BuildupQuadTreeNode(PagedOverlaysQuadTreeNode node)
        {
            if (node == null || node.Extent == null)
                return;

            if (_checkIfCancelAndProgressBarUpdate != null && _checkIfCancelAndProgressBarUpdate(false))
                return;

            long featCount = _presenter.GetBoundingBoxFeatureCount(
                            MsmTable.TableName, node.Extent);
            if (featCount == 0)
                return;

            if (featCount > _pageSize)
            {
                node.QuadSplit();
                foreach (var child in node.Children)
                {
                    BuildupQuadTreeNode(child);
                }
            }
            else
            {
                node.NodeOverlay = _CreateBoundingBoxFeaturesFromDB(
                 MsmTable.TableName, node.Extent);

                AmlInMemoryFeatureLayer pagedLayer =
                    (AmlInMemoryFeatureLayer)node.NodeOverlay.Layers.First();
                pagedLayer.QuadTreeNode = node;
            }
        }


        private static int _featureLoadedCount;

        //get geometry from db using geometry's bouding box
        private LayerOverlay _CreateBoundingBoxFeaturesFromDB(string tableName, RectangleShape extent,
             IEnumerable<string> columnNames = null)
        {
            _stopWatch.Restart();
            AmlInMemoryFeatureLayer pagedLayer = CreateCmpInMemLayer();

            try
            {
                _presenter.OpenBoundingBoxFeatureCollection(columnNames, "MUID", tableName, extent);
                while (_presenter.HasFeatureInFeatureCollection())
                {
                    // _featureLoadedCount is static, so it is shared by every instance.
                    // _progressBarStep must be nonzero, or the modulo throws. The callback
                    // returning true cancels loading, and the method then returns null.
                    if ((++_featureLoadedCount) % _progressBarStep == 0)
                    {
                        if (_checkIfCancelAndProgressBarUpdate != null &&
                            _checkIfCancelAndProgressBarUpdate(true))
                            return null;
                    }

                    GeometryContainer gc = _presenter.GetGeometryContainerFromDataSource("MUID", columnNames);
                    if (gc != null)
                    {
                        string name = gc.Name;
                        // A feature already loaded by a neighbouring page is shared, not rebuilt.
                        // layers[0] holds the instance, and this page gets the same Feature
                        // object.
                        if (_id2PagedLayer.ContainsKey(name))
                        {
                            List<AmlInMemoryFeatureLayer> layers = _id2PagedLayer[name];
                            layers.Add(pagedLayer);
                            Feature feature = layers[0].InternalFeatures[name];
                            pagedLayer.InternalFeatures.Add(feature.Id, feature);
                        }
                        else
                        {
                            Feature feature = _CreateFeature(gc);
                            pagedLayer.InternalFeatures.Add(feature.Id, feature);
                            _id2PagedLayer.Add(feature.Id,
                                new List<AmlInMemoryFeatureLayer> { pagedLayer });
                        }
                    }
                }
            }
            finally
            {
                // The finally block closes the feature collection even on cancel or exception.
                _presenter.CloseFeatureCollection();
            }
            _stopWatch.Stop();
            _presenter.LogService.AddToView(string.Format(
              "{0} Loading {1} geomeries from DB, time: {2:#.##}",
              tableName, pagedLayer.InternalFeatures.Count, _stopWatch.Elapsed.TotalMilliseconds),
              TraceEventType.Verbose);

            return _layer2Overlay[pagedLayer];
        }
        //command object based
        private LayerOverlay _CreateBoundingBoxFeaturesFromDBEx(string tableName, RectangleShape extent)
        {
            _stopWatch.Restart();
            AmlInMemoryFeatureLayer pagedLayer = CreateCmpInMemLayer();
            string muidClmn = "MUID";

            object reader = null;
            try
            {
                reader = _presenter.OpenBoundingBoxFeatureCollectionEx(muidClmn, tableName, extent, _connection);
                while (_presenter.DataSource.ReadEx(reader))
                {
                    // The increment is done with Interlocked, so concurrent loads do not lose
                    // counts.
                    int loaded = Interlocked.Increment(ref _featureLoadedCount);
                    if (loaded % _progressBarStep == 0)
                    {
                        if (_checkIfCancelAndProgressBarUpdate != null &&
                            _checkIfCancelAndProgressBarUpdate(true))
                        {
                            foreach (Feature fea in pagedLayer.InternalFeatures)
                                RemoveIdLayer(fea.Id, pagedLayer);
                            RemovePagedOvelay(pagedLayer);
                            return null;
                        }
                    }

                    GeometryContainer gc = _presenter.GetGeometryContainerFromDataSourceEx(reader, muidClmn);
                    if (gc != null)
                    {
                        string name = gc.Name;
                        if (_id2PagedLayer.ContainsKey(name))
                        {
                            List<AmlInMemoryFeatureLayer> layers = _id2PagedLayer[name];
                            layers.Add(pagedLayer);
                            Feature feature = layers[0].InternalFeatures[name];
                            pagedLayer.InternalFeatures.Add(feature.Id, feature);
                        }
                        else
                        {
                            Feature feature = _CreateFeature(gc);
                            pagedLayer.InternalFeatures.Add(feature.Id, feature);
                            _id2PagedLayer.Add(feature.Id,
                                new List<AmlInMemoryFeatureLayer> { pagedLayer });
                        }
                    }
                }
            }
            finally
            {
                // The reader is closed in every case, including a cancelled return.
                _presenter.DataSource.CloseSqlReaderEx(reader);
            }
            _stopWatch.Stop();
            _presenter.LogService.AddToView(string.Format(
             "{0} Loading {1} geomeries from DB, time: {2:#.##}",
             tableName, pagedLayer.InternalFeatures.Count, _stopWatch.Elapsed.TotalMilliseconds),
             TraceEventType.Verbose);

            return _layer2Overlay[pagedLayer];
        }

        private Feature _CreateFeature(GeometryContainer geometryContainer)
        {
            // Tag carries the table name, so a feature can be traced to its table.
            Feature feature = new Feature(geometryContainer.WKB, geometryContainer.Name)
            { Tag = MsmTable.TableName };
            if (geometryContainer.ColumnNames != null)
            {
                for (int i = 0; i < geometryContainer.ColumnNames.Count; i++)
                {
                    feature.ColumnValues.Add(geometryContainer.ColumnNames[i], geometryContainer.ColumnValues[i]);
                }
            }
            return feature;
        }
        /// <summary>
        /// Add overlays to map hook. This method is used to add all layer in a layer overlay to 
        /// a map hook when no filter is set.
        /// </summary>
        /// <param name="winformsMap">Map hook for the overlay</param>
        /// <param name="muids">Only add layers conatining given geometries</param>
        public void AddOverlaysAll(WinformsMap winformsMap, List<string> muids = null)
        {
            if (winformsMap == null)
                return;

            if (muids == null)
            {
                // Empty pages are not added to the map.
                foreach (var overlay in _layer2Overlay)
                {
                    AmlInMemoryFeatureLayer layer = overlay.Key;
                    if(layer.InternalFeatures.Count == 0)
                        continue;

                    if (!winformsMap.Overlays.Contains(overlay.Value))
                        winformsMap.Overlays.Add(overlay.Value);
                }
            }
            else
            {
                IEnumerable<LayerOverlay> toBeAddedOverlay = _GetOverlayesContain(muids);
                foreach (var overlay in toBeAddedOverlay)
                {
                    if (!winformsMap.Overlays.Contains(overlay))
                        winformsMap.Overlays.Add(overlay);
                }
            }
        }
        /// <summary>
        /// Add the additinal edit area to the map hook if it is not null.
        /// </summary>
        /// <param name="winformsMap">Map hook for the overlay</param>
        /// <param name="extent">Only add layers conatining given extent</param>
        public void AddOverlays(WinformsMap winformsMap, RectangleShape extent)
        {
            if (winformsMap == null)
                return;

            List<Overlay> overlays = new List<Overlay> { };
            _extentQuadTreeRoot.GetIntersectionOverlays(extent, overlays);
            foreach (Overlay overlay in overlays)
            {
                if (!winformsMap.Overlays.Contains(overlay))
                    winformsMap.Overlays.Add(overlay);
            }

            if (_editingOutsideExtent == null)
                throw new Exception("Editing layer extent is null.");

            if (_editingOutsideExtent.Intersects(extent) && _editingOutsideExtentLayer.InternalFeatures.Count > 0
                && !winformsMap.Overlays.Contains(_editingOutsideExtentOverlay))
            {
                winformsMap.Overlays.Add(_editingOutsideExtentOverlay);
            }
        }
        public long GetFeatureCountIntersectsExtent(RectangleShape extent)
        {
            _stopWatch.Restart();

            long ret = 0;
            List<Overlay> overlays = new List<Overlay> { };
            _extentQuadTreeRoot.GetIntersectionOverlays(extent, overlays);
            foreach (Overlay overlay in overlays)
            {
                AmlInMemoryFeatureLayer layer = (AmlInMemoryFeatureLayer)((LayerOverlay)overlay).Layers.First();
                double intersectArea = extent.GetIntersection(
                    layer.QuadTreeNode.Extent).GetArea(GeographyUnit.Meter, AreaUnit.Acres);

                double layerArea = layer.QuadTreeNode.Extent.GetArea(GeographyUnit.Meter, AreaUnit.Acres);
                // The count is estimated in proportion to overlapping area. For example, a layer
                // of 5000 features whose extent is half inside the query extent adds 2500.
                // Math.Ceiling makes any overlap count at least one.
                double cnt = (double)layer.InternalFeatures.Count * (
                    intersectArea / layerArea);
                ret += (long)Math.Ceiling(cnt);
            }

            if (_editingOutsideExtent == null)
                throw new Exception("Editing layer extent is null.");

            if (_editingOutsideExtent.Intersects(extent))
            {
                // Features stored outside the tree are counted in full whenever their extent
                // intersects the query extent.
                ret += _editingOutsideExtentLayer.InternalFeatures.Count;
            }

            _stopWatch.Stop();
            _presenter.LogService.AddToView(string.Format(
                "{0} GetFeaturesCountWithinExtent = {1}, time: {2:#.##}",
                MsmTable.TableName, ret, _stopWatch.Elapsed.TotalMilliseconds), TraceEventType.Verbose);
            return ret;
        }

        private IEnumerable<LayerOverlay> _GetOverlayesContain(IEnumerable<string> muids)
        {
            Set<LayerOverlay> ret = new Set<LayerOverlay>();
            foreach (var muid in muids)
            {
                // Every muid must be loaded. An unknown muid throws KeyNotFoundException.
                List<AmlInMemoryFeatureLayer> layers = _id2PagedLayer[muid];
                foreach (AmlInMemoryFeatureLayer layer in layers)
                {
                    LayerOverlay overlay = _layer2Overlay[layer];
                    if (!ret.Contains(overlay))
                        ret.Add(overlay);
                }
            }
            return ret;
        }
        /// <summary>
        /// Remove m overlays frome exsiting map hook.
        /// </summary>
        /// <param name="winformsMap">the map to remove overlay</param>
        public void RemoveOverlays(WinformsMap winformsMap)
        {
            if (winformsMap == null)
                return;

            var layerOverlays = _layer2Overlay.Values;
            foreach (var overlay in layerOverlays)
            {
                winformsMap.Overlays.Remove(overlay);
            }
        }
        /// <summary>
        /// Get all in-memory layerOverlay layers which is added in map hook.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<InMemoryFeatureLayer> GetCurrentPagedLayers()
        {
            List<InMemoryFeatureLayer> layers = new List<InMemoryFeatureLayer>();
            foreach (var overlay in _mapHook.Overlays)
            {
                LayerOverlay lOverlay = overlay as LayerOverlay;
                if (lOverlay != null)
                {
                    // Only the first layer of each overlay is checked, since each page overlay
                    // holds exactly one layer.
                    AmlInMemoryFeatureLayer layer = lOverlay.Layers[0] as AmlInMemoryFeatureLayer;
                    if (layer != null && _layer2Overlay.ContainsKey(layer))
                        layers.Add(layer);
                }
            }
            return layers;
        }

        /// <summary>
        /// The table whose features are held in the paged overlay
        /// </summary>
        public IMUTable MsmTable { get; set; }

        public bool IsShowOnMap { get; set; }

        /// <returns>the total count of features in the all paged layers</returns>
        public long GetTotalFeatureCount()
        {
            // Counts distinct ids rather than summing layer sizes, because a feature spanning
            // several pages sits in each of those layers.
            long cnt = _id2PagedLayer.Keys.Count;
            return cnt;
        }

        /// <returns>the total overlay count in the paged overlays</returns>
        public int GetTotalOverlayCount()
        {
            return _layer2Overlay.Count;
        }

        public WinformsMap MapHook
        {
            get { return _mapHook; }
        }

        private MapViewPresenter _presenter;

        public MapViewPresenter Presenter
        {
            get { return _presenter; }
            set { _presenter = value; }
        }

        private WinformsMap _mapHook;


        /// <summary>
        /// Used to indicate extent of the feature in quad tree.
        /// </summary>
        /// <param name="extent"></param>
        public void SetExtent(RectangleShape extent)
        {
            _extentQuadTreeRoot.Extent = extent;
        }
        /// <summary>
        /// If the layer overlay has additional edit area.
        /// </summary>
        /// <returns></returns>
        public bool HasDataOutsideQuadTreeExtent()
        {
            return _editingOutsideExtentLayer.InternalFeatures.Count > 0;
        }

        private readonly Stopwatch _stopWatch;

        public int PageSize
        {
            get { return _pageSize; }
            set { _pageSize = value; }
        }

        public void CompactQuadTreeTable()
        {
            _extentQuadTreeRoot.CompactQuadTreeNode();
        }

        private Dictionary<string, double?> _advancedSymbolFieldValueFilter;

        private Dictionary<string, double?> _advancedLabelFieldValueFilter;

        private int _progressBarStep;
        private object _connection;
    }
}
