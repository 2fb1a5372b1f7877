// Stand-in for DevExpress.XtraBars.Docking: where a docked panel goes (a smart part info names it).
namespace DevExpress.XtraBars.Docking
{
    public enum DockingStyle { Float, Top, Bottom, Left, Right, Fill }
}
