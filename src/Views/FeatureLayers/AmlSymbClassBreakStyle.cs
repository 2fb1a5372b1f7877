/*
 * Colours map features by class breaks on a numeric field that is read from the model table by
 * MUID rather than from the features' own columns. DrawCore builds a MUID filter from the features
 * being drawn and ANDs in the optional query expression. It fetches the field for all features in
 * one query and writes each value as text into the feature under the field name. It then hands the
 * features to the base class-break drawing. Features without a value get a sentinel at the bottom
 * of the numeric range, only Double and Int32 fields are handled, and the per-instance stopwatch
 * times the lookup for a verbose log entry.
 */
using LANNOLOR.Welrilio.DataModule.Interface.Services;
using LANNOLOR.Welrilio.Infrastructure.Interface;
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Linq;
using ThinkGeo.MapSuite.Core;
using TraceEventType = System.Diagnostics.TraceEventType;


namespace LANNOLOR.Welrilio.MapView.Views.FeatureLayers
{
    internal class AmlSymbClassBreakStyle : ClassBreakStyle
    {
        public ILogService LogService { get; set; }
        
        public IMUTable MsmTable { get; set; }

        public string SymbologyField { get; set; }

        public string SymbologyQueryExp { get; set; }

        private readonly Stopwatch _stopwatch = new Stopwatch();

        /// <summary>
        /// Returns an empty string for null or empty input, which DrawCore treats as nothing to
        /// draw; otherwise the table builds a filter over every feature Id on the MUID column.
        /// </summary>
        private string CreateWhereInMuids(IEnumerable<Feature> features)
        {
            if (features == null || !features.Any())
            {
                return string.Empty;
            }

            var muidList = features.Select(feature => feature.Id).ToList();

            return MsmTable.BuildWhereInContent("MUID", muidList, false);
        }

        protected override void DrawCore(IEnumerable<Feature> features, GeoCanvas canvas, Collection<SimpleCandidate> labelsInThisLayer, Collection<SimpleCandidate> labelsInAllLayers)
        {
            _stopwatch.Restart();

            string whereInMuids = CreateWhereInMuids(features);
            if (string.IsNullOrEmpty(whereInMuids))
            {
                return;
            }

            // The optional expression is parenthesised before being ANDed, so an expression such
            // as "A=1 OR B=2" narrows the MUID filter instead of widening it.
            string whereInMupuids = whereInMuids;
            if (!string.IsNullOrEmpty(SymbologyQueryExp))
            {
                whereInMupuids = whereInMupuids + " AND (" + SymbologyQueryExp + ")";
            }

            // With no class breaks the method returns before any query runs, and nothing is drawn.
            if (ClassBreaks.Count == 0)
            {
                return;
            }

            // An unknown field is logged as an error and the features are not drawn.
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
                    var doubleDict = MsmTable.GetMuidDoubleFieldsWhereOrder(SymbologyField, whereInMupuids, null, true);
                    foreach (var feature in features)
                    {
                        double? doubleValue;
                        if (doubleDict.TryGetValue(feature.Id, out doubleValue) && doubleValue != null)
                        {
                            // The value is stored as text under SymbologyField in the feature's
                            // own column values, replacing whatever the feature carried there.
                            feature.ColumnValues[SymbologyField] = string.Format(CultureInfo.CurrentCulture, "{0}", doubleValue);
                        }
                        else
                        {
                            // A feature with no row under the filter, or with a null value, gets
                            // the lowest double; the "R" format keeps Double.MinValue exact if the
                            // text is parsed back.
                            feature.ColumnValues[SymbologyField] = string.Format(CultureInfo.CurrentCulture, "{0:R}", Double.MinValue);
                        }
                    }
                    break;
                case System.Data.DbType.Int32:
                    var intDict = MsmTable.GetMuidIntFieldsWhereOrder(SymbologyField, whereInMupuids, null, true);
                    foreach (var feature in features)
                    {
                        int? intValue;
                        if (intDict.TryGetValue(feature.Id, out intValue) && intValue != null)
                        {
                            feature.ColumnValues[SymbologyField] = string.Format(CultureInfo.CurrentCulture, "{0}", intValue);
                        }
                        else
                        {
                            // -Int32.MaxValue is -2147483647, one above Int32.MinValue, and marks
                            // missing rows and nulls just as the double case does.
                            feature.ColumnValues[SymbologyField] = string.Format(CultureInfo.CurrentCulture, "{0}", -Int32.MaxValue);
                        }
                    }
                    break;
                default:
                    throw new ArgumentException("The symbology field is invalid.");
            }

            // The elapsed time covers filter building, the query and the value writing, but not
            // the base drawing that follows.
            _stopwatch.Stop();
            if (LogService != null)
            {
                LogService.AddToView(string.Format("Class break style overhead time: {0:#.##}", _stopwatch.Elapsed.TotalMilliseconds), TraceEventType.Verbose);
            }

            base.DrawCore(features, canvas, labelsInThisLayer, labelsInAllLayers);
        }

    }
}
