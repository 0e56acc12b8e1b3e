// Stand-in for the SharpShell library, which no registry here serves: only the members that
// XGDShell.cs uses, and one host method through which a program does Explorer's part.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace SharpShell.Attributes
{
    public enum AssociationType
    {
        AllFiles
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class COMServerAssociationAttribute : Attribute
    {
        public COMServerAssociationAttribute(AssociationType Type)
        {
            this.Type = Type;
        }

        public AssociationType Type { get; private set; }
    }
}

namespace SharpShell.SharpContextMenu
{
    public abstract class SharpContextMenu
    {
        public IEnumerable<string> SelectedItemPaths { get; private set; }

        protected abstract bool CanShowMenu();

        protected abstract ContextMenuStrip CreateMenu();

        /// <summary>
        /// Explorer's part: keeps the selection and asks for the menu, or gives null when the
        /// extension declines.
        /// </summary>
        public ContextMenuStrip ShowMenuFor(IEnumerable<string> Paths)
        {
            SelectedItemPaths = new List<string>(Paths);
            return CanShowMenu() ? CreateMenu() : null;
        }
    }
}
