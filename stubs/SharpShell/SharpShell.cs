// Stand-in for SharpShell, which no registry here serves: only the members MwEdit uses, and
// QueryContextMenu, by which the shell (here stubs/ShellHost) hands over the selected paths and asks for the menu.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace SharpShell.Attributes
{
    public enum AssociationType
    {
        AllFiles
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class COMServerAssociationAttribute : Attribute
    {
        /// <summary>
        /// Ignores the association type, which real SharpShell keeps for registration.
        /// </summary>
        public COMServerAssociationAttribute(AssociationType associationType)
        {
        }
    }
}

namespace SharpShell.SharpContextMenu
{
    public abstract class SharpContextMenu
    {
        protected IEnumerable<string> SelectedItemPaths { get; private set; }

        protected abstract bool CanShowMenu();

        protected abstract ContextMenuStrip CreateMenu();

        public ContextMenuStrip QueryContextMenu(IEnumerable<string> selectedItemPaths)
        {
            SelectedItemPaths = selectedItemPaths;
            return CanShowMenu() ? CreateMenu() : null;
        }
    }
}
