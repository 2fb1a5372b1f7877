/*
 * Reverses the direction of every selected link inside one transaction, swapping its from- and
 * to-node ids and storing its geometry reversed. OnClicked runs this on the msm_Link entry of the
 * selection and then refreshes the controls' state. The tool is enabled only while links are
 * selected and the base check passes, and it belongs to the HDTran model.
 */
using System;
using System.Collections.Generic;
using LANNOLOR.Welrilio.DataModule.Interface.DataType;
using LANNOLOR.Welrilio.DataModule.Interface.Services;
using static LANNOLOR.Welrilio.MapView.Views.MapTools.MapToolSelectorBase;

namespace LANNOLOR.Welrilio.MapView.Views.MapTools
{
    internal class MapToolFlipLinkSelection : MapToolSelectionRelatedBase
    {
        public override MapToolType ToolType
        {
            get { return MapToolType.FlipLinkSelection; }
        }

        protected override MUModelOption[] BelongingModels
        {
            get { return new[] { MUModelOption.HDTran }; }
        }

        protected override void OnClicked()
        {
            if (SelectionMuids.ContainsKey("msm_Link"))
            {
                UpdateDataBase(SelectionMuids["msm_Link"]);
                UpdateControlsStatus();
            }
        }

        protected override bool IsEnable()
        {
            return SelectionMuids.ContainsKey("msm_Link") && base.IsEnable();
        }

        protected override ICommand UpdateDataBase(object shape)
        {
            // The shape argument must be the set of selected link ids; any other type throws.
            var linkMuids = shape as HashSet<string>;
            if (linkMuids == null)
            {
                throw new ArgumentNullException("linkMuids");
            }
            MapPresenter.DataTables.BeginTransaction();
            foreach (var linkMuid in linkMuids)
            {
                var linkTable = (IMUGeomTable)MapPresenter.DataTables["msm_Link"];

                // Both end ids are read before either is written, so the swap uses the original
                // values: a link from N1 to N2 becomes a link from N2 to N1.
                var fromNodeId = linkTable.GetString(linkMuid, "_FromNodeID");
                var toNodeId = linkTable.GetString(linkMuid, "_ToNodeID");
                var geom = linkTable.GetGeometry(linkMuid);
                geom.Reverse();
                if (!string.IsNullOrEmpty(linkMuid))
                {
                    linkTable.SetValueByCommand(linkMuid, "_FromNodeID", toNodeId, null, true, true, null);
                    linkTable.SetValueByCommand(linkMuid, "_ToNodeID", fromNodeId, null, true, true, null);
                    linkTable.UpdateGeomByCommand(linkMuid, geom, null, true, true);
                }
            }
            // The returned command covers every link changed in the loop.
            return MapPresenter.DataTables.EndTransaction();
        }
    }
}
