// Stand-in for the Composite UI Application Block (Microsoft.Practices.CompositeUI.SmartParts): smart parts, the
// information they give a workspace, and the workspace contract.
namespace Microsoft.Practices.CompositeUI.SmartParts
{
    using System;

    /// <summary>Marks a class as a smart part (a view shown in workspaces).</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SmartPartAttribute : Attribute
    {
    }

    /// <summary>What a workspace needs to know to show a smart part.</summary>
    public interface ISmartPartInfo
    {
        string Title { get; set; }

        string Description { get; set; }
    }

    /// <summary>The plain smart part information that <see cref="WinForms.DeckWorkspace"/> asks for.</summary>
    public class SmartPartInfo : ISmartPartInfo
    {
        public string Title { get; set; }

        public string Description { get; set; }
    }

    /// <summary>A smart part that makes its own information, of the type a workspace asks for.</summary>
    public interface ISmartPartInfoProvider
    {
        ISmartPartInfo GetSmartPartInfo(Type smartPartInfoType);
    }

    /// <summary>A place in the shell that shows smart parts.</summary>
    public interface IWorkspace
    {
        event EventHandler<WorkspaceEventArgs> SmartPartActivated;

        void Show(object smartPart);

        void Show(object smartPart, ISmartPartInfo smartPartInfo);

        /// <summary>Removes the smart part from the workspace; one the workspace does not show is ignored.</summary>
        void Close(object smartPart);
    }

    public class WorkspaceEventArgs : EventArgs
    {
        public WorkspaceEventArgs(object smartPart)
        {
            SmartPart = smartPart;
        }

        public object SmartPart { get; }
    }
}
