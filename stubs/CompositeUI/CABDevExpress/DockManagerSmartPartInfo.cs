// Stand-in for the CAB extensions for DevExpress (CABDevExpress.SmartPartInfos): how a dock-manager workspace shows a
// smart part.
namespace CABDevExpress.SmartPartInfos
{
    using System.Drawing;
    using DevExpress.XtraBars.Docking;
    using Microsoft.Practices.CompositeUI.SmartParts;

    /// <summary>Smart part information for a dock panel: its docking and, when floating, its size and place.</summary>
    public class DockManagerSmartPartInfo : SmartPartInfo
    {
        public DockingStyle Dock { get; set; }

        public Size FloatSize { get; set; }

        public Point FloatLocation { get; set; }
    }
}
