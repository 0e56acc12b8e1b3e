using System;
using System.Windows.Forms;

namespace ShellHost
{
    /// <summary>
    /// Does Explorer's part: the paths on the command line are the selection, and a right-click in
    /// the window shows the menu that XGDShell gives for it.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] Args)
        {
            Form Window = new Form { Text = "ShellHost: " + String.Join(" ", Args) };
            global::XGDShell.XGDShell Extension = new global::XGDShell.XGDShell();

            Window.MouseUp += (sender, e) =>
            {
                ContextMenuStrip Menu = e.Button == MouseButtons.Right ? Extension.ShowMenuFor(Args) : null;
                if (Menu != null){
                    Menu.Show(Window, e.Location);
                }
            };

            Application.Run(Window);
        }
    }
}
