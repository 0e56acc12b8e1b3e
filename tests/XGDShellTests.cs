/*
 * Tests XGDShell from outside, as a host would: each test writes config/settings.ini (and
 * sometimes a language file) beside XGDShell.dll, builds the menu for a selection, then reads the
 * top entry's drop-down. Clicks go through Click, which uses a timer to answer the windows an
 * entry opens and then reads launched.log, where each started tool appends one line. The
 * constructor runs before each test and Dispose after it, so every test starts from "auto" with
 * all entries on.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace XGDShell.Tests
{
    /// <summary>
    /// Drives XGDShell as a host does, through the SharpShell stand-in's ShowMenuFor, with the
    /// settings and language files that each test writes beside XGDShell.dll.
    /// </summary>
    public class XGDShellTests : IDisposable
    {
        #region Variaveis
        /// <summary>
        /// CodeBase is a URI, so LocalPath turns it into a file path; config, langs, the tools and
        /// the log are all looked up in this folder.
        /// </summary>
        private static readonly string AppPath = Path.GetDirectoryName(new Uri(typeof(global::XGDShell.XGDShell).Assembly.CodeBase).LocalPath);
        /// <summary>
        /// The tools append to launched.log in their working directory, so the tests find lines
        /// here only if the tools run in AppPath.
        /// </summary>
        private static readonly string Log = Path.Combine(AppPath, "launched.log");
        /// <summary>
        /// The space in the name checks quoting: the tools print each argument in brackets, so
        /// "[--iso-file=...my halo.iso]" proves the path arrived as one argument.
        /// </summary>
        private static readonly string Halo = Path.Combine(Path.GetTempPath(), "my halo.iso");
        private static readonly string Other = Path.Combine(Path.GetTempPath(), "other.iso");
        private static readonly string Readme = Path.Combine(Path.GetTempPath(), "readme.txt");
        private const string AllEntries = "Extract=1\nExtractTo=1\nExtractToFTP=1\nAddList=1\nGOD=1\nExplore=1\nSettings=1\nUpdates=1\nAbout=1\n";

        /// <summary>
        /// xUnit builds a new instance for each test, so this keeps the culture from before that
        /// test, and Dispose restores it.
        /// </summary>
        private readonly CultureInfo OriginalCulture = Thread.CurrentThread.CurrentCulture;
        private readonly List<string> Answered = new List<string>();
        #endregion

        public XGDShellTests()
        {
            WriteSettings("auto", AllEntries);
        }

        public void Dispose()
        {
            Thread.CurrentThread.CurrentCulture = OriginalCulture;
            File.Delete(Path.Combine(AppPath, "langs", "pt-BR.ini"));
        }

        #region Menu
        [Fact]
        public void IsoGetsOneEntryWithSubmenuOtherFilesNone()
        {
            // The first path is an image with an upper-case extension and the second is not, yet
            // one menu appears; with the order swapped at the end, none does.
            ContextMenuStrip Menu = MenuFor(Path.ChangeExtension(Halo, "ISO"), Readme);
            ToolStripMenuItem Main = (ToolStripMenuItem)Menu.Items.Cast<ToolStripItem>().Single();

            Assert.Equal("Gx-XGD", Main.Text);
            Assert.NotNull(Main.Image);
            Assert.Equal(new[] { "Extract here", "Extract to...", "Extract to FTP", "Add to list", "Convert to GOD", "Explore", "-", "Settings", "Updates", "About" }, Entries(Menu));
            Assert.Null(MenuFor(Readme, Halo));
        }

        [Fact]
        public void OnlyExactOneShowsAnEntry()
        {
            // Only the exact value "1" enables an entry: " 1", "true", "0" and an empty value all
            // hide theirs, while the separator stays.
            WriteSettings("auto", "Extract=1\nExtractTo=0\nExtractToFTP= 1\nAddList=true\nGOD=1\nExplore=\nSettings=1\nUpdates=0\nAbout=1\n");

            Assert.Equal(new[] { "Extract here", "Convert to GOD", "-", "Settings", "About" }, Entries(MenuFor(Halo)));
        }

        [Fact]
        public void LabelsComeFromTheLanguageFileElseEnglish()
        {
            // Every label in the English file gains the prefix "pt-BR ", so a label that shows the
            // prefix came from this file.
            File.WriteAllText(Path.Combine(AppPath, "langs", "pt-BR.ini"), File.ReadAllText(Path.Combine(AppPath, "langs", "en-US.ini")).Replace("=", "=pt-BR "));

            WriteSettings("pt-BR", AllEntries);
            Assert.Equal("pt-BR Extract here", Entries(MenuFor(Halo))[0]);

            WriteSettings("auto", AllEntries);
            // With Lang=auto, the thread's culture picks the file; fr-FR has no file and falls
            // back to English.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("pt-BR");
            Assert.Equal("pt-BR Extract here", Entries(MenuFor(Halo))[0]);

            WriteSettings("fr-FR", AllEntries);
            Assert.Equal("Extract here", Entries(MenuFor(Halo))[0]);
        }
        #endregion

        #region Operações
        [Fact]
        public void ExtractHereStartsOnePerImageNextToIt()
        {
            // readme.txt is skipped; the two tools may write in either order, so the lines are
            // sorted before comparing.
            Assert.Equal(new[] { Extract(Halo), Extract(Other) }, Click("Extract here", 2, null, Halo, Readme, Other).OrderBy(Line => Line));
        }

        [Theory]
        [InlineData("Extract to...", "XGDExtract.exe [--iso-file={0}] [--out-dir={1}] [--force]")]
        [InlineData("Convert to GOD", "god.exe [--iso-file={0}] [--out-dir={1}]")]
        public void FolderDialogNamesTheFileAndOkStartsTheTool(string Label, string Expected)
        {
            // Accepting the top tree node gives the Desktop path as --out-dir, and the recorded
            // window text names the chosen file.
            Assert.Equal(new[] { String.Format(Expected, Halo, Environment.GetFolderPath(Environment.SpecialFolder.Desktop)) }, Click(Label, 1, ChooseTopFolder, Halo));
            Assert.Contains("my halo.iso", Answered.Single());

            // Cancel starts nothing, so Click waits its full two seconds and finds no line.
            Assert.Empty(Click(Label, 0, Form => Form.CancelButton.PerformClick(), Halo));
        }

        [Theory]
        [InlineData("Extract to FTP", "XGDExtract.exe [--iso-file={0}] [--out-dir=FTP] [--force]")]
        [InlineData("Add to list", "AddList.exe [{0}]")]
        [InlineData("Explore", "Explore.exe [{0}]")]
        [InlineData("Settings", "Settings.exe")]
        [InlineData("Updates", "Updates.exe")]
        [InlineData("About", "About.exe")]
        public void EntryStartsItsTool(string Label, string Expected)
        {
            Assert.Equal(new[] { String.Format(Expected, Halo) }, Click(Label, 1, null, Halo));
        }

        [Fact]
        public void MissingToolIsReportedAndExtractHereGoesOn()
        {
            string Tool = Path.Combine(AppPath, "XGDExtract.exe");
            // The move is undone in finally so later tests still find the tool.
            File.Move(Tool, Tool + ".away");
            try
            {
                Assert.Empty(Click("Extract here", 0, null, Halo, Other));
                // One error window for each image shows that a failed start does not stop the next
                // image.
                Assert.Equal(2, Answered.Count(Text => Text.StartsWith("error ")));
            }
            finally
            {
                File.Move(Tool + ".away", Tool);
            }
        }
        #endregion

        #region Comum
        private static void WriteSettings(string Lang, string Debug)
        {
            // Lines end in "\n" alone; File.ReadAllLines still splits them.
            File.WriteAllText(Path.Combine(AppPath, "config", "settings.ini"), "[XGDShell]\nLang=" + Lang + "\n\n[Debug]\n" + Debug);
        }

        private static ContextMenuStrip MenuFor(params string[] Paths)
        {
            return new global::XGDShell.XGDShell().ShowMenuFor(Paths);
        }

        private static List<string> Entries(ContextMenuStrip Menu)
        {
            // Separators come back as "-", so a test can check where they fall.
            return ((ToolStripMenuItem)Menu.Items[0]).DropDownItems.Cast<ToolStripItem>().Select(Item => Item is ToolStripSeparator ? "-" : Item.Text).ToList();
        }

        private static string Extract(string Image)
        {
            // The output folder is the image path with its extension removed, e.g. ".../my
            // halo.iso" gives ".../my halo".
            return "XGDExtract.exe [--iso-file=" + Image + "] [--out-dir=" + Path.ChangeExtension(Image, null) + "]";
        }

        private static void ChooseTopFolder(Form Dialog)
        {
            TreeView Tree = Dialog.Controls.OfType<TreeView>().Single();
            Tree.SelectedNode = Tree.Nodes[0];
            Dialog.AcceptButton.PerformClick();
        }

        /// <summary>
        /// Clicks the entry, answering each window it opens with Reply (else closing it), and gives
        /// the lines that the started tools write, waiting for Lines of them, or two seconds where
        /// none is due.
        /// </summary>
        private string[] Click(string Label, int Lines, Action<Form> Reply, params string[] Paths)
        {
            ContextMenuStrip Menu = MenuFor(Paths);
            // The log is cleared after the menu is built and before the click, so only lines from
            // this click are counted.
            File.Delete(Log);
            // Ticks arrive through the message loop, so they can answer only a window that pumps
            // messages while the click handler is still running.
            System.Windows.Forms.Timer Answer = new System.Windows.Forms.Timer { Interval = 300 };
            Answer.Tick += (sender, e) =>
            {
                // The last visible open form is the one opened most recently.
                Form Open = Application.OpenForms.Cast<Form>().LastOrDefault(Window => Window.Visible);
                if (Open != null){
                    // The title and control texts are kept so tests can check what the window
                    // said.
                    Answered.Add(Open.Text + " " + String.Join(" ", Open.Controls.Cast<Control>().Select(Control => Control.Text)));
                    (Reply ?? (Window => Window.Close()))(Open);
                }
            };

            Answer.Start();
            ((ToolStripMenuItem)Menu.Items[0]).DropDownItems.Cast<ToolStripItem>().Single(Item => Item.Text == Label).PerformClick();
            Answer.Stop();

            DateTime Until = DateTime.Now.AddSeconds(Lines == 0 ? 2 : 20);
            // Math.Max makes a zero-line call wait for a first line too: it normally runs the full
            // two seconds, and any line that shows up early fails the Empty assertion.
            while (DateTime.Now < Until && Launched().Length < Math.Max(Lines, 1))
            {
                Thread.Sleep(100);
            }
            return Launched();
        }

        private static string[] Launched()
        {
            string Text = File.Exists(Log) ? File.ReadAllText(Log) : "";
            // Text is cut after the last '\n', so a line that a tool is still writing is not
            // counted: "a\nb" yields only "a".
            return Text.Substring(0, Text.LastIndexOf('\n') + 1).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }
        #endregion
    }
}
