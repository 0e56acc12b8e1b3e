/*
 * Adds an Explorer context-menu entry for disc images, built on SharpShell and registered for all
 * files. When the shell asks for a menu, the first selected path is checked for an iso ending. On
 * a match, the assembly folder, the settings and the language strings are loaded in that order,
 * and a submenu is built whose items are switched on by the Debug section of settings.ini. Each
 * click handler turns the selection into command-line arguments and hands them to Execute, which
 * starts a helper executable from the assembly folder with elevation and does not wait for it.
 * Menu items, the folder path and the loaded dictionaries are kept in fields shared by the build
 * step and the handlers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using user;

using SharpShell.Attributes;
using SharpShell.SharpContextMenu;
using XGDShell.Properties;

namespace XGDShell
{
    [ComVisible(true)]
    [COMServerAssociation(AssociationType.AllFiles)]
    public class XGDShell : SharpContextMenu
    {
        #region Variaveis
        /// <summary>
        /// Folder of this assembly, set by InitPath; the helper executables, config\settings.ini
        /// and the langs folder are all found under it.
        /// </summary>
        private string AppPath;

        /// <summary>
        /// Display strings from the XGDShell section of the chosen language file, keyed by item
        /// name; filled by InitLang and read when menus and folder dialogs are built.
        /// </summary>
        Dictionary<string, string> Lang;
        /// <summary>
        /// XGDShell section of settings.ini; only its Lang key is read, by InitLang, so InitConfig
        /// must run first.
        /// </summary>
        Dictionary<string, string> Config;
        /// <summary>
        /// Debug section of settings.ini, read again on every menu build; a value of exactly "1"
        /// shows the matching item.
        /// </summary>
        Dictionary<string, string> Debug;
        
        /// <summary>
        /// Top-level Gx-XGD entry; every other item hangs from its drop-down.
        /// </summary>
        private ToolStripMenuItem toolMain;

        private ToolStripMenuItem toolExtractHere;
        private ToolStripMenuItem toolExtractTo;
        private ToolStripMenuItem toolSettings;
        private ToolStripMenuItem toolAbout;
        private ToolStripMenuItem toolUpdates;
        private ToolStripMenuItem toolExplore;
        private ToolStripMenuItem toolGOD;
        private ToolStripMenuItem toolFTP;
        private ToolStripMenuItem toolAddList;

        private ToolStripSeparator Separator;

        #endregion

        #region Override
        /// <summary>
        /// Always offers the menu; the real filter is in CreateMenu, which returns null for paths
        /// that do not end in iso.
        /// </summary>
        protected override bool CanShowMenu()
        {
            return true;
        }

        protected override ContextMenuStrip CreateMenu()
        {
            StringBuilder Itens = null;
            // Only the first selected path is used, since the loop breaks after one item.
            // AppendLine leaves a line break at the end of the text.
            foreach (string item in SelectedItemPaths)
            {
                Itens = new StringBuilder();
                Itens.AppendLine(Path.GetFullPath(item));
                break;
            }

            string FilePath = Itens.ToString();

            // The five-character window holds the last three path characters plus the
            // two-character Windows line break. "D:\g\HALO.ISO" gives "iso\r\n" and matches, and
            // so does any path whose last three characters are iso in any case, with or without a
            // dot.
            FilePath = FilePath.Substring(FilePath.Length - 5).ToLower();

            if (FilePath.Contains("iso")){

                // Loading must come before InitializeMenus, which reads Lang and AppPath.
                InitializeObjects();

                var menu = new ContextMenuStrip();
                InitializeMenus();
                menu.Items.Add(toolMain);
                return menu;
            }

            return null;
        }

        #endregion

        #region Busca informacoes
        private void InitializeObjects()
        {
            // Order matters: InitConfig builds its path from AppPath, and InitLang reads
            // Config["Lang"] and AppPath.
            InitPath();
            InitConfig();
            InitLang();
        }

        private void InitializeMenus()
        {
            List<ToolStripItem> Items = new List<ToolStripItem>();

            toolMain = new ToolStripMenuItem("Gx-XGD", Resources.gx_xgd);

            toolExtractHere = new ToolStripMenuItem(Lang["ExtractHere"], Resources.extract_here);
            toolExtractTo = new ToolStripMenuItem(Lang["ExtractTo"], Resources.extract_to);
            toolSettings = new ToolStripMenuItem(Lang["Settings"], Resources.settings);
            toolAbout = new ToolStripMenuItem(Lang["About"], Resources.about);
            toolGOD = new ToolStripMenuItem(Lang["GOD"], Resources.god);
            toolExplore = new ToolStripMenuItem(Lang["Explore"], Resources.explore);
            toolUpdates = new ToolStripMenuItem(Lang["Updates"], Resources.updates);
            toolFTP = new ToolStripMenuItem(Lang["FTP"], Resources.ftp);
            toolAddList = new ToolStripMenuItem(Lang["AddList"], Resources.add_list);

            Separator = new ToolStripSeparator();

            // settings.ini is read again here for its Debug section. Indexing a Dictionary with a
            // key it lacks throws KeyNotFoundException, so every key tested below must be present
            // in that section.
            ini ini = new ini(AppPath + "\\config\\settings.ini");
            Debug = ini.ReadSection("Debug");

            if(Debug["Extract"] == "1"){
                Items.Add(toolExtractHere);
            }

            if(Debug["ExtractTo"] == "1"){
                Items.Add(toolExtractTo);
            }

            if(Debug["ExtractToFTP"] == "1"){
                Items.Add(toolFTP);
            }

            if(Debug["AddList"] == "1"){
                Items.Add(toolAddList);
            }

            if(Debug["GOD"] == "1"){
                Items.Add(toolGOD);
            }

            if(Debug["Explore"] == "1"){
                Items.Add(toolExplore);
            }

            // The separator is added unconditionally, splitting the extraction items from
            // settings, updates and about, and it stays even when every item on one side is turned
            // off.
            Items.Add(Separator);

            if(Debug["Settings"] == "1"){
                Items.Add(toolSettings);
            }

            if(Debug["Updates"] == "1"){
                Items.Add(toolUpdates);
            }

            if(Debug["About"] == "1"){
                Items.Add(toolAbout);
            }

            // Handlers are attached to all nine items, including those left out of the menu.
            toolExtractHere.Click += new EventHandler(toolExtractHere_Click);
            toolExtractTo.Click += new EventHandler(toolExtractTo_Click);
            toolSettings.Click += new EventHandler(toolSettings_Click);
            toolAbout.Click += new EventHandler(toolAbout_Click);
            toolUpdates.Click += new EventHandler(toolUpdates_Click);
            toolExplore.Click += new EventHandler(toolExplore_Click);
            toolGOD.Click += new EventHandler(toolGOD_Click);
            toolFTP.Click += new EventHandler(toolFTP_Click);
            toolAddList.Click += new EventHandler(toolAddList_Click);

            toolMain.DropDownItems.AddRange(Items.ToArray());

        }

        #endregion

        #region Operações

        #region Adicionar lista
        /// <summary>
        /// Passes the first selected path, wrapped in double quotes, as the only argument to
        /// AddList.exe. The catch shows launch errors, such as a declined elevation prompt.
        /// </summary>
        private void toolAddList_Click(object sender, EventArgs e)
        {
            StringBuilder Itens = null;
            foreach (string item in SelectedItemPaths)
            {
                Itens = new StringBuilder();
                Itens.Append(Path.GetFullPath(item));
                break;
            }

            try
            {
                string FilePath = Itens.ToString();
                Execute("AddList.exe", "\"" + FilePath + "\"");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        #endregion

        #region Extrair para ftp
        private void toolFTP_Click(object sender, EventArgs e)
        {
            StringBuilder Itens = null;
            foreach (string item in SelectedItemPaths)
            {
                Itens = new StringBuilder();
                Itens.Append(Path.GetFullPath(item));
                break;
            }

            try
            {
                string InFile = Itens.ToString();
                // A relative name; Execute starts the extractor with AppPath as its working
                // directory.
                string OutDir = "FTP";

                OutDir = "--out-dir=\"" + OutDir + "\"";
                InFile = "--iso-file=\"" + InFile + "\"";

                // Arguments look like --iso-file="D:\g\halo.iso" --out-dir="FTP" --force.
                Execute("XGDExtract.exe", InFile + " " + OutDir + " --force");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        #endregion

        #region GOD
        /// <summary>
        /// Asks for a target folder, then passes the first selected image and that folder to
        /// god.exe; cancelling the dialog launches nothing.
        /// </summary>
        private void toolGOD_Click(object sender, EventArgs e)
        {
            StringBuilder Itens = null;
            foreach (string item in SelectedItemPaths)
            {
                Itens = new StringBuilder();
                Itens.Append(Path.GetFullPath(item));
                break;
            }

            try
            {
                string InFile = Itens.ToString();
                string OutDir = "";

                FolderBrowserDialog Fbr = new FolderBrowserDialog();
                // SelectFolder is a format string whose {0} receives the file name after the last
                // backslash. For "D:\g\halo.iso" that is "halo.iso".
                Fbr.Description = String.Format(Lang["SelectFolder"], InFile.Substring(InFile.LastIndexOf('\\') + 1));

                if (Fbr.ShowDialog() == DialogResult.OK)
                {
                    OutDir = "--out-dir=\"" + Fbr.SelectedPath + "\"";
                    InFile = "--iso-file=\"" + InFile + "\"";
                    Execute("god.exe", InFile + " " + OutDir);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        #endregion

        #region Explorar
        /// <summary>
        /// Opens the first selected path in Explore.exe, quoted as one argument.
        /// </summary>
        private void toolExplore_Click(object sender, EventArgs e)
        {
            StringBuilder Itens = null;
            foreach (string item in SelectedItemPaths)
            {
                Itens = new StringBuilder();
                Itens.Append(Path.GetFullPath(item));
                break;
            }

            try
            {
                string FilePath = Itens.ToString();
                Execute("Explore.exe", "\"" + FilePath + "\"");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        #endregion

        #region Updates
        /// <summary>
        /// Starts Updates.exe with no arguments, elevated like every other helper.
        /// </summary>
        private void toolUpdates_Click(object sender, EventArgs e)
        {
            try
            {
                Execute("Updates.exe", "");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        #endregion

        #region Settings
        /// <summary>
        /// Starts Settings.exe with no arguments; the menu reads settings.ini afresh on each build.
        /// </summary>
        private void toolSettings_Click(object sender, EventArgs e)
        {
            try
            {
                Execute("Settings.exe", "");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        #endregion

        #region About
        /// <summary>
        /// Starts About.exe with no arguments.
        /// </summary>
        private void toolAbout_Click(object sender, EventArgs e)
        {
            try
            {
                Execute("About.exe", "");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        #endregion

        #region Extrair para...
        /// <summary>
        /// Same flow as the GOD handler, but the chosen folder goes to XGDExtract.exe with --force
        /// added.
        /// </summary>
        private void toolExtractTo_Click(object sender, EventArgs e)
        {
            StringBuilder Itens = null;
            foreach (string item in SelectedItemPaths)
            {
                Itens = new StringBuilder();
                Itens.Append(Path.GetFullPath(item));
                break;
            }

            try
            {
                string InFile = Itens.ToString();
                string OutDir = "";

                FolderBrowserDialog Fbr = new FolderBrowserDialog();
                // The dialog text names the image by its file name only, as in the GOD handler.
                Fbr.Description = String.Format(Lang["SelectFolder"], InFile.Substring(InFile.LastIndexOf('\\') + 1));

                if (Fbr.ShowDialog() == DialogResult.OK)
                {
                    OutDir = "--out-dir=\"" + Fbr.SelectedPath + "\"";
                    InFile = "--iso-file=\"" + InFile + "\"";
                    Execute("XGDExtract.exe", InFile + " " + OutDir + " --force");
                }
            }
            catch (Exception ex)
            {                
                MessageBox.Show(ex.Message, "error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        #endregion

        #region Extrair Aqui
        /// <summary>
        /// Unlike the other handlers, this one walks every selected path rather than only the
        /// first.
        /// </summary>
        private void toolExtractHere_Click(object sender, EventArgs e)
        {
            List<String> Itens = new List<String>();
            StringBuilder ItensTmp = null;
            foreach (string item in SelectedItemPaths)
            {
                ItensTmp = new StringBuilder();
                ItensTmp.Append(Path.GetFullPath(item));
                Itens.Add(ItensTmp.ToString());
            }

            // Each path has its own try, so a failure on one shows a message and the loop goes on
            // to the next. Execute does not wait, so several extractors can run at once.
            foreach(string item in Itens){
                try
                {
                    // The test is for ".iso" anywhere in the lowercased path, so "D:\a.iso\b.txt"
                    // also passes; other items are skipped silently.
                    if (item.ToLower().Contains(".iso"))
                    {
                        string InFile = item;
                        // The output folder is the path cut at its last dot, next to the image.
                        // "D:\g\halo.iso" gives "D:\g\halo". A path with no dot makes
                        // LastIndexOf return -1, and Substring throws, which the catch below
                        // reports.
                        string OutDir = InFile.Substring(0, InFile.LastIndexOf('.'));

                        InFile = "--iso-file=\"" + InFile + "\"";
                        OutDir = "--out-dir=\"" + OutDir + "\"";

                        // No --force here, unlike Extract To and the FTP action.
                        Execute("XGDExtract.exe", InFile + " " + OutDir);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
        #endregion

        #endregion

        #region Comum

        #region Path
        void InitPath()
        {
            // CodeBase is a URI; LocalPath turns it into a file path, and GetDirectoryName keeps
            // its folder, so a DLL at C:\Tools\XGDShell.dll gives C:\Tools.
            AppPath = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
        }
        #endregion

        #region Config
        void InitConfig()
        {
            ini ini = new ini(AppPath + "\\config\\settings.ini");
            // Loads the XGDShell section, whose Lang key InitLang reads next.
            Config = ini.ReadSection("XGDShell");
        }
        #endregion
      
        #region Lang
        void InitLang()
        {
            ini ini;
            // This local shadows the Lang field, which is why the result is stored through
            // this.Lang.
            string Lang = "";
            CultureInfo OriginalCulture = Thread.CurrentThread.CurrentCulture;

            Lang = Config["Lang"];

            // "auto" takes the current thread culture name, for example pt-BR, and leaves the
            // culture unchanged.
            if (Lang == "auto")
            {
                Lang = Thread.CurrentThread.CurrentCulture.Name; 
            }else{
                try
                {
                    // A name .NET does not know throws CultureNotFoundException, and the catch
                    // puts back the culture saved above. Either way, the name from the settings,
                    // not the culture, picks the file below.
                    Thread.CurrentThread.CurrentCulture = new CultureInfo(Lang);
                }
                catch
                {
                    Thread.CurrentThread.CurrentCulture = OriginalCulture;
                }
            }

            // For de-DE, langs\de-DE.ini is used if it exists, otherwise langs\en-US.ini; the
            // fallback file is not checked before reading.
            if (File.Exists(AppPath + "\\langs\\" + Lang + ".ini")){
                Lang = AppPath + "\\langs\\" + Lang + ".ini";
            }else{
                Lang = AppPath + "\\langs\\en-US.ini";
            }
     
            ini = new ini(Lang);
            // Only the XGDShell section is kept; InitializeMenus indexes it for each item label.
            this.Lang = ini.ReadSection("XGDShell");
        }
        #endregion
        
        #region Executar
       
        /// <summary>
        /// Shared launcher for every handler. Exec is a file name under AppPath, so InitPath must
        /// have run, which CreateMenu ensures before any item exists.
        /// </summary>
        void Execute(string Exec, string Args)
        {
            // The "runas" verb asks for elevation, and a Verb is only honoured when
            // UseShellExecute is true. The executable name is taken whole, spaces included, so it
            // needs no quotes; arguments are passed through unchanged.
            ProcessStartInfo Start = new ProcessStartInfo
            {
                Verb = "runas",
                FileName = AppPath + "\\" + Exec,
                Arguments = Args,
                WorkingDirectory = AppPath,
                CreateNoWindow = true,
                UseShellExecute = true
            };
            // Launching does not wait for the child, and its handle is released at once. A declined
            // elevation prompt or a missing executable throws here and reaches the caller's catch.
            Process.Start(Start)?.Dispose();
        }

        #endregion
        
        #endregion
    }
}
