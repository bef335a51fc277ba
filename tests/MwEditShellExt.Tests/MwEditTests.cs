/*
 * Tests MwEdit's context menu by building it directly through QueryContextMenu and clicking its
 * entries, as the shell host does on a right-click. Each test gets a fresh temp directory with two
 * files, a registry value pointing at a helper program, and an MWEDIT_LOG path where that program
 * writes its verb and arguments one per line. The constructor resets MwEdit's static comparison
 * selection so that no test inherits another's. Tests that start the program poll the log, because
 * the program runs in its own process.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;
using Timer = System.Windows.Forms.Timer;

namespace MwEditShellExt.Tests
{
    // One class, so that xunit runs these one at a time: MwEdit's file selected for comparison,
    // the registry and MWEDIT_LOG belong to the process.
    public class MwEditTests : IDisposable
    {
        private const string MwEditRegKey = @"SOFTWARE\IXTADOR Programmation SA\mwedit";
        /// <summary>
        /// xunit builds a new instance for each test, so each test gets its own random directory
        /// and log.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly string log;
        private readonly string a;
        private readonly string b;

        /// <summary>
        /// A static constructor runs once, before the first instance, so every registry call below
        /// goes to this throwaway location.
        /// </summary>
        static MwEditTests()
        {
            // Mono keeps the registry in files: keep the tests' own apart from the machine's.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
        }

        public MwEditTests()
        {
            log = Path.Combine(dir, "log");
            a = Path.Combine(dir, "a.txt");
            // The space in this name lets the tests check that a path with a space reaches the
            // program as one argument, not two.
            b = Path.Combine(dir, "b c.txt");
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("MWEDIT_LOG", log);
            Registry.LocalMachine.CreateSubKey(MwEditRegKey).SetValue("Path", Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/mwedit")));
            // The field is static, so a selection made by an earlier test would otherwise change
            // which entries are offered.
            typeof(MwEdit).GetField("selectedFileCompare", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // Pins the culture so the menu texts match the English strings in the tests.
            CultureInfo.CurrentUICulture = new CultureInfo("en-US");
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private static ToolStripItem[] Menu(params string[] paths)
        {
            var menu = new MwEdit().QueryContextMenu(paths);
            // The entries sit in the dropdown of the menu's first item.
            return ((ToolStripMenuItem)menu.Items[0]).DropDownItems.Cast<ToolStripItem>().ToArray();
        }

        private static string[] Texts(params string[] paths)
        {
            return Menu(paths).Select(item => item.Text).ToArray();
        }

        private static void Click(string text, params string[] paths)
        {
            // Single throws if the text is missing or appears twice, which fails the test.
            Menu(paths).Single(item => item.Text == text).PerformClick();
        }

        // The stand-in for IXTADOR Edit starts apart: wait for its note.
        private string[] Noted(int lines)
        {
            // Waits at most 100 × 100 ms = 10 s, then returns whatever is there, so a slow start
            // fails on the assertion.
            for (var i = 0; i < 100 && (!File.Exists(log) || File.ReadAllLines(log).Length < lines); i++)
            {
                Thread.Sleep(100);
            }
            return File.ReadAllLines(log);
        }

        [Fact]
        public void MenuOffersWhatTheSelectionAllows()
        {
            Assert.Equal(new[] { "Open with IXTADOR Edit", "Select for comparison" }, Texts(a));
            Assert.Equal(new[] { "Open with IXTADOR Edit", "Compare" }, Texts(a, b));
            Click("Select for comparison", a);
            // The file already selected is not offered "Compare to..." against itself.
            Assert.Equal(new[] { "Open with IXTADOR Edit", "Select for comparison" }, Texts(a));
            Assert.Equal(new[] { "Open with IXTADOR Edit", "Select for comparison", "Compare to..." }, Texts(b));
        }

        [Fact]
        public void OpenHandsEachPathAsOneArgument()
        {
            Click("Open with IXTADOR Edit", a, b);
            Assert.Equal(new[] { "open", a, b }, Noted(3));
        }

        [Fact]
        public void CompareToComparesTheFileSelectedBefore()
        {
            Click("Select for comparison", a);
            Click("Compare to...", b);
            Assert.Equal(new[] { "compare", a, b }, Noted(3));
        }

        [Fact]
        public void CompareComparesTheTwoSelectedFiles()
        {
            Click("Compare", a, b);
            Assert.Equal(new[] { "compare", a, b }, Noted(3));
        }

        [Fact]
        public void MenuReadsFrenchUnderAFrenchUICulture()
        {
            CultureInfo.CurrentUICulture = new CultureInfo("fr-FR");
            Assert.Equal(new[] { "Ouvrir avec IXTADOR Edit", "Comparer" }, Texts(a, b));
        }

        [Fact]
        public void WithoutTheRegistryValueAClickShowsAnErrorAndStartsNothing()
        {
            Registry.LocalMachine.DeleteSubKey(MwEditRegKey);
            string caption = null;
            // The error dialog blocks Click, so this UI-thread timer, which ticks while the dialog
            // runs, records the caption of the first open form and closes it.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                var box = Application.OpenForms.Cast<Form>().FirstOrDefault();
                if (box != null)
                {
                    caption = box.Text;
                    box.Close();
                }
            };
            timer.Start();
            Click("Open with IXTADOR Edit", a);
            timer.Stop();
            // Gives any wrongly started program time to write its log before absence is asserted.
            Thread.Sleep(500);
            Assert.Equal("Error", caption);
            Assert.False(File.Exists(log));
        }
    }
}
