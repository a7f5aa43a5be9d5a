/*
 * Edits the saved POD lists kept in the app preferences. The left pane holds the saved lists. The
 * editor shows the selected list's entries next to the PODs the owner offers that are not already
 * in it, and the action buttons save the list, write it to pod.ini or import one. Every edit
 * rebuilds the full editor item list from mount paths, then re-applies the filters and recomputes
 * the available pane and the status line. The preferences are an immutable snapshot that is
 * replaced through With* calls and pushed back to the owner by PersistPreferences. After that push
 * the saved-list box is reloaded and the current list is selected again by Id.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using KPodman.Core;
using KPodman.Core.Compat;
using KPodman.Core.Models;
using KPodman.Core.SavedLists;

namespace KPodman.Windows.UI {
    internal sealed class PodListManagerForm : Form {
        /// <summary>
        /// Width of the middle column between the two list panes; the 148-pixel button stack from
        /// BuildButtonColumn is centred inside it.
        /// </summary>
        private const int ButtonColumnWidth = 172;
        private readonly MainForm _owner;
        /// <summary>
        /// Items are the SavedPodList objects themselves, so Selected can cast the current item
        /// back and SelectList can match it by Id.
        /// </summary>
        private readonly ListBox _savedLists = new ListBox { Dock = DockStyle.Fill, SelectionMode = SelectionMode.One, IntegralHeight = false };
        private readonly PodListBox _editorList = new PodListBox();
        private readonly PodListBox _availableList = new PodListBox();
        private readonly TextBox _editorFilter = new TextBox { Dock = DockStyle.Fill };
        private readonly TextBox _availableFilter = new TextBox { Dock = DockStyle.Fill };
        private readonly CheckBox _includeMinimalSystemPods = new CheckBox { Text = "Always include minimal system PODs", AutoSize = true };
        private readonly Label _validation = new Label { Text = "Select or import a POD list.", AutoSize = true, Dock = DockStyle.Fill };
        /// <summary>
        /// Copied from the owner at construction. Each change replaces it with a With* result and
        /// hands it to the owner through PersistPreferences.
        /// </summary>
        private AppPreferences _preferences;
        /// <summary>
        /// Set only while LoadSavedLists clears and refills the saved-list box, so the selection
        /// handler does not reload the editor on those intermediate selection changes.
        /// </summary>
        private bool _loading;
        /// <summary>
        /// The full editor contents in list order, and the source for CurrentEntries; the editor
        /// list box shows only the subset that passes the filter, so saving, adding and moving all
        /// act on hidden entries too.
        /// </summary>
        private IReadOnlyList<PodListItem> _allEditorItems = Array.Empty<PodListItem>();
        /// <summary>
        /// The owner's available PODs minus any whose normalized mount path is already in the
        /// editor; the available list box shows only the filtered part of it.
        /// </summary>
        private IReadOnlyList<PodListItem> _allAvailableItems = Array.Empty<PodListItem>();

        internal PodListManagerForm(MainForm owner) {
            _owner = owner;
            _preferences = owner.PreferencesSnapshot;
            Text = "POD List Manager";
            Icon = AppIcon.Shared;
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            AutoScaleMode = AutoScaleMode.Dpi;
            Font = SystemFonts.MessageBoxFont;
            MinimizeBox = false;
            MinimumSize = ScreenFit.Cap(1020, 660);
            ClientSize = ScreenFit.Cap(1180, 780);
            Padding = new Padding(10);

            _savedLists.SelectedIndexChanged += (_, _) => { if (!_loading) LoadSelectedList(); };
            _includeMinimalSystemPods.Checked = _preferences.IncludeMinimalSystemPodsOnUse;
            // The checkbox writes to the preferences at once, without waiting for Save List.
            _includeMinimalSystemPods.CheckedChanged += (_, _) => { _preferences = _preferences.WithIncludeMinimalSystemPodsOnUse(_includeMinimalSystemPods.Checked); PersistPreferences(); };
            _editorFilter.TextChanged += (_, _) => ApplyEditorFilter();
            _availableFilter.TextChanged += (_, _) => ApplyAvailableFilter();
            _editorList.DoubleClick += (_, _) => RemoveSelectedEntries();
            _availableList.DoubleClick += (_, _) => AddSelectedAvailable();

            // The Fill panel is added first because WinForms docks the controls added later first;
            // the left and bottom panels claim their edges and the editor takes the space that
            // remains.
            Controls.Add(BuildEditorPanel());
            Controls.Add(BuildListsPanel());
            Controls.Add(BuildActionsPanel());
            // Selecting the first saved list fills the editor. The available pane is then rebuilt
            // against those entries.
            LoadSavedLists();
            ReloadAvailablePodList();
        }

        private Control BuildListsPanel() {
            var buttons = new TableLayoutPanel { Dock = DockStyle.Bottom, ColumnCount = 3, RowCount = 1, Height = 34, Margin = new Padding(0, 4, 0, 0) };
            for (var i = 0; i < 3; i++) buttons.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f / 3));
            buttons.Controls.Add(FillButton("New", NewList), 0, 0);
            buttons.Controls.Add(FillButton("Rename", RenameList), 1, 0);
            buttons.Controls.Add(FillButton("Delete", DeleteList), 2, 0);
            // The list box fills the area left above the bottom-docked row of three equal-width
            // buttons.
            return new GroupBox { Text = "Saved Lists", Dock = DockStyle.Left, Width = 250, Padding = new Padding(6), Controls = { _savedLists, buttons } };
        }

        private Control BuildEditorPanel() {
            var panel = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 3, RowCount = 1 };
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, ButtonColumnWidth));
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            panel.RowStyles.Add(new RowStyle(SizeType.Percent, 100));

            var addButton = new Button { Text = "Add...", AutoSize = true, Margin = new Padding(4, 0, 0, 4) };
            addButton.Click += (_, _) => AddPodFilesFromChooser();

            panel.Controls.Add(ListPanel("List PODs", _editorList, _editorFilter, null), 0, 0);
            panel.Controls.Add(BuildButtonColumn(), 1, 0);
            panel.Controls.Add(ListPanel("Available PODs", _availableList, _availableFilter, addButton), 2, 0);

            var bottom = new FlowLayoutPanel { Dock = DockStyle.Left, AutoSize = true, WrapContents = false };
            bottom.Controls.Add(AutoButton("Add current POD files", AddCurrentPodFiles));
            bottom.Controls.Add(_includeMinimalSystemPods);
            var statusBar = new Panel { Dock = DockStyle.Bottom, Height = 40, Padding = new Padding(4) };
            var statusHost = new Panel { Dock = DockStyle.Fill, Padding = new Padding(8, 6, 0, 0) };
            statusHost.Controls.Add(_validation);
            statusBar.Controls.Add(statusHost);
            statusBar.Controls.Add(bottom);
            return new GroupBox { Text = "List Editor", Dock = DockStyle.Fill, Padding = new Padding(6), Controls = { panel, statusBar } };
        }

        /// <summary>
        /// Builds a two-row grid: the filter label, the text box and an optional extra control sit
        /// in the top row, and the list spans all three columns below them.
        /// </summary>
        private static Control ListPanel(string title, PodListBox list, TextBox filterField, Control extraFilterControl) {
            var panel = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 3, RowCount = 2, Padding = new Padding(4) };
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            panel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            panel.RowStyles.Add(new RowStyle(SizeType.Percent, 100));

            var filterLabel = new Label { Text = "Filter:", AutoSize = true, Anchor = AnchorStyles.Left, Margin = new Padding(0, 6, 6, 4) };
            list.Dock = DockStyle.Fill;
            list.Margin = new Padding(0);
            panel.Controls.Add(filterLabel, 0, 0);
            panel.Controls.Add(filterField, 1, 0);
            if (extraFilterControl != null) panel.Controls.Add(extraFilterControl, 2, 0);
            panel.Controls.Add(list, 0, 1);
            panel.SetColumnSpan(list, 3);

            return new GroupBox { Text = title, Dock = DockStyle.Fill, Padding = new Padding(4), MinimumSize = new Size(300, 360), Controls = { panel } };
        }

        private Control BuildButtonColumn() {
            // With Anchor None inside the single-cell host, the fixed-size stack stays centred
            // when the window is resized.
            var buttons = new TableLayoutPanel { ColumnCount = 1, RowCount = 5, Anchor = AnchorStyles.None, Size = new Size(148, 232), Margin = new Padding(8) };
            buttons.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            for (var i = 0; i < 5; i++) buttons.RowStyles.Add(new RowStyle(SizeType.Percent, 20));
            buttons.Controls.Add(FillButton("<< Add", AddSelectedAvailable), 0, 0);
            buttons.Controls.Add(FillButton("Remove >>", RemoveSelectedEntries), 0, 1);
            buttons.Controls.Add(FillButton("Up", () => MoveSelectedEntry(-1)), 0, 2);
            buttons.Controls.Add(FillButton("Down", () => MoveSelectedEntry(1)), 0, 3);
            buttons.Controls.Add(FillButton("Refresh", RefreshAvailablePods), 0, 4);
            return new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 1, ColumnStyles = { new ColumnStyle(SizeType.Percent, 100) }, RowStyles = { new RowStyle(SizeType.Percent, 100) }, Controls = { { buttons, 0, 0 } } };
        }

        /// <summary>
        /// The flow runs right to left, so the buttons appear on screen as Import, Save, Use,
        /// Close, with Close rightmost.
        /// </summary>
        private Control BuildActionsPanel() => new FlowLayoutPanel {
            Dock = DockStyle.Bottom,
            FlowDirection = FlowDirection.RightToLeft,
            WrapContents = true,
            AutoSize = true,
            Padding = new Padding(8),
            Controls = {
                AutoButton("Close", Close),
                AutoButton("Use This List", UseSelectedList),
                AutoButton("Save List", SaveSelectedList),
                AutoButton("Import pod.ini...", ImportPodIni)
            }
        };

        private static Button AutoButton(string label, Action action) {
            var button = new Button { Text = label, AutoSize = true, Margin = new Padding(4, 0, 0, 0) };
            button.Click += (_, _) => action();
            return button;
        }

        private static Button FillButton(string label, Action action) {
            var button = new Button { Text = label, Dock = DockStyle.Fill, Margin = new Padding(2) };
            button.Click += (_, _) => action();
            return button;
        }

        /// <summary>
        /// The box is refilled while _loading is set. After a Clear the selection is gone, so
        /// setting index 0 raises SelectedIndexChanged and the handler loads that list. When there
        /// are no lists no event will fire, so the editor is cleared by a direct call.
        /// </summary>
        private void LoadSavedLists() {
            _loading = true;
            try {
                _savedLists.Items.Clear();
                foreach (var list in _preferences.SavedPodLists) _savedLists.Items.Add(list);
            } finally {
                _loading = false;
            }
            if (_savedLists.Items.Count > 0) _savedLists.SelectedIndex = 0;
            else LoadSelectedList();
        }

        /// <summary>
        /// With no selection, the editor and the available pane are reset and the label is updated.
        /// Otherwise the stored entries are deduped and pushed through ReplaceEditorEntries, which
        /// also rebuilds the available pane.
        /// </summary>
        private void LoadSelectedList() {
            var selected = Selected;
            if (selected == null) {
                _allEditorItems = Array.Empty<PodListItem>();
                ApplyEditorFilter();
                UpdateValidationLabel();
                ReloadAvailablePodList();
                return;
            }
            ReplaceEditorEntries(SavedPodListService.Dedupe(selected.Entries));
        }

        private SavedPodList Selected => _savedLists.SelectedItem as SavedPodList;

        /// <summary>
        /// Compares each available item with every editor entry by normalized path, so entries with
        /// differently spelled paths still hide their match.
        /// </summary>
        private void ReloadAvailablePodList() {
            var editorEntries = CurrentEntries();
            var available = new List<PodListItem>();
            foreach (var item in _owner.AvailablePodItems) if (!ContainsMountPath(editorEntries, item.MountPath)) available.Add(item);
            _allAvailableItems = available;
            ApplyAvailableFilter();
            UpdateValidationLabel();
        }

        /// <summary>
        /// The owner rescans first. Conflict labels in the editor are then recomputed, because new
        /// files can change the conflicts, and the available pane is rebuilt against the new scan.
        /// </summary>
        private void RefreshAvailablePods() {
            _owner.RefreshAvailablePods();
            RefreshEditorConflictLabels();
            ReloadAvailablePodList();
        }

        /// <summary>
        /// The selected available paths are appended after the current entries, and the combined
        /// list is deduped before the editor is rebuilt.
        /// </summary>
        private void AddSelectedAvailable() {
            var entries = CurrentEntries().ToList();
            entries.AddRange(_availableList.SelectedPodItems.Select(item => item.MountPath));
            ReplaceEditorEntries(SavedPodListService.Dedupe(entries));
        }

        /// <summary>
        /// The chooser's entries go after the current ones; an empty choice still rebuilds the
        /// editor with the same entries.
        /// </summary>
        private void AddPodFilesFromChooser() {
            var current = CurrentEntries();
            var chosen = _owner.ChoosePodFileEntries(this);
            var entries = new List<string>(current.Count + chosen.Count);
            entries.AddRange(current);
            entries.AddRange(chosen);
            ReplaceEditorEntries(SavedPodListService.Dedupe(entries));
        }

        /// <summary>
        /// Unlike the other add paths, this one puts the currently mounted PODs ahead of the
        /// editor's entries before Dedupe.
        /// </summary>
        private void AddCurrentPodFiles() {
            var entries = new List<string>();
            entries.AddRange(_owner.MountedPodItems.Select(item => item.MountPath));
            entries.AddRange(CurrentEntries());
            ReplaceEditorEntries(SavedPodListService.Dedupe(entries));
        }

        /// <summary>
        /// Matching uses normalized paths, so every editor entry whose path normalizes to a
        /// selected one is removed. Labels are then recomputed because conflicts depend on the
        /// remaining set, and the removed paths reappear in the available pane.
        /// </summary>
        private void RemoveSelectedEntries() {
            var selected = _editorList.SelectedPodItems;
            if (selected.Count == 0) return;
            var removed = new HashSet<string>(selected.Select(item => PodPathKey.Normalize(item.MountPath)), StringComparer.Ordinal);
            _allEditorItems = new List<PodListItem>(_allEditorItems.Where(item => !removed.Contains(PodPathKey.Normalize(item.MountPath))));
            RefreshEditorConflictLabels();
            ReloadAvailablePodList();
        }

        /// <summary>
        /// Moves within the full list, not the filtered view. For example, with A, B, C and a
        /// filter hiding B, moving C up takes index 2 to target 1 and gives A, C, B, so C does not
        /// appear to pass A. Multiple or empty selections are ignored.
        /// </summary>
        private void MoveSelectedEntry(int direction) {
            var selected = _editorList.SelectedPodItems;
            if (selected == null || selected.Count != 1) return;
            var item = selected[0];
            if (item == null) return;
            var index = IndexOfMountPath(_allEditorItems, item.MountPath);
            var target = index + direction;
            // Returns when the item is not found, or when the move would go past either end.
            if (index < 0 || target < 0 || target >= _allEditorItems.Count) return;
            var ordered = _allEditorItems.ToList();
            var moved = ordered[index];
            ordered.RemoveAt(index);
            ordered.Insert(target, moved);
            _allEditorItems = ordered;
            ApplyEditorFilter();
            // Selects the moved item again in the rebuilt view and scrolls to it.
            SelectEditorMountPath(moved.MountPath);
            UpdateValidationLabel();
        }

        /// <summary>
        /// A blank name from the prompt keeps the name the import produced. The new list is
        /// appended, saved and selected, which loads it into the editor. Only IO and access errors
        /// are caught here.
        /// </summary>
        private void ImportPodIni() {
            using var dialog = new OpenFileDialog { Title = "Import pod.ini", InitialDirectory = _owner.GameRootPath };
            if (dialog.ShowDialog(this) != DialogResult.OK) return;
            try {
                var imported = SavedPodListService.ImportPodIni(dialog.FileName, null, AppPreferences.MaxPodLimit);
                var name = Dialogs.Prompt(this, "List name:", imported.Name);
                if (!string.IsNullOrWhiteSpace(name)) imported = imported.WithName(name);
                _preferences = _preferences.WithSavedPodLists(_preferences.SavedPodLists.Concat(new[] { imported }).ToArray());
                PersistPreferences();
                LoadSavedLists();
                SelectList(imported.Id);
            } catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            { Dialogs.Warn(this, "pod.ini could not be imported:\n" + ex.Message); }
        }

        private void NewList() {
            var name = Dialogs.Prompt(this, "New list name:", "New POD List");
            if (string.IsNullOrWhiteSpace(name)) return;
            // A new list starts empty. It is appended after the existing lists and then selected,
            // which clears the editor.
            var list = SavedPodList.Create(name, Array.Empty<string>());
            _preferences = _preferences.WithSavedPodLists(_preferences.SavedPodLists.Concat(new[] { list }).ToArray());
            PersistPreferences();
            LoadSavedLists();
            SelectList(list.Id);
        }

        private void RenameList() {
            var selected = Selected;
            if (selected == null) return;
            var name = Dialogs.Prompt(this, "Rename list:", selected.Name);
            // Renaming also stores the editor's current entries, so unsaved edits are saved along
            // with the new name.
            if (!string.IsNullOrWhiteSpace(name)) ReplaceSelected(selected.WithName(name).WithEntries(CurrentEntries()));
        }

        private void DeleteList() {
            var selected = Selected;
            if (selected == null) return;
            if (!Dialogs.Confirm(this, "Delete \"" + selected.Name + "\"?", "KPodman")) return;
            // Removes by Id. LoadSavedLists then selects the first remaining list, or clears the
            // editor when none is left.
            _preferences = _preferences.WithSavedPodLists(_preferences.SavedPodLists.Where(list => list.Id != selected.Id).ToArray());
            PersistPreferences();
            LoadSavedLists();
        }

        private void SaveSelectedList() {
            var selected = Selected;
            if (selected != null) ReplaceSelected(selected.WithEntries(CurrentEntries()));
        }

        /// <summary>
        /// Missing files are reported first, and conflicts only warn without stopping. pod.ini is
        /// written before the owner's mounts and the saved list are updated, so if the write
        /// throws, neither the mounts nor the list change. The saved list keeps only the existing
        /// entries, without the added system PODs.
        /// </summary>
        private void UseSelectedList() {
            var selected = Selected;
            if (selected == null) return;
            var validation = SavedPodListService.Validate(_owner.GameRootPath, CurrentEntries(), _owner.KnownPodItems);
            if (validation.Missing.Count > 0) MessageBox.Show(this, "The following POD files will be removed because they are missing:\n" + string.Join("\n", validation.Missing), "Missing POD Files", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            try {
                var usedEntries = EntriesForUse(validation.Existing);
                var conflicts = _owner.ConflictResultForEntries(usedEntries);
                if (conflicts.HasConflicts) MessageBox.Show(this, "The following SIT/SI2/TRK files have name conflicts:\n" + conflicts.WarningText, "POD Resource Conflicts", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                // The write is limited by the user's PodLimit preference, while import uses the
                // fixed MaxPodLimit.
                SavedPodListService.WriteExistingToPodIni(_owner.GameRootPath, usedEntries, _preferences.PodLimit);
                _owner.ReplaceMountedEntriesFromDialog(usedEntries);
                ReplaceSelected(selected.WithEntries(validation.Existing));
                Dialogs.Info(this, "pod.ini was updated.");
            } catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            { Dialogs.Warn(this, "pod.ini could not be written:\n" + ex.Message); }
        }

        /// <summary>
        /// When the checkbox is on, the minimal system entries are placed ahead of the list's own
        /// entries, and the whole sequence is then deduped.
        /// </summary>
        private IReadOnlyList<string> EntriesForUse(IReadOnlyList<string> existingEntries) {
            var entries = new List<string>();
            if (_includeMinimalSystemPods.Checked) entries.AddRange(_owner.MinimalSystemPodEntriesForUse());
            entries.AddRange(existingEntries);
            return SavedPodListService.Dedupe(entries);
        }

        /// <summary>
        /// The entry count includes missing files, but conflicts are counted only among existing
        /// ones. For example, 5 entries with 1 missing shows "5 entries, 1 missing" and the
        /// conflict count of the other 4.
        /// </summary>
        private void UpdateValidationLabel() {
            var entries = CurrentEntries();
            var validation = SavedPodListService.Validate(_owner.GameRootPath, entries, _owner.KnownPodItems);
            var conflicts = _owner.ConflictResultForEntries(validation.Existing);
            _validation.Text = string.Format("{0} entries, {1} missing, {2} conflicts.", entries.Count, validation.Missing.Count, conflicts.ConflictCount);
        }

        /// <summary>
        /// Each entry's label carries its conflicts against the whole new set. This path then
        /// rebuilds the available pane, which also refreshes the status label.
        /// </summary>
        private void ReplaceEditorEntries(IReadOnlyList<string> entries) {
            var conflicts = _owner.ConflictResultForEntries(entries);
            _allEditorItems = entries.Select(entry => _owner.PodListItemFor(entry, conflicts.ConflictsFor(entry))).ToList();
            ApplyEditorFilter();
            ReloadAvailablePodList();
        }

        /// <summary>
        /// Keeps the entries and their order, and only recomputes the conflict text of each item;
        /// unlike ReplaceEditorEntries, it leaves the available pane alone.
        /// </summary>
        private void RefreshEditorConflictLabels() {
            var entries = CurrentEntries();
            var conflicts = _owner.ConflictResultForEntries(entries);
            _allEditorItems = entries.Select(entry => _owner.PodListItemFor(entry, conflicts.ConflictsFor(entry))).ToList();
            ApplyEditorFilter();
            UpdateValidationLabel();
        }

        /// <summary>
        /// Reads the full editor list, so filtered-out entries are always included.
        /// </summary>
        private IReadOnlyList<string> CurrentEntries() => _allEditorItems.Select(item => item.MountPath).ToList();
        private void ApplyEditorFilter() => ApplyFilter(_allEditorItems, _editorList, _editorFilter.Text);
        private void ApplyAvailableFilter() => ApplyFilter(_allAvailableItems, _availableList, _availableFilter.Text);

        /// <summary>
        /// The filter is trimmed, so text of only spaces shows everything. Otherwise it keeps items
        /// whose mount path or display label contains the text, ignoring case.
        /// </summary>
        private static void ApplyFilter(IReadOnlyList<PodListItem> source, PodListBox list, string filterText) {
            var filter = filterText.Trim();
            list.SetItems(filter.Length == 0 ? source : source.Where(item => item.MountPath.Contains(filter, StringComparison.OrdinalIgnoreCase) || item.DisplayLabel.Contains(filter, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>
        /// Replaces the list with the same Id and saves. Reloading and reselecting then reloads the
        /// editor from the stored entries. If no Id matches, the lists are saved unchanged.
        /// </summary>
        private void ReplaceSelected(SavedPodList replacement) {
            var lists = _preferences.SavedPodLists.ToList();
            for (var i = 0; i < lists.Count; i++) if (lists[i].Id == replacement.Id) { lists[i] = replacement; break; }
            _preferences = _preferences.WithSavedPodLists(lists);
            PersistPreferences();
            LoadSavedLists();
            SelectList(replacement.Id);
        }

        /// <summary>
        /// Only IO and access errors are caught, and they only warn. _preferences already holds the
        /// new value, so the form goes on using state that was not saved.
        /// </summary>
        private void PersistPreferences() {
            try { _owner.UpdatePreferencesFromDialog(_preferences); }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            { Dialogs.Warn(this, "Preferences could not be saved:\n" + ex.Message); }
        }
        /// <summary>
        /// When no list has the Id, the current selection is left as it is.
        /// </summary>
        private void SelectList(string id) {
            for (var i = 0; i < _savedLists.Items.Count; i++) { if (_savedLists.Items[i] is SavedPodList list && list.Id == id) { _savedLists.SelectedIndex = i; return; } }
        }

        /// <summary>
        /// Returns the first index whose normalized path matches, or -1.
        /// </summary>
        private static int IndexOfMountPath(IReadOnlyList<PodListItem> items, string mountPath) {
            var normalized = PodPathKey.Normalize(mountPath);
            for (var i = 0; i < items.Count; i++) if (PodPathKey.Normalize(items[i].MountPath) == normalized) return i;
            return -1;
        }

        /// <summary>
        /// Scrolls so that up to three rows above the selected item stay visible.
        /// </summary>
        private void SelectEditorMountPath(string mountPath) {
            var normalized = PodPathKey.Normalize(mountPath);
            for (var i = 0; i < _editorList.Items.Count; i++) {
                if (_editorList.Items[i] is PodListItem item && PodPathKey.Normalize(item.MountPath) == normalized) {
                    _editorList.SelectedIndex = i;
                    _editorList.TopIndex = Math.Max(0, i - 3);
                    return;
                }
            }
        }

        /// <summary>
        /// True when any entry normalizes to the same key as mountPath.
        /// </summary>
        private static bool ContainsMountPath(IReadOnlyList<string> entries, string mountPath) {
            var normalized = PodPathKey.Normalize(mountPath);
            foreach (var entry in entries) if (PodPathKey.Normalize(entry) == normalized) return true;
            return false;
        }
    }
}
