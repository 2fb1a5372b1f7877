// Stand-in for the Composite UI Application Block's WinForms workspaces: a plain Control that shows smart parts.
namespace Microsoft.Practices.CompositeUI.WinForms
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using Microsoft.Practices.CompositeUI.SmartParts;

    /// <summary>
    /// Shows each smart part (a Control) docked to fill it, the last one shown on top. Every Show activates the smart
    /// part and raises <see cref="SmartPartActivated"/>; <see cref="Control.Text"/> takes the title of the shown part.
    /// </summary>
    public class DeckWorkspace : Control, IWorkspace
    {
        private readonly List<Control> _smartParts = new List<Control>();

        public event EventHandler<WorkspaceEventArgs> SmartPartActivated;

        public void Show(object smartPart)
        {
            Show(smartPart, null);
        }

        /// <summary>Shows the smart part; without <paramref name="smartPartInfo"/> a provider is asked for a <see cref="SmartPartInfo"/>.</summary>
        public void Show(object smartPart, ISmartPartInfo smartPartInfo)
        {
            var control = (Control)smartPart;
            if (!_smartParts.Contains(control))
            {
                _smartParts.Add(control);
                control.Dock = DockStyle.Fill;
                Controls.Add(control);
            }

            var info = smartPartInfo ?? (smartPart as ISmartPartInfoProvider)?.GetSmartPartInfo(typeof(SmartPartInfo));
            if (info != null)
                Text = info.Title;
            Activate(control);
        }

        /// <summary>Removes the smart part; the one shown before it becomes active.</summary>
        public void Close(object smartPart)
        {
            var control = smartPart as Control;
            if (control == null || !_smartParts.Remove(control))
                return;
            Controls.Remove(control);
            if (_smartParts.Count > 0)
                Activate(_smartParts[_smartParts.Count - 1]);
        }

        private void Activate(Control control)
        {
            control.Visible = true;
            control.BringToFront();
            SmartPartActivated?.Invoke(this, new WorkspaceEventArgs(control));
        }
    }
}
