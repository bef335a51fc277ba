/*
 * Adds a submenu to the Explorer context menu for every file type. Its items launch an external
 * editor with an "open" or "compare" command line, and the editor's executable path is read from
 * the registry under HKLM. CreateMenu decides which items to show from how many paths are
 * selected. The click handlers build quoted arguments and pass them to ExecuteMwEdit, which finds
 * the executable, starts it and shows a message box on failure. A static field remembers one file
 * picked for comparison across menu invocations. Texts come from Localizer, so Localizer.Init has
 * to run before any Current lookup, and CreateMenu calls it first.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using SharpShell.Attributes;
using SharpShell.SharpContextMenu;
using Microsoft.Win32;

namespace MwEditShellExt
{
    /// <summary>
    /// The ComVisible attribute and the AllFiles association register this class through SharpShell
    /// as a context-menu handler for any file.
    /// </summary>
    [ComVisible(true)]
    [COMServerAssociation(SharpShell.Attributes.AssociationType.AllFiles)]
    public class MwEdit : SharpContextMenu
    {
        /// <summary>
        /// Always true, so the submenu shows for every selection, and CreateMenu alone decides
        /// which items it holds.
        /// </summary>
        protected override bool CanShowMenu()
        {
            return true;
        }

        /// <summary>
        /// Static, so it outlives a single menu instance: a path picked with "select for
        /// comparison" stays here until another single file is picked. Null means nothing has been
        /// picked yet.
        /// </summary>
        private static string selectedFileCompare = null;


        protected override ContextMenuStrip CreateMenu()
        {
            // Must come before any Localizer.Current read, because Current stays null until Init
            // runs and the Text assignments below would then throw.
            Localizer.Init();

            var menu = new ContextMenuStrip();

            var mainmenu = new ToolStripMenuItem()
            {
                Text = "IXTADOR Edit",
                Image = MwEditShellExt.Properties.Resources.mwedit_low_16
            };

            var openWithMenuItem = new ToolStripMenuItem
            {
                Text = Localizer.Current.OpenWith,
            };
            openWithMenuItem.Click += OpenWith_Click;

            mainmenu.DropDownItems.Add(openWithMenuItem);

            if (SelectedItemPaths.Count() == 1)
            {
                var selectCompareMenuItem = new ToolStripMenuItem
                {
                    Text = Localizer.Current.SelectCompare
                };
                selectCompareMenuItem.Click += SelectToCompare_Click;

                mainmenu.DropDownItems.Add(selectCompareMenuItem);
            }

            // Shown only when a file was picked earlier, exactly one file is selected now, and its
            // path differs from the picked one. For example, after picking a.txt, right-clicking
            // b.txt shows the item but right-clicking a.txt again does not. The check is an
            // ordinal string comparison, so the same file under other casing still shows it.
            if (selectedFileCompare != null && SelectedItemPaths.Count() == 1 && selectedFileCompare != SelectedItemPaths.First())
            {

                var compareMenuItem = new ToolStripMenuItem
                {
                    Text = Localizer.Current.CompareTo
                };
                compareMenuItem.Click += CompareTo_Click;

                mainmenu.DropDownItems.Add(compareMenuItem);
            }

            // Two selected files are compared directly, with no prior pick. With three or more
            // selected, only the open item remains.
            if (SelectedItemPaths.Count() == 2)
            {
                var compareMenuItem = new ToolStripMenuItem
                {
                    Text = Localizer.Current.DirectCompare
                };
                compareMenuItem.Click += DirectCompare_Click;

                mainmenu.DropDownItems.Add(compareMenuItem);
            }

            menu.Items.Add(mainmenu);
            
            return menu;
        }

        private void DirectCompare_Click(object sender, EventArgs e)
        {
            if (SelectedItemPaths.Count() != 2)
            {
                return;
            }
            // Each path is wrapped in double quotes so a path with spaces stays one argument, e.g.
            // compare "C:\a b.txt" "C:\c.txt".
            ExecuteMwEdit($"compare \"{SelectedItemPaths.ElementAt(0)}\" \"{SelectedItemPaths.ElementAt(1)}\"");
        }

        private void CompareTo_Click(object sender, EventArgs e)
        {
            if (selectedFileCompare == null || SelectedItemPaths == null || SelectedItemPaths.Count() == 0)
            {
                return;
            }
            // The earlier pick goes first and the current file second. The pick is not cleared, so
            // later CompareTo clicks reuse it.
            ExecuteMwEdit($"compare \"{selectedFileCompare}\" \"{SelectedItemPaths.First()}\"");
        }

        private void SelectToCompare_Click(object sender, EventArgs e)
        {
            if (SelectedItemPaths.Count() == 0)
            {
                return;
            }

            // Replaces any earlier pick.
            selectedFileCompare = SelectedItemPaths.First();
        }

        private void OpenWith_Click(object sender, EventArgs e)
        {
            if (SelectedItemPaths == null || SelectedItemPaths.Count() == 0)
            {
                return;
            }

            

            // All selected paths, each quoted and separated by spaces; two paths give "C:\x.txt"
            // "C:\y.txt".
            string arguments = string.Join(" ", SelectedItemPaths.Select(s => $"\"{s}\""));

            if (string.IsNullOrEmpty(arguments))
            {
                MessageBox.Show(Localizer.Current.NoFileSelected, Localizer.Current.Error, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            ExecuteMwEdit("open "+arguments);
        }

        /// <summary>
        /// Subkey under HKEY_LOCAL_MACHINE whose "Path" value holds the executable's full path.
        /// </summary>
        private static string MwEditRegKey { get; } = @"SOFTWARE\IXTADOR Programmation SA\mwedit";

        private void ExecuteMwEdit(string args)
        {
            string mwEditPath = GetExePathFromRegistry(MwEditRegKey);

            // Checking that the file exists first means a stale registry entry shows the not-found
            // message instead of reaching Process.Start.
            if (string.IsNullOrEmpty(mwEditPath) || !File.Exists(mwEditPath))
            {
                MessageBox.Show(Localizer.Current.MWEditNotFound, Localizer.Current.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            try
            {
                // Any exception from Process.Start is caught and shown with its message, so it
                // does not escape into the Explorer process.
                System.Diagnostics.Process.Start(mwEditPath, args);
            }
            catch (Exception ex)
            {
                MessageBox.Show(Localizer.Current.FailedToOpenMWEdit + " : " + ex.Message, Localizer.Current.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        private string GetExePathFromRegistry(string keyPath)
        {
            // OpenSubKey returns null when the key is missing, and ?. turns that into a null
            // result. A value not stored as a string also gives null through "as". The using block
            // disposes the opened key.
            using (var key = Registry.LocalMachine.OpenSubKey(keyPath))
            {
                return key?.GetValue("Path") as string;
            }
        }
    }

    /// <summary>
    /// One set of user-visible strings per language. Callers use the properties directly, so every
    /// instance must set all of them.
    /// </summary>
    public class Translations
    {
        public string CompareTo { get; set; }
        public string Error { get; set; }
        public string FailedToOpenMWEdit { get; set; }
        public string MWEditNotFound { get; set; }
        public string NoFileSelected { get; set; }
        public string OpenWith { get; set; }
        public string SelectCompare { get; set; }

        public string DirectCompare { get; set; }
    }

    public static class Languages
    {
        /// <summary>
        /// The fallback set, picked by Init for "en" and for any language it does not list.
        /// </summary>
        public static readonly Translations English = new Translations
        {
            CompareTo = "Compare to...",
            Error = "Error",
            FailedToOpenMWEdit = "Failed to open IXTADOR Edit",
            MWEditNotFound = "IXTADOR Edit not found",
            NoFileSelected = "No file selected",
            OpenWith = "Open with IXTADOR Edit",
            SelectCompare = "Select for comparison",
            DirectCompare = "Compare"
        };

        public static readonly Translations French = new Translations
        {
            CompareTo = "Comparer à...",
            Error = "Erreur",
            FailedToOpenMWEdit = "Erreur lors de l'ouverture de IXTADOR Edit",
            MWEditNotFound = "Impossible de trouver IXTADOR Edit",
            NoFileSelected = "Aucun fichier sélectionné",
            OpenWith = "Ouvrir avec IXTADOR Edit",
            SelectCompare = "Sélectionner pour comparaison",
            DirectCompare = "Comparer"
        };

        public static readonly Translations German = new Translations
        {
            CompareTo = "Vergleichen mit...",
            Error = "Fehler",
            FailedToOpenMWEdit = "Fehler beim Öffnen von IXTADOR Edit",
            MWEditNotFound = "IXTADOR Edit nicht gefunden",
            NoFileSelected = "Keine Datei ausgewählt",
            OpenWith = "Öffnen mit IXTADOR Edit",
            SelectCompare = "Zum Vergleich auswählen",
            DirectCompare = "Vergleichen"
        };

        public static readonly Translations Italian = new Translations
        {
            CompareTo = "Confronta con...",
            Error = "Errore",
            FailedToOpenMWEdit = "Errore nell'apertura di IXTADOR Edit",
            MWEditNotFound = "IXTADOR Edit non trovato",
            NoFileSelected = "Nessun file selezionato",
            OpenWith = "Apri con IXTADOR Edit",
            SelectCompare = "Seleziona per confronto",
            DirectCompare = "Confronto"
        };
    }

    public static class Localizer
    {
        /// <summary>
        /// Null until Init runs, then replaced on each later Init call.
        /// </summary>
        public static Translations Current { get; private set; }

        public static void Init()
        {
            
            // Uses the UI culture's two-letter code, so for example "fr-CH" gives "fr" and selects
            // French.
            string lang = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToLower();

            switch (lang)
            {
                case "fr":
                    Current = Languages.French;
                    break;
                case "de":
                    Current = Languages.German;
                    break;
                case "it":
                    Current = Languages.Italian;
                    break;
                case "en":
                // Any other language, such as "es", falls back to English.
                default:
                    Current = Languages.English;
                    break;
            }
        }
    }
}
