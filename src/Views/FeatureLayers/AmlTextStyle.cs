/*
 * Labels map features with a field read from the model table by MUID instead of from the features'
 * own columns. The constructor sets the label placement and lets repeated and overlapping labels
 * through. DrawCore builds a quoted MUID IN list, appends the optional label expression and
 * fetches the field for all features in one query. It writes the text for each feature under the
 * key "LabelFieldColumn" and then lets the base text style draw. Double, Int32 and String fields
 * are handled, Int32 domain fields show the domain entry rather than the number, and the lookup
 * time is logged at verbose level.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text;
using LANNOLOR.Welrilio.DataModule.Interface.Services;
using LANNOLOR.Welrilio.Infrastructure.Interface;
using ThinkGeo.MapSuite.Core;
using TraceEventType = System.Diagnostics.TraceEventType;

namespace LANNOLOR.Welrilio.MapView.Views.FeatureLayers
{
    internal class AmlTextStyle : TextStyle
    {
        public ILogService LogService { get; set; }
        
        public IMUTable MsmTable { get; set; }

        public string LabelField { get; set; }

        public string LabelQueryExp { get; set; }

        private readonly Stopwatch _stopwatch = new Stopwatch();

        public AmlTextStyle(string textColumnName, GeoFont textFont, GeoSolidBrush textSolidBrush)
            : base(textColumnName, textFont, textSolidBrush)
        {
            // Labels go to the upper right of points, and every label is kept even when it repeats
            // or overlaps another; GridSize is set to 10.
            PointPlacement = PointPlacement.UpperRight;
            DuplicateRule = LabelDuplicateRule.UnlimitedDuplicateLabels;
            OverlappingRule = LabelOverlappingRule.AllowOverlapping;
            GridSize = 10;
        }

        /// <summary>
        /// Builds "MUID IN (...)" with each Id in single quotes and inner quotes doubled: for Ids
        /// A1 and O'B the result is MUID IN ('A1','O''B'). A null Id becomes '', and null or empty
        /// input yields an empty string.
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
            // Drops the comma after the last Id; the empty check above guarantees at least one Id
            // was appended.
            sb.Remove(sb.Length - 1, 1);

            return string.Format("{0} IN ({1})", "MUID", sb);
        }

        protected override void DrawCore(IEnumerable<Feature> features, GeoCanvas canvas, Collection<SimpleCandidate> labelsInThisLayer, Collection<SimpleCandidate> labelsInAllLayers)
        {
            _stopwatch.Restart();
            string whereInMuids = CreateWhereInMuids(features);
            string whereInMupuids = whereInMuids;
            if (!string.IsNullOrEmpty(LabelQueryExp))
            {
                whereInMupuids += LabelQueryExp;
            }
            // An unknown field is logged as an error and the method returns without drawing any
            // labels.
            var columnIndex = MsmTable.Columns.GetIndex(LabelField);
            if (columnIndex == -1)
            {
                LogService.AddToView(string.Format("The layer text style field '{0}' is invalid.", LabelField), TraceEventType.Error);
                return;
            }

            var columnDbType = MsmTable.Columns[LabelField].DbType;
            switch (columnDbType)
            {
                case DbType.Double:
                    var doubleDict = MsmTable.GetMuidDoubleFieldsWhereOrder(LabelField, whereInMupuids, null, true);
                    foreach (var feature in features)
                    {
                        double? doubleValue;
                        if (doubleDict.TryGetValue(feature.Id, out doubleValue) && doubleValue != null)
                        {
                            // "0.####" keeps at most four decimals and drops trailing zeros, so
                            // 3.14159 gives "3.1416" and 2.0 gives "2". With no provider given,
                            // the current culture picks the decimal separator.
                            feature.ColumnValues["LabelFieldColumn"] = string.Format("{0:0.####}", doubleValue);
                        }
                        else
                        {
                            // Missing rows and null values still set the key, but to an empty
                            // label.
                            feature.ColumnValues["LabelFieldColumn"] = String.Empty;
                        }
                    }
                    break;
                case DbType.Int32:
                    var intDict = MsmTable.GetMuidIntFieldsWhereOrder(LabelField, whereInMupuids, null, true);
                    foreach (var feature in features)
                    {
                        int? intValue;
                        if (intDict.TryGetValue(feature.Id, out intValue) && intValue != null)
                        {
                            // For a domain field the integer is replaced by its domain entry as
                            // label text. The domain is fetched again for every such feature.
                            if (MsmTable.Columns[LabelField].IsDomain)
                            {
                                var domain = MsmTable.DataTables.GetDomain(MsmTable.TableName, LabelField, null);
                                feature.ColumnValues["LabelFieldColumn"] = domain[intValue.Value];
                            }
                            else
                            {
                                feature.ColumnValues["LabelFieldColumn"] = string.Format("{0}", intValue);
                            }
                        }
                        else
                        {
                            feature.ColumnValues["LabelFieldColumn"] = String.Empty;
                        }
                    }
                    break;
                case DbType.String:
                    var strDict = MsmTable.GetMuidStringFieldsWhereOrder(LabelField, whereInMupuids, null, true);
                    foreach (var feature in features)
                    {
                        string strValue;
                        // Features with no row keep whatever was already under the key, unlike the
                        // numeric cases, which set an empty string. A null string from the table
                        // is stored as it is.
                        if (strDict.TryGetValue(feature.Id, out strValue))
                        {
                            feature.ColumnValues["LabelFieldColumn"] = strValue;
                        }
                    }
                    // Other column types set no label text, and the base style still draws.
                    break;
            }


            // The logged time covers the query and label writing only, not the base drawing below.
            _stopwatch.Stop();
            if (LogService != null)
            {
                LogService.AddToView(string.Format("Aml Text style overhead time: {0:#.##}", _stopwatch.Elapsed.TotalMilliseconds), TraceEventType.Verbose);
            }

            base.DrawCore(features, canvas, labelsInThisLayer, labelsInAllLayers);
        }
    }
}
