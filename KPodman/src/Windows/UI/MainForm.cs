using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using KPodman.Core;
using KPodman.Core.Compat;
using KPodman.Core.Models;
using KPodman.Core.PodIni;
using KPodman.Core.Pods;
using KPodman.Core.Preferences;
using KPodman.Core.Services;

namespace KPodman.Windows.UI
{
    /// <summary>
    /// The main window: the PODs mounted by the game folder's pod.ini beside the PODs available to
    /// mount. It holds the state that PodListManagerForm reads and changes through its owner.
    /// </summary>
    internal sealed class MainForm : Form
    {
        private readonly PodMetadataService _metadataService = new PodMetadataService();
        private readonly PodResourceConflictService _conflictService = new PodResourceConflictService();
        private readonly PodListBox _mountedList = new PodListBox { Dock = DockStyle.Fill };
        private readonly PodListBox _availableList = new PodListBox { Dock = DockStyle.Fill };
        private PodMountList _mounted;
        private IReadOnlyList<string> _available = Array.Empty<string>();

        internal MainForm(string gameRootPath)
        {
            GameRootPath = Path.GetFullPath(gameRootPath);
            PreferencesSnapshot = PreferencesStore.LoadOrImport();
            _mounted = PodIniReader.Read(Path.Combine(GameRootPath, "pod.ini"), PreferencesSnapshot.PodLimit);
            DiscoverAvailablePods();

            Text = "KPodman - " + GameRootPath;
            Icon = AppIcon.Shared;
            TopMost = PreferencesSnapshot.KeepWindowOnTop;
            Font = SystemFonts.MessageBoxFont;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = ScreenFit.Cap(1000, 640);
            Padding = new Padding(10);

            var lists = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 1 };
            lists.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            lists.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            lists.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            lists.Controls.Add(new GroupBox { Text = "Mounted PODs", Dock = DockStyle.Fill, Padding = new Padding(6), Controls = { _mountedList } }, 0, 0);
            lists.Controls.Add(new GroupBox { Text = "Available PODs", Dock = DockStyle.Fill, Padding = new Padding(6), Controls = { _availableList } }, 1, 0);
            var podLists = new Button { Text = "POD Lists...", AutoSize = true };
            podLists.Click += (_, _) => ShowPodListManager();
            Controls.Add(lists);
            Controls.Add(new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Padding = new Padding(0, 6, 0, 0), Controls = { podLists } });
            RefreshLists();
        }

        internal AppPreferences PreferencesSnapshot { get; private set; }

        /// <summary>The game folder, as a full path.</summary>
        internal string GameRootPath { get; }

        /// <summary>
        /// The mounted entries, with conflicts computed across all of them; in pod.ini order unless
        /// the preferences sort them by mount path.
        /// </summary>
        internal IReadOnlyList<PodListItem> MountedPodItems
        {
            get
            {
                var conflicts = ConflictResultForEntries(_mounted.Entries);
                IEnumerable<string> entries = _mounted.Entries;
                if (PreferencesSnapshot.SortMountedPods) entries = entries.OrderBy(entry => entry, StringComparer.OrdinalIgnoreCase);
                return entries.Select(entry => PodListItemFor(entry, conflicts.ConflictsFor(entry))).ToList();
            }
        }

        internal IReadOnlyList<PodListItem> AvailablePodItems => _available.Select(entry => PodListItemFor(entry, Array.Empty<string>())).ToList();

        /// <summary>
        /// The PODs known to exist: the available ones and the mounted ones whose file exists. Only
        /// their mount paths are read, so they carry no labels.
        /// </summary>
        internal IReadOnlyList<PodListItem> KnownPodItems =>
            _available.Concat(_mounted.Entries.Where(entry => File.Exists(ResolvedFile(entry)))).Select(PodListItem.Plain).ToList();

        internal PodListItem PodListItemFor(string entry, IReadOnlyList<string> conflicts)
        {
            var file = ResolvedFile(entry);
            if (!File.Exists(file)) return new PodListItem(entry, PodDisplayNameResolver.MissingLabel(entry));
            // Entries may be written with either separator, so the file name is taken after the last of them.
            var fileName = Path.GetFileName(PodPathKey.ToForwardSlashes(entry.Trim()));
            var systemPod = PreferencesSnapshot.AllSystemPodFiles.Contains(fileName, StringComparer.OrdinalIgnoreCase);
            return new PodListItem(entry, PodDisplayNameResolver.DisplayLabel(entry, _metadataService.MetadataFor(file), systemPod, conflicts));
        }

        internal ConflictResult ConflictResultForEntries(IReadOnlyList<string> entries) => _conflictService.Detect(GameRootPath, entries, _metadataService);

        /// <summary>The minimal system PODs that exist in the game folder, as pod.ini entries.</summary>
        internal IReadOnlyList<string> MinimalSystemPodEntriesForUse() => PreferencesSnapshot.MinimalSystemPodFiles.Where(entry => File.Exists(ResolvedFile(entry))).ToList();

        /// <summary>
        /// Lets the user pick .pod files. Files inside the game folder come back relative to it,
        /// others as full paths, with forward slashes as discovery stores them; none when cancelled.
        /// </summary>
        internal IReadOnlyList<string> ChoosePodFileEntries(IWin32Window owner)
        {
            using (var dialog = new OpenFileDialog { Title = "Add POD files", Filter = "POD files (*.pod)|*.pod", Multiselect = true, InitialDirectory = GameRootPath })
            {
                if (dialog.ShowDialog(owner) != DialogResult.OK) return Array.Empty<string>();
                return dialog.FileNames.Select(file =>
                {
                    var relative = PathCompat.GetRelativePath(GameRootPath, file);
                    var outside = relative == ".." || relative.StartsWith(".." + Path.DirectorySeparatorChar) || Path.IsPathRooted(relative);
                    return PodPathKey.ToForwardSlashes(outside ? Path.GetFullPath(file) : relative);
                }).ToList();
            }
        }

        internal void RefreshAvailablePods()
        {
            _metadataService.Clear();
            DiscoverAvailablePods();
        }

        internal void ReplaceMountedEntriesFromDialog(IReadOnlyList<string> entries)
        {
            _mounted = PodMountList.Of(entries, PreferencesSnapshot.PodLimit);
            DiscoverAvailablePods();
            RefreshLists();
        }

        /// <summary>
        /// Keeps the dialog's preferences and saves them; an IOException or
        /// UnauthorizedAccessException goes back to the dialog.
        /// </summary>
        internal void UpdatePreferencesFromDialog(AppPreferences preferences)
        {
            PreferencesSnapshot = preferences;
            PreferencesStore.Save(preferences, PreferencesStore.DefaultPath());
        }

        private string ResolvedFile(string entry) => PodDiscoveryService.ResolveMountedPath(GameRootPath, entry);

        private void DiscoverAvailablePods()
        {
            _available = PodDiscoveryService.Discover(GameRootPath, PreferencesSnapshot.ExtraPodFolders, PreferencesSnapshot.FolderDepth, _mounted);
        }

        private void RefreshLists()
        {
            _mountedList.SetItems(MountedPodItems);
            _availableList.SetItems(AvailablePodItems);
        }

        private void ShowPodListManager()
        {
            using (var dialog = new PodListManagerForm(this)) dialog.ShowDialog(this);
            RefreshLists();
        }
    }
}
