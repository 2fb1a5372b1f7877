/*
 * Draws each feature with the styles of the value item that matches a field read from the model
 * table by MUID. DrawCore builds a quoted MUID IN filter, ANDs in the optional expression and
 * fetches the field for all features in one query. It then draws feature by feature through
 * DrawingFeature instead of calling the base value style. DrawingFeature uses GetValueItem for a
 * case-insensitive match and falls back to DefaultStyle when nothing matches. Double, Int32 and
 * String fields are handled and other types throw; the verbose timing covers only filter building
 * and the query.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using LANNOLOR.Welrilio.DataModule.Interface.Services;
using LANNOLOR.Welrilio.Infrastructure.Interface;
using ThinkGeo.MapSuite.Core;
using TraceEventType = System.Diagnostics.TraceEventType;

namespace LANNOLOR.Welrilio.MapView.Views.FeatureLayers
{
    /// <summary>
    /// Draw feature layer based on the value of given field.
    /// </summary>
    internal class AmlValueStyle : ValueStyle
    {
        public ILogService LogService { get; set; }
        
        public IMUTable MsmTable { get; set; }

        public string SymbologyField { get; set; }

        public string SymbologyQueryExp { get; set; }

        private readonly Stopwatch _stopwatch = new Stopwatch();

        /// <summary>
        /// Style for features whose value matches no item; while it is null, such features are not
        /// drawn.
        /// </summary>
        private Style _defaultStyle;
        public Style DefaultStyle
        {
            get { return _defaultStyle; }
            set { _defaultStyle = value; }
        }

        /// <summary>
        /// Each Id is quoted and its inner single quotes are doubled: Ids P1 and O'B give MUID IN
        /// ('P1','O''B'), and a null Id becomes ''. Null or empty input gives an empty string.
        /// </summary>
        private string CreateWhereInMuids(IEnumerable<Feature> features)
        {
            if (features == null || !features.Any())
            {
                return string.Empty;
            }


            var sb = new StringBuilder();
            foreach (var feature in features)
            {
                sb.Append("'");
                sb.Append((feature.Id ?? string.Empty).Replace("'", "''"));
                sb.Append("',");
            }
            // Removes the comma after the last Id; at least one Id is present because empty input
            // returned earlier.
            sb.Remove(sb.Length - 1, 1);

            return string.Format(CultureInfo.InvariantCulture, "{0} IN ({1})", "MUID", sb);
        }

        protected override void DrawCore(IEnumerable<Feature> features, GeoCanvas canvas, Collection<SimpleCandidate> labelsInThisLayer, Collection<SimpleCandidate> labelsInAllLayers)
        {
            _stopwatch.Restart();

            // With no features there is nothing to draw, so no query runs.
            string whereInMuids = CreateWhereInMuids(features);
            if (string.IsNullOrEmpty(whereInMuids))
            {
                return;
            }

            // The parentheses keep an OR inside the expression from widening the MUID filter.
            if (!string.IsNullOrEmpty(SymbologyQueryExp))
            {
                whereInMuids += " AND (" + SymbologyQueryExp + ")";
            }

            // An unknown field is logged as an error and no feature is drawn.
            var columnIndex = MsmTable.Columns.GetIndex(SymbologyField);
            if (columnIndex == -1)
            {
                LogService.AddToView(string.Format("The layer class break style field '{0}' is invalid.", SymbologyField), TraceEventType.Error);
                return;
            }

            var columnDbType = MsmTable.Columns[SymbologyField].DbType;
            switch (columnDbType)
            {
                case System.Data.DbType.Double:
                    var doubleDict = MsmTable.GetMuidDoubleFieldsWhereOrder(SymbologyField, whereInMuids, null, true);
                    // The stopwatch stops right after the query, so the logged time excludes
                    // drawing. "{0:.##}" writes 0.5 ms as ".5" and 12.345 ms as "12.35".
                    _stopwatch.Stop();
                    if (LogService != null)
                    {
                        LogService.AddToView(string.Format("Value style overhead time: {0:.##}", _stopwatch.Elapsed.TotalMilliseconds), TraceEventType.Verbose);
                    }

                    foreach (var feature in features)
                    {
                        double? doubleValue;
                        // A feature with no row under the filter is not drawn at all, not even
                        // with DefaultStyle. A null value becomes empty text and still goes
                        // through matching.
                        if (doubleDict.TryGetValue(feature.Id, out doubleValue))
                        {
                            var strValue = doubleValue == null ? string.Empty : string.Format(CultureInfo.CurrentCulture, "{0}", doubleValue);
                            DrawingFeature(strValue, feature, canvas, labelsInThisLayer, labelsInAllLayers);
                        }
                    }
                    break;
                case System.Data.DbType.Int32:
                    var intDict = MsmTable.GetMuidIntFieldsWhereOrder(SymbologyField, whereInMuids, null, true);
                    _stopwatch.Stop();
                    if (LogService != null)
                    {
                        LogService.AddToView(string.Format("Value style overhead time: {0:.##}", _stopwatch.Elapsed.TotalMilliseconds), TraceEventType.Verbose);
                    }

                    foreach (var feature in features)
                    {
                        int? intValue;
                        if (intDict.TryGetValue(feature.Id, out intValue))
                        {
                            // Integers are formatted with the current culture, so a value item for
                            // 7 must hold the text "7".
                            var strValue = intValue == null ? string.Empty : string.Format(CultureInfo.CurrentCulture, "{0}", intValue);
                            DrawingFeature(strValue, feature, canvas, labelsInThisLayer, labelsInAllLayers);
                        }
                    }
                    break;
                case System.Data.DbType.String:
                    var strDict = MsmTable.GetMuidStringFieldsWhereOrder(SymbologyField, whereInMuids, null, true);
                    _stopwatch.Stop();
                    if (LogService != null)
                    {
                        LogService.AddToView(string.Format("Value style overhead time: {0:.##}", _stopwatch.Elapsed.TotalMilliseconds), TraceEventType.Verbose);
                    }

                    foreach (var feature in features)
                    {
                        string strValue;
                        if (strDict.TryGetValue(feature.Id, out strValue))
                        {
                            // Values are trimmed before matching, so "PIPE  " from the table
                            // matches an item whose value is "PIPE".
                            var fieldValue = strValue == null ? string.Empty : strValue.Trim();
                            DrawingFeature(fieldValue, feature, canvas, labelsInThisLayer, labelsInAllLayers);
                        }
                    }
                    break;
                default:
                    // Column types other than Double, Int32 and String stop the draw with an
                    // exception.
                    throw new ArgumentException("The symbology field is invalid.");
            }
        }

        /// <summary>
        /// Draws one feature, wrapped in a one-element array because the styles draw collections.
        /// With no matching item, DefaultStyle is used if it is set. An item without custom styles
        /// draws its default area, line and point styles in that order; otherwise every custom
        /// style draws in order and the defaults are skipped.
        /// </summary>
        private void DrawingFeature(string fieldValue, Feature feature, GeoCanvas canvas, Collection<SimpleCandidate> labelsInThisLayer, Collection<SimpleCandidate> labelsInAllLayers)
        {
            var valueItem = GetValueItem(fieldValue);
            var features = new[] { feature };
            if (valueItem == null)
            {
                if (_defaultStyle != null)
                {
                    _defaultStyle.Draw(features, canvas, labelsInThisLayer, labelsInAllLayers);
                }
                return;
            }
            if (valueItem.CustomStyles.Count == 0)
            {
                valueItem.DefaultAreaStyle.Draw(features, canvas, labelsInThisLayer, labelsInAllLayers);
                valueItem.DefaultLineStyle.Draw(features, canvas, labelsInThisLayer, labelsInAllLayers);
                valueItem.DefaultPointStyle.Draw(features, canvas, labelsInThisLayer, labelsInAllLayers);
            }
            else
            {
                foreach (var customstyle in valueItem.CustomStyles)
                {
                    customstyle.Draw(features, canvas, labelsInThisLayer, labelsInAllLayers);
                }
            }
        }

        /// <summary>
        /// Returns the first item, in ValueItems order, whose Value equals the text under an
        /// ordinal, case-ignoring comparison, so "pipe" matches "PIPE". It returns null when
        /// nothing matches.
        /// </summary>
        private ValueItem GetValueItem(string columnValue)
        {
            ValueItem item = null;
            foreach (var valueItem in ValueItems)
            {
                if (string.Compare(columnValue, valueItem.Value, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    item = valueItem;
                    break;
                }
            }
            return item;
        }
    }
}
