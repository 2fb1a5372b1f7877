/*
 * Merges several selected features of one table, either links or catchments, into a single feature
 * and rewrites the model tables to match. OnClicked builds the merged geometry with _TryUnion and
 * hands it to UpdateDataBase. For links the geometry comes from chaining line shapes end to end;
 * for catchments it comes from a polygon union. UpdateDataBase does all its table edits in one
 * DataTables transaction. It copies the row of the longest link or largest catchment with the new
 * geometry and aggregated attributes, moves each original's associations to the copy, and deletes
 * the originals, plus the interior nodes for links. Every step reads the base class's
 * SelectionMuids and assumes it holds exactly one table key, as IsEnable checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using LANNOLOR.Welrilio.DataModule.Interface.DataType;
using LANNOLOR.Welrilio.DataModule.Interface.Services;
using LANNOLOR.Welrilio.MapView.Views.FeatureLayers;
using LANNOLOR.Welrilio.SharedComponents;
using ThinkGeo.MapSuite.Core;
using static LANNOLOR.Welrilio.MapView.Views.MapTools.MapToolSelectorBase;

namespace LANNOLOR.Welrilio.MapView.Views.MapTools
{
    internal class MapToolUnionSelection : MapToolSelectionRelatedBase
    {
        public override MapToolType ToolType
        {
            get { return MapToolType.UnionSelection; }
        }

        protected override MUModelOption[] BelongingModels
        {
            get { return new[] {MUModelOption.MSM}; }
        }

        /// <summary>
        /// The tool is enabled only when the selection spans exactly one table, that table is links
        /// or catchments, and at least two features of it are selected.
        /// </summary>
        protected override bool IsEnable()
        {
            if (SelectionMuids.Count == 1 && SelectionMuids.First().Value.Count > 1)
            {
                return SelectionMuids.First().Key == MSM.LINK
                    || SelectionMuids.First().Key == MSM.CATCHMENT;
            }

            return false;
        }

        /// <summary>
        /// The value returned by UpdateDataBase is not used here. UpdateControlsStatus runs whether
        /// or not the merge succeeded.
        /// </summary>
        protected override void OnClicked()
        {
            DisableCurrentTool();

            // Repeats the IsEnable count check in case the selection changed after the tool was
            // enabled; a single feature has nothing to merge.
            if (SelectionMuids.First().Value.Count <= 1)
                return;

            var shape = _TryUnion();
            if (shape == null)
                MessageBox.Show(@"The selected features can not be merged.");
            else
                UpdateDataBase(shape);

            UpdateControlsStatus();
        }

        /// <summary>
        /// Returns the merged geometry without touching the tables. That is a LineShape for links,
        /// a single PolygonShape for catchments, or null when the pieces do not form one connected
        /// shape or the table is neither of these.
        /// </summary>
        private BaseShape _TryUnion()
        {
            var tableName = SelectionMuids.First().Key;
            var muids     = SelectionMuids.First().Value;

            var curLayer  = GetDbTargetLayer(tableName);
            // Features are fetched from the layer in the same order as the selection's muids.
            var features  = muids.Select(curLayer.GetFeature).ToList();

            switch (tableName)
            {
                case MSM.LINK:
                {
                    var lineShapes = features.Select(feature => (LineShape)feature.GetShape()).ToList();
                    return MergeLinkShape(lineShapes);
                }

                case MSM.CATCHMENT:
                {
                    // Catchments merge only when their union is one contiguous polygon. Two
                    // disjoint catchments give a multipolygon with two parts and the method
                    // returns null.
                    var multipolygonShape = AreaBaseShape.Union(features);
                    if (multipolygonShape.Polygons.Count == 1)
                        return multipolygonShape.Polygons[0];
                    break;
                }
            }

            return null;
        }

        /// <summary>
        /// Works on the table named by the selection's single key. It returns the transaction's
        /// command when rows were written, or null when the link check refuses the merge or the
        /// table is neither links nor catchments.
        /// </summary>
        protected override ICommand UpdateDataBase(object shape)
        {
            var tableName = SelectionMuids.First().Key;
            var muids     = SelectionMuids.First().Value.ToList();

            if (muids == null)
                throw new ArgumentNullException(@"TableMuids");

            var nodeShapes = new List<Point2D>();

            switch (tableName)
            {
                case MSM.LINK:
                {
                    var mergedLineShape = (LineShape)shape;
                    var linkTable       = (IMSMLinkTable)MapPresenter.DataTables[tableName];

                    string muidToBeUpdated;
                    string firstNodeMuid;
                    string lastNodeMuid;
                    Double? upLevel;
                    Double? downLevel;

                    // The merged line's start and end vertices are matched against the original
                    // links' endpoints to find which node ids and invert levels the merged link
                    // inherits.
                    GetMergedLinkFromToNode(linkTable, mergedLineShape, muids, out firstNodeMuid, out lastNodeMuid, out upLevel, out downLevel);

                    List<string> connectedNodes;
                    // Refuses the merge when any interior node joins more than the two chained
                    // links. In that case nothing is written and no transaction is opened.
                    if (CheckNoIntermediateLinks(muids, firstNodeMuid, lastNodeMuid, out connectedNodes))
                    {
                        MapToolSelectorBase.FlushSelectionToLayer(false);

                        Double? mergedLength;

                        // The longest original link supplies the row that is duplicated, and the
                        // summed length of all selected links becomes the merged length.
                        muidToBeUpdated = GetLargestLinkMuidAndCalculateMergedLength(linkTable, muids, out mergedLength);
                        MapToolSelectorBase.RemoveFromSelectionByMuid(MSM.LINK, new[]{muidToBeUpdated}, true);

                        // Create the merged link as a copy of the longest link
                        string outputMuid = null;
                        // The merged geometry is rebuilt from the vertices collected by
                        // MergeLinkShape, keeping only X and Y.
                        nodeShapes.AddRange(mergedLineShape.Vertices.Select(t => new Point2D(t.X, t.Y)));

                        // Every edit up to EndTransaction belongs to one transaction, so the
                        // duplicate, the re-pointed associations and the deletions are returned
                        // together as one command.
                        MapPresenter.DataTables.BeginTransaction();

                        // These values override the copied ones. The end nodes and levels come
                        // from the outer ends of the chain and the length is the sum, so the
                        // longest link's own values are not kept.
                        var extraAttributes = new Dictionary<string, object>
                        {
                            {MSM.LINK_Fields._FromNodeID, firstNodeMuid},
                            {MSM.LINK_Fields._ToNodeID,   lastNodeMuid},
                            {MSM.LINK_Fields.UpLevel,     upLevel},
                            {MSM.LINK_Fields.DwLevel,     downLevel},
                            {MSM.LINK_Fields.Length,      mergedLength},
                        };

                        // outputMuid receives the new row's id. The association updates and
                        // deletions below rely on it, so they must come after this call.
                        linkTable.DuplicateRowByCommand(muidToBeUpdated, out outputMuid, GeoAPIHelper.GetWKBLinePoints(nodeShapes), extraAttributes);

                        // The associations of every merged link move to the merged link.
                        foreach (var muid in muids)
                            UpdateLinkAssociations(linkTable.DataTables, muid, outputMuid);

                        // Delete the original links
                        foreach (var muid in muids)
                        {
                            // The longest link is deleted too, because the merged link is a new
                            // row copied from it rather than that link edited in place.
                            linkTable.DeleteByCommand(muid);
                        }

                        // Delete the nodes
                        var nodeTable = MapPresenter.DataTables[MSM.NODE];
                        // Only the interior nodes found by CheckNoIntermediateLinks are deleted;
                        // the merged link's two end nodes stay.
                        foreach (var node in connectedNodes)
                        {
                            nodeTable.DeleteByCommand(node);
                        }

                        return MapPresenter.DataTables.EndTransaction();
                    }
                    else
                    {
                        MessageBox.Show(@"The selected features can not be merged.");
                    }

                    break;
                }

                case MSM.CATCHMENT:
                {
                    // The catchment path runs no connectivity check beyond the single-polygon test
                    // in _TryUnion.
                    var mergedPolygonShape = (PolygonShape)shape;
                    var catchTable = (IMSMCatchmentTable)MapPresenter.DataTables[tableName];
                    
                    Double? mergedArea;
                    List<Double> areaWeigths;
                    // The area weights come back in the order of muids, and
                    // GetMergedFieldsViaWeightedAverage indexes them by that same order.
                    var largestCatchmentMuid = GetLargestCatchmentMuidAndCalculateMergedArea(catchTable, muids, out mergedArea, out areaWeigths);

                    var mergedPersons = GetSumPersons(catchTable, muids);

                    Double? mAImpArea;
                    Double? mBAIFlat;
                    Double? mBAISteep;
                    Double? mBAPLarge;
                    Double? mBAPMedium;
                    Double? mBAPSmall;
                    Double? mC1EffeArea;
                    Double? mC2ImpArea;
                    Double? mRDIIArea;

                    // Area-type parameters of the merged catchment are area-weighted averages of
                    // the originals rather than sums.
                    GetMergedFieldsViaWeightedAverage(catchTable, muids, areaWeigths,
                        out mAImpArea, out mBAIFlat, out mBAISteep,
                        out mBAPLarge, out mBAPMedium, out mBAPSmall,
                        out mC1EffeArea, out mC2ImpArea, out mRDIIArea);

                    string outputMuid = null;

                    MapPresenter.DataTables.BeginTransaction();

                    var extraAttributes = new Dictionary<string, object>
                    {
                        {MSM.CATCHMENT_Fields.Area,                  mergedArea},
                        {MSM.CATCHMENT_Fields.Persons,               mergedPersons},
                        {MSM.CATCHMENT_Fields.ModelAImpArea,         mAImpArea},
                        {MSM.CATCHMENT_Fields.ModelBAIFlat,          mBAIFlat},
                        {MSM.CATCHMENT_Fields.ModelBAISteep,         mBAISteep},
                        {MSM.CATCHMENT_Fields.ModelBAPLarge,         mBAPLarge},
                        {MSM.CATCHMENT_Fields.ModelBAPMedium,        mBAPMedium},
                        {MSM.CATCHMENT_Fields.ModelBAPSmall,         mBAPSmall},
                        {MSM.CATCHMENT_Fields.ModelC1EffectiveArea,  mC1EffeArea},
                        {MSM.CATCHMENT_Fields.ModelC2ImperviousArea, mC2ImpArea},
                        {MSM.CATCHMENT_Fields.RdiiArea,              mRDIIArea},
                    };

                    // The merged catchment copies the largest catchment's row, with the union
                    // polygon as WKB and the aggregated values above replacing the copied ones.
                    catchTable.DuplicateRowByCommand(largestCatchmentMuid, out outputMuid, mergedPolygonShape.GetWellKnownBinary(), extraAttributes);

                    // The associations of every merged catchment move to the merged catchment.
                    foreach (var muid in muids)
                        UpdateCatchmentAssociations(catchTable.DataTables, muid, outputMuid);

                    // Delete the original catchments
                    foreach (var muid in muids)
                    {
                        catchTable.DeleteByCommand(muid);
                    }

                    return MapPresenter.DataTables.EndTransaction();
                }
            }

            return null;
        }

        /// <summary>
        /// Callers pass each original catchment's muid as the second argument, whatever its name.
        /// Every CATCHCON row whose CatchID equals it is re-pointed to the merged catchment.
        /// </summary>
        private void UpdateCatchmentAssociations(IDataTableContainer dataTables, 
            string largestCatchmentMuid, string mergedCatchMuid)
        {
            // Update associations with manholes
            var uaTable = dataTables[MSM.CATCHCON];
            // Catchment connections that pointed at the given catchment are moved to the merged
            // one.
            var ids = uaTable.GetMUIDs(MSM.CATCHCON_Fields.CatchID, largestCatchmentMuid, showMessageIfNotExist: false);
            foreach (var id in ids) uaTable.SetValueByCommand(id, MSM.CATCHCON_Fields.CatchID, mergedCatchMuid);
        }

        /// <summary>
        /// Re-points rows in three tables from one original link to the merged link. Only rows
        /// whose type column holds the listed codes are changed; rows with other codes keep the old
        /// link id even after that link is deleted.
        /// </summary>
        private void UpdateLinkAssociations(IDataTableContainer dataTables,
            string originalLinkMuid, string mergedLinkMuid)
        {
            // Update catchment connection associations
            var uaTable = dataTables[MSM.CATCHCON];
            // CATCHCON rows are matched on LinkID with TypeNo "2", then on LinkID with TypeNo "3",
            // and the two lists are concatenated.
            var ids = uaTable.GetMUIDs(MSM.CATCHCON_Fields.LinkID, originalLinkMuid, MSM.CATCHCON_Fields.TypeNo, "2", showMessageIfNotExist: false);
            ids.AddRange(uaTable.GetMUIDs(MSM.CATCHCON_Fields.LinkID, originalLinkMuid, MSM.CATCHCON_Fields.TypeNo, "3", showMessageIfNotExist: false));

            foreach (var id in ids)
            {
                uaTable.SetValueByCommand(id, MSM.CATCHCON_Fields.LinkID, mergedLinkMuid);
            }

            // Update point source associations
            var plTable = dataTables[MSM.LOADPOINT];
            var plids = plTable.GetMUIDs(MSM.LOADPOINT_Fields.LinkId, originalLinkMuid, MSM.LOADPOINT_Fields.LoadConnectionTypeNo, "2", showMessageIfNotExist: false);
            foreach (var plid in plids)
            {
                plTable.SetValueByCommand(plid, MSM.LOADPOINT_Fields.LinkId, mergedLinkMuid);
            }

            // Update station associations
            var bcTable = dataTables["m_Station"];
            // Station rows are looked up by literal table and column names and matched on
            // LocationType "2".
            var bcIds = bcTable.GetMUIDs("LocationID", originalLinkMuid, "LocationType", "2", showMessageIfNotExist: false);
            foreach(var bcId in bcIds) bcTable.SetValueByCommand(bcId, "LocationID", mergedLinkMuid);
        }
        
        /// <summary>
        /// Returns null only when every catchment's Persons value is null; otherwise it returns the
        /// sum of the non-null values, so 120, null and 30 give 150.
        /// </summary>
        private Int32? GetSumPersons(IMSMCatchmentTable catchTable, IEnumerable<string> muids)
        {
            Int32? sumPersons = null;
            foreach (var muid in muids)
            {
                var persons = catchTable.GetInt(muid, MSM.CATCHMENT_Fields.Persons);
                if (persons != null)
                {
                    if (sumPersons == null) sumPersons = 0;
                    sumPersons = sumPersons + persons;
                }
            }

            return sumPersons;
        }

        /// <summary>
        /// Each output is the sum of value times area weight over the catchments whose value is
        /// non-null, and stays null if all are null. With weights 0.75 and 0.25, values 0.5 and 0.1
        /// give 0.4. If the second value is null the result is 0.375, because the weights are not
        /// rescaled.
        /// </summary>
        private void GetMergedFieldsViaWeightedAverage(
            IMSMCatchmentTable catchTable, 
            IEnumerable<string> muids,
            List<Double> areaWeigths,
            out Double? mAImpArea,
            out Double? mBAIFlat,
            out Double? mBAISteep,
            out Double? mBAPLarge,
            out Double? mBAPMedium,
            out Double? mBAPSmall,
            out Double? mC1EffeArea,
            out Double? mC2ImpArea,
            out Double? mRDIIArea)
        {
            var index = 0;

            mAImpArea = null;
            mBAIFlat = null;
            mBAISteep = null;
            mBAPLarge = null;
            mBAPMedium = null;
            mBAPSmall = null;
            mC1EffeArea = null;
            mC2ImpArea = null;
            mRDIIArea = null;

            foreach (var muid in muids)
            {
                Double? value;

                value = catchTable.GetDouble(muid, MSM.CATCHMENT_Fields.ModelAImpArea);
                if (value != null)
                {
                    if (mAImpArea == null) mAImpArea = 0;
                    mAImpArea = mAImpArea + value * areaWeigths[index];
                }
                
                value = catchTable.GetDouble(muid, MSM.CATCHMENT_Fields.ModelBAIFlat);
                if (value != null)
                {
                    if (mBAIFlat == null) mBAIFlat = 0;
                    mBAIFlat = mBAIFlat + value * areaWeigths[index];
                }

                value = catchTable.GetDouble(muid, MSM.CATCHMENT_Fields.ModelBAISteep);
                if (value != null)
                {
                    if (mBAISteep == null) mBAISteep = 0;
                    mBAISteep = mBAISteep + value * areaWeigths[index];
                }

                value = catchTable.GetDouble(muid, MSM.CATCHMENT_Fields.ModelBAPLarge);
                if (value != null)
                {
                    if (mBAPLarge == null) mBAPLarge = 0;
                    mBAPLarge = mBAPLarge + value * areaWeigths[index];
                }

                value = catchTable.GetDouble(muid, MSM.CATCHMENT_Fields.ModelBAPMedium);
                if (value != null)
                {
                    if (mBAPMedium == null) mBAPMedium = 0;
                    mBAPMedium = mBAPMedium + value * areaWeigths[index];
                }

                value = catchTable.GetDouble(muid, MSM.CATCHMENT_Fields.ModelBAPSmall);
                if (value != null)
                {
                    if (mBAPSmall == null) mBAPSmall = 0;
                    mBAPSmall = mBAPSmall + value * areaWeigths[index];
                }

                value = catchTable.GetDouble(muid, MSM.CATCHMENT_Fields.ModelC1EffectiveArea);
                if (value != null)
                {
                    if (mC1EffeArea == null) mC1EffeArea = 0;
                    mC1EffeArea = mC1EffeArea + value * areaWeigths[index];
                }
                
                value = catchTable.GetDouble(muid, MSM.CATCHMENT_Fields.ModelC2ImperviousArea);
                if (value != null)
                {
                    if (mC2ImpArea == null) mC2ImpArea = 0;
                    mC2ImpArea = mC2ImpArea + value * areaWeigths[index];
                }

                value = catchTable.GetDouble(muid, MSM.CATCHMENT_Fields.RdiiArea);
                if (value != null)
                {
                    if (mRDIIArea == null) mRDIIArea = 0;
                    mRDIIArea = mRDIIArea + value * areaWeigths[index];
                }

                // The index walks areaWeigths in step with muids, so both must list the catchments
                // in the same order.
                index++;
            }
        }

        /// <summary>
        /// Returns the muid of the largest catchment and turns each area into its share of the
        /// total. Areas 30 and 10 sum to 40, giving weights 0.75 and 0.25, and the first muid is
        /// returned. Ties keep the earlier muid because the comparison is strict.
        /// </summary>
        private string GetLargestCatchmentMuidAndCalculateMergedArea(IMSMCatchmentTable catchTable, IEnumerable<string> muids, out Double? mergedArea, out List<Double> areaWeigths)
        {
            var calculateDone = false;

            mergedArea = null;
            var maxArea = Double.MinValue;
            Double area = 0;
            var maxAreaMuid = (string)null;

            areaWeigths = new List<Double>();

            Double value;
            foreach (var muid in muids)
            {
                // An area is added and weighted even when GetArea returns false. The flag only
                // decides whether mergedArea is reported.
                if (catchTable.GetArea(muid, out value))
                    calculateDone = true;

                areaWeigths.Add(value);

                area += value;
                if (maxArea < value)
                {
                    maxArea = value;
                    maxAreaMuid = muid;
                }
            }

            for (var i = 0; i < areaWeigths.Count; i++)
            {
                areaWeigths[i] = areaWeigths[i]/area;
            }

            // The summed area is published only when at least one catchment's area was obtained;
            // otherwise mergedArea stays null.
            if (calculateDone)
                mergedArea = area;

            return maxAreaMuid;
        }

        /// <summary>
        /// Same scheme as the catchment version, without weights. It sums the lengths and returns
        /// the muid of the longest link, keeping the first on a tie.
        /// </summary>
        private string GetLargestLinkMuidAndCalculateMergedLength(IMSMLinkTable msmLinkTable, IEnumerable<string> muids, out Double? mergedLength)
        {
            var calculateDone = false;

            mergedLength = null;
            var maxLength = Double.MinValue;
            Double length = 0;
            var maxLengthMuid = (string)null;

            Double value;
            foreach (var muid in muids)
            {
                if (msmLinkTable.GetLength(muid, out value))
                    calculateDone = true;

                length += value;
                if (maxLength < value)
                {
                    maxLength = value;
                    maxLengthMuid = muid;
                }
            }

            if (calculateDone)
                mergedLength = length;

            return maxLengthMuid;
        }

        /// <summary>
        /// Chains the lines into one by growing the first shape outward, first from its front
        /// vertex and then from its back vertex. It mutates the first shape and the passed list in
        /// place, and returns null when lines remain that could not be attached.
        /// </summary>
        private LineShape MergeLinkShape(IList<LineShape> linkShapes)
        {
            var firstShape = linkShapes.First();
            // The first shape is taken out of the list so FindConnectedLine never matches the line
            // against itself.
            linkShapes.Remove(firstShape);

            var curLineShape = firstShape;
            var testPointBack = curLineShape.Vertices[curLineShape.Vertices.Count - 1];
            var testPointFront = curLineShape.Vertices[0];

            LineShape connectedLine;
            Vertex nextTestPoint;

            // Each pass attaches the one line touching the current front end. The attached line's
            // far end becomes the new end to test. Lines a–b and d–a become d–a–b.
            while ((connectedLine = FindConnectedLine(linkShapes, testPointFront, out nextTestPoint)) != null)
            {
                DissolveTwoLines(curLineShape, connectedLine, testPointFront);
                testPointFront = nextTestPoint;
                linkShapes.Remove(connectedLine);
            }

            // The back vertex was saved before the front loop changed the line, and it stays an
            // end of the line because the front loop only adds vertices at the start.
            testPointFront = testPointBack;
            while ((connectedLine = FindConnectedLine(linkShapes, testPointFront, out nextTestPoint)) != null)
            {
                DissolveTwoLines(curLineShape, connectedLine, testPointFront);
                testPointFront = nextTestPoint;
                linkShapes.Remove(connectedLine);
            }

            // Leftover lines mean the selection does not form one unbranched chain. Causes include
            // a gap, or two lines meeting the same end, since FindConnectedLine stops extending
            // there.
            if (linkShapes.Count != 0)
            {
                // Failed to merged shape.
                return null;
            }

            return firstShape;
        }

        /// <summary>
        /// Appends nextConnectedLine to whichever end of curLineShape equals connectedPoint,
        /// dropping the shared vertex so it is not duplicated. The other line is reversed as needed
        /// so the result stays continuous.
        /// </summary>
        private void DissolveTwoLines(LineShape curLineShape, LineShape nextConnectedLine, Vertex connectedPoint)
        {
            if (curLineShape.Vertices.First() == connectedPoint)
            {
                if (nextConnectedLine.Vertices.First() == connectedPoint)
                {
                    // Inserting each vertex at index 0 reverses the order. A line a–e–d joined at
                    // a therefore ends up as d–e–a ahead of the current line.
                    nextConnectedLine.Vertices.RemoveAt(0);
                    foreach (var td in nextConnectedLine.Vertices)
                    {
                        curLineShape.Vertices.Insert(0, td);
                    }
                }
                else if (nextConnectedLine.Vertices.Last() == connectedPoint)
                {
                    nextConnectedLine.Vertices.RemoveAt(nextConnectedLine.Vertices.Count - 1);
                    // Reversing before inserting at 0 cancels the reversal caused by the inserts.
                    // A line d–e–a joined at a also ends up as d–e–a.
                    foreach (var td in nextConnectedLine.Vertices.Reverse())
                    {
                        curLineShape.Vertices.Insert(0, td);
                    }
                }
                else
                {
                    // Reached only if FindConnectedLine's match and this end test disagree; the
                    // exception leaves the shape partly modified.
                    throw new Exception("Dissolve lines error.");
                }
            }
            else if (curLineShape.Vertices.Last() == connectedPoint)
            {
                if (nextConnectedLine.Vertices.First() == connectedPoint)
                {
                    nextConnectedLine.Vertices.RemoveAt(0);
                    foreach (var td in nextConnectedLine.Vertices)
                    {
                        curLineShape.Vertices.Add(td);
                    }
                }
                else if (nextConnectedLine.Vertices.Last() == connectedPoint)
                {
                    nextConnectedLine.Vertices.RemoveAt(nextConnectedLine.Vertices.Count - 1);
                    foreach (var td in nextConnectedLine.Vertices.Reverse())
                    {
                        curLineShape.Vertices.Add(td);
                    }
                }
                else
                {
                    throw new Exception("Dissolve lines error.");
                }
            }
            else
            {
                throw new Exception("Dissolve lines error.");
            }
        }

        /// <summary>
        /// Returns the single line with an endpoint at testPoint and sets nextTestPoint to that
        /// line's opposite end. It returns null if no line or more than one line touches the point.
        /// </summary>
        private LineShape FindConnectedLine(IEnumerable<LineShape> linkShapes, Vertex testPoint, out Vertex nextTestPoint)
        {
            nextTestPoint = new Vertex();
            LineShape connectedLine = null;

            foreach (var linkShape in linkShapes)
            {
                if (linkShape.Vertices.First() == testPoint)
                {
                    if (connectedLine != null) return null;  // Only one connecting line is allowed at each connecting point
                    nextTestPoint = linkShape.Vertices.Last();
                    connectedLine = linkShape;
                    // The continue keeps a line that starts at testPoint from being counted again
                    // by the end check below.
                    continue;
                }
                if (linkShape.Vertices.Last() == testPoint)
                {
                    if (connectedLine != null) return null;
                    nextTestPoint = linkShape.Vertices.First();
                    connectedLine = linkShape;
                }
            }
            return connectedLine;
        }

        /// <summary>
        /// Sets each end of the merged line from the original link that has an endpoint there. If
        /// that link's first vertex is at the merged start, it supplies its FromNode and UpLevel.
        /// If its last vertex is there, the link runs the other way and it supplies its ToNode and
        /// DwLevel instead; the end is handled the same way.
        /// </summary>
        private void GetMergedLinkFromToNode(IMUTable linkTable, LineShape mergedLineShape,
            IEnumerable<string> linkMuids, out string firstNodeMuid, out string lastNodeMuid, out Double? upLevel,
            out Double? dwlevel)
        {
            var lineStartPoint = mergedLineShape.Vertices.First();
            var lineEndPoint = mergedLineShape.Vertices.Last();

            var curLayer = GetDbTargetLayer(linkTable.TableName);
            var linkFeatures = linkMuids.Select(curLayer.GetFeature);

            firstNodeMuid = null;
            lastNodeMuid = null;
            upLevel = null;
            dwlevel = null;

            foreach (var feature in linkFeatures)
            {
                var link = (LineShape)feature.GetShape();

                // The first link that matches an end wins; later links are not checked against
                // that end.
                if (string.IsNullOrEmpty(firstNodeMuid))
                {
                    if (link.Vertices.First() == lineStartPoint)
                    {
                        firstNodeMuid = linkTable.GetString(feature.Id, MSM.LINK_Fields._FromNodeID);
                        upLevel = linkTable.GetDouble(feature.Id, MSM.LINK_Fields.UpLevel);
                    }
                    else if (link.Vertices.Last() == lineStartPoint)
                    {
                        firstNodeMuid = linkTable.GetString(feature.Id, MSM.LINK_Fields._ToNodeID);
                        upLevel = linkTable.GetDouble(feature.Id, MSM.LINK_Fields.DwLevel);
                    }
                }

                if (string.IsNullOrEmpty(lastNodeMuid))
                {
                    if (link.Vertices.First() == lineEndPoint)
                    {
                        lastNodeMuid = linkTable.GetString(feature.Id, MSM.LINK_Fields._FromNodeID);
                        dwlevel = linkTable.GetDouble(feature.Id, MSM.LINK_Fields.UpLevel);
                    }
                    else if (link.Vertices.Last() == lineEndPoint)
                    {
                        lastNodeMuid = linkTable.GetString(feature.Id, MSM.LINK_Fields._ToNodeID);
                        dwlevel = linkTable.GetDouble(feature.Id, MSM.LINK_Fields.DwLevel);
                    }
                }
            }
        }
        
        /// <summary>
        /// Collects the distinct node ids of the selected links and removes the merged line's two
        /// end nodes, leaving the interior nodes. It returns false if any interior node has more
        /// than two links and other edges combined, since a third connection would be cut off by
        /// the merge.
        /// </summary>
        private bool CheckNoIntermediateLinks(IEnumerable<string> muids, string startNode, string endNode, out List<string> connectedNodes)
        {
            connectedNodes = new List<string>();

            var nodeTable = (IMSMNodeTable)MapPresenter.DataTables[MSM.NODE];
            var linkTable = (IMSMLinkTable)MapPresenter.DataTables[MSM.LINK];

            foreach (var muid in muids)
            {
                var fromNode = linkTable.GetString(muid, MSM.LINK_Fields._FromNodeID);
                // Empty node ids are skipped, and a node shared by two consecutive links is listed
                // once.
                if (!string.IsNullOrEmpty(fromNode) && !connectedNodes.Contains(fromNode))
                    connectedNodes.Add(fromNode);
                
                var toNode = linkTable.GetString(muid, MSM.LINK_Fields._ToNodeID);
                if (!string.IsNullOrEmpty(toNode) && !connectedNodes.Contains(toNode))
                    connectedNodes.Add(toNode);
            }

            // List.Remove deletes only the first match, which is enough because the list holds
            // distinct ids. A null or unmatched end node leaves the list unchanged.
            connectedNodes.Remove(startNode);
            connectedNodes.Remove(endNode);

            foreach (var node in connectedNodes)
            {
                var linkCount = nodeTable.GetNumberofLinks(node);
                linkCount += nodeTable.GetNumberofOtherEdgesThanLinks(node);
                // Two connections mean the node just joins two consecutive links of the chain.
                // Three chained links a–b–c–d leave b and c, each with count 2.
                if (linkCount > 2)
                    return false;
            }

            return true;
        }
    }
}
