/*
 * Presenter for the selection-layers view, which runs inside a Composite UI work item. It sets how
 * the view's panel docks and floats, removes the view from the work item when it closes, and finds
 * the file behind a named layer. That lookup uses the ISymbologyDataAccessor service registered on
 * the WorkItem.
 */
namespace LANNOLOR.Welrilio.MapView.Views.MapUtility
{
    #region Using directive

    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;
    using LANNOLOR.Welrilio.Infrastructure.Interface;
    using LANNOLOR.Welrilio.ProjectNodeData.Interface;
    using LANNOLOR.Welrilio.Symbology.Interface;
    using LANNOLOR.Welrilio.Symbology.Interface.Services;
    using Microsoft.Practices.CompositeUI;
    using Microsoft.Practices.CompositeUI.Commands;
    using Microsoft.Practices.CompositeUI.SmartParts;
    using LANNOLOR.MapSuite.UserControls.Symbology.Data.Interface;
    using Microsoft.Practices.CompositeUI.Collections;
    using LANNOLOR.Welrilio.ProjectNodeData;
    using CABDevExpress.SmartPartInfos;
    using LANNOLOR.Welrilio.MapView.Properties;

    #endregion Using directive

    public class SelectionLayersPresenter : Presenter<ISelectionLayersView>
    {
        /// <summary>
        /// `as` gives null for any type other than DockManagerSmartPartInfo, so only that type gets
        /// settings and any other type returns null. The panel floats at 360x350 pixels, at screen
        /// point (100,100), titled with the localized caption.
        /// </summary>
        internal ISmartPartInfo GetSmartPartInfo(Type smartPartInfoType)
        {
            var info = Activator.CreateInstance(smartPartInfoType) as DockManagerSmartPartInfo;
            if (info != null)
            {
                info.Title = Resources.SelectLayersCaption;
                info.Dock = DevExpress.XtraBars.Docking.DockingStyle.Float;
                info.FloatSize = new Size(360, 350);
                info.FloatLocation = new Point(100, 100);
            }
            return info;
        }

        public override void OnCloseView()
        {
            // The smart part is looked up by the fixed key "SelectionLayersView" and removed from
            // the work item before CloseView runs.
            this.WorkItem.SmartParts.Remove(this.WorkItem.SmartParts.Get("SelectionLayersView"));
            this.CloseView();
        }

        /// <summary>
        /// Returns null in three cases: the accessor service is not registered, the name is not a
        /// key of GetAllBackNodeData, or the layer's category is not one of the four file-backed
        /// ones below. Every stored entry is cast to IProjectSymbologyData, and each case casts
        /// again to its own interface; a value that does not implement these throws
        /// InvalidCastException.
        /// </summary>
        public string GetCustomLayerFilePath(string layerName)
        {
            ISymbologyDataAccessor accessor = WorkItem.Services.Get<ISymbologyDataAccessor>();
            if (accessor == null)
                return null;

            Dictionary<string, IProjectData> layerDic = accessor.GetAllBackNodeData();
            if (layerDic.ContainsKey(layerName))
            {
                IProjectSymbologyData projectData = (IProjectSymbologyData)layerDic[layerName];
                // Each file-backed category keeps its path in the FileName of a different
                // interface, so each case casts to its own type before reading it.
                switch (projectData.LayerCatogary)
                {
                    case LayerCatogary.MzChartRaster:
                        IMzChartRasterSymbology mzchartrasterSymbology = (IMzChartRasterSymbology)projectData;
                        return mzchartrasterSymbology.FileName;
                    case LayerCatogary.ThinkGeoRasterProps:
                        IThinkGeoRasterProps thinkgeorasterSymbology = (IThinkGeoRasterProps)projectData;
                        return thinkgeorasterSymbology.FileName;
                    case LayerCatogary.Image:
                        IImageLayerSymbology imageSymbology = (IImageLayerSymbology)projectData;
                        return imageSymbology.FileName;
                    case LayerCatogary.FeatureFileLayer:
                        IFeatureFileLayerSymbology ffsymbology = (IFeatureFileLayerSymbology)projectData;
                        return ffsymbology.FileName;
                    default:
                        return null;
                }
            }
            else return null;
        }
    }
}
