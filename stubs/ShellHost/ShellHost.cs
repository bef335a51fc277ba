// Stand-in for Windows Explorer's part, which can't be had here: a window lists the files named on the
// command line; a right-click hands the selected ones to a new MwEdit and shows the menu it gives back.
using System;
using System.Linq;
using System.Windows.Forms;
using MwEditShellExt;

namespace ShellHost
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            var list = new ListBox { Dock = DockStyle.Fill, SelectionMode = SelectionMode.MultiExtended };
            list.Items.AddRange(args);
            list.MouseUp += (sender, e) =>
            {
                if (e.Button == MouseButtons.Right)
                {
                    new MwEdit().QueryContextMenu(list.SelectedItems.Cast<string>().ToList())?.Show(list, e.Location);
                }
            };

            var form = new Form { Text = "ShellHost" };
            form.Controls.Add(list);
            Application.Run(form);
        }
    }
}
