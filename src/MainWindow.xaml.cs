/*
 * Runs a two-pane window: one pane lists the entries of a disk image loaded into a DskFile, the
 * other lists a local folder. GetAdamFiles reads the image at _adamFile into _disk and rebuilds
 * the entry list, and LoadFiles rebuilds the folder list from txtDirectoryName. Clicks set
 * Selected, and the function-key handlers use it to pick whether to refresh, copy, delete or
 * rename on the image side or the local side. Each change to the image is written back through a
 * stream on _adamFile and followed by GetAdamFiles.
 */
using System;
using System.Windows;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;

namespace AdamDsk
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Entries shown in the image pane, without protected entries and without anything from the
        /// first NotAFile entry on.
        /// </summary>
        List<DirectoryEntry> _entries;
        List<Info> _files;
        /// <summary>
        /// Pane that last got a click or selection; decides which side the function keys act on.
        /// </summary>
        ListView _selected;
        /// <summary>
        /// Path of the open image; refresh, copy, delete and rename all reopen this path.
        /// </summary>
        string _adamFile;
        DskFile _disk;

        public MainWindow()
        {
            InitializeComponent();
        }

        private void btnFind_Click(object sender, RoutedEventArgs e)
        {
            var d = new OpenFileDialog {DefaultExt = ".dsk"};
            var result = d.ShowDialog(this);

            if (result == true)
            {
                _adamFile = d.FileName;
                GetAdamFiles(d.FileName);
            }
        }

        private void GetAdamFiles(string filename)
        {
            if (string.IsNullOrEmpty(filename)) return;

            var fi = new FileInfo(filename);

            try
            {
                // The image object is sized from the file's byte length, cast to uint.
                _disk = new DskFile((uint)fi.Length);

                using (var f = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
                    _disk.LoadFile(f);

                // Each later step reads the directory that LoadFile has just filled.
                txtImageName.Text = _disk.Directory.Header.Name;

                _entries = new List<DirectoryEntry>();

                foreach (var entry in _disk.Directory.Entries)
                {
                    if (null == entry) continue;
                    // The first NotAFile entry ends the listing; entries after it are not shown.
                    if ((entry.DIR_ATTRIBUTES & DirectoryAttributes.NotAFile) == DirectoryAttributes.NotAFile)
                    {
                        // Free blocks are the total minus that entry's start block: 160 total
                        // blocks and start block 40 show 120.
                        lblBlocksLeft.Text =
                            (_disk.TotalBlocks - BitConverter.ToUInt32(entry.DIR_START_BLOCK, 0)).ToString("N0");
                        break;
                    }
                    // Permanently protected entries stay on the disk but are hidden from the list.
                    if ((entry.DIR_ATTRIBUTES & DirectoryAttributes.PermanentlyProtected) ==
                        DirectoryAttributes.PermanentlyProtected) continue;
                    _entries.Add(entry);
                }

                // Set only after the loop, so if anything above throws, the pane keeps its earlier
                // list while _disk may already be replaced.
                adamFiles.ItemsSource = _entries;
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.ToString(), "ERROR");
            }
        }

        /// <summary>
        /// The setter also shades the active pane's border light gray and the other dark gray.
        /// </summary>
        private ListView Selected
        {
            get { return _selected; }
            set
            {
                _selected = value;
                if (_selected == adamFiles)
                {
                    borderAdam.Background = Brushes.LightGray;
                    borderLocal.Background = Brushes.DarkGray;
                }
                else
                {
                    borderLocal.Background = Brushes.LightGray;
                    borderAdam.Background = Brushes.DarkGray;
                }
            }
        }

        private void adamFiles_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Selected = adamFiles;
        }

        private void F1_Tapped(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("http://help.example/ADAMDsk");
        }

        private void F2_Tapped(object sender, RoutedEventArgs e)
        {
            if (MessageBoxResult.Yes ==
                MessageBox.Show(this, "Are you sure you want to leave ADAMDsk?", "Question", MessageBoxButton.YesNo,
                                MessageBoxImage.Question)) Close();
        }

        private void F4_Tapped(object sender, RoutedEventArgs e)
        {
            // Reloads whichever pane is active.
            if (Selected == adamFiles) GetAdamFiles(_adamFile);
            else LoadFiles();
        }

        private void F5_Tapped(object sender, RoutedEventArgs e)
        {
            if (Selected == adamFiles) CopyFromAdam();
            else CopyFromLocal();
        }

        private void CopyFromLocal()
        {
            var got = false;
            // Each selected local item is handled on its own; failures on one file do not undo
            // files already added.
            foreach (var f in files.SelectedItems.Cast<Info>())
            {
                if (f == null) continue;
                var fi = new FileInfo(Path.Combine(txtDirectoryName.Text, f.Name));
                // Rounds up to 1024-byte blocks: 2500 bytes need 2 + 1 = 3 blocks, 2048 bytes need
                // exactly 2.
                var size = (fi.Length / 1024) + (fi.Length % 1024 == 0 ? 0 : 1);

                // Free space comes from the entry named BLOCKS LEFT, whose first two
                // DIR_MAX_LENGTH bytes hold the free-block count.
                var blocksLeft =
                    _disk.Directory.Entries.FirstOrDefault(
                        x => null != x && null != x.Name && x.Name == "BLOCKS LEFT");

                if (null != blocksLeft && size <= BitConverter.ToUInt16(blocksLeft.DIR_MAX_LENGTH, 0))
                {
                    // Appending character 3 ends the name where the name getters cut it.
                    using (var s = fi.OpenRead()) _disk.AddFile(s, fi.Name + (char)0x03, DirectoryAttributes.UserFile);
                    got = true;
                }
                else if (null != blocksLeft)
                {
                    // Yes stops the loop; No skips this file and goes on. Files added before the
                    // stop are still saved because got is checked after the loop.
                    if (MessageBoxResult.Yes == MessageBox.Show(this, "File too large.  Abort?", "ERROR", MessageBoxButton.YesNo)) break;
                }
                else
                {
                    // Without a BLOCKS LEFT entry the limit is total blocks minus the directory
                    // size; a file that fails this test is skipped with no message.
                    if (size < _disk.TotalBlocks - _disk.Directory.Header.DIR_SIZE)
                    {
                        using (var s = fi.OpenRead()) _disk.AddFile(s, fi.Name + (char)0x03, DirectoryAttributes.UserFile);
                        got = true;
                    }
                }

            }
            if (got)
            {
                // OpenWrite does not truncate, so SaveFile writes over the image from its start;
                // bytes past what it writes keep their old values.
                var f = File.OpenWrite(_adamFile);
                _disk.SaveFile(f);
                f.Close();

                // Reloads so the new entries and free-block count appear.
                GetAdamFiles(_adamFile);
            }
        }

        private void CopyFromAdam()
        {
            foreach (var e in adamFiles.SelectedItems.Cast<DirectoryEntry>())
            {
                // Create truncates, so a longer existing local file keeps none of its old bytes.
                var f =
                    File.Create(
                        Path.Combine(txtDirectoryName.Text, Path.GetFileName(e.Name)));

                // Path.GetFileName above gives the local file just the file-name part of the entry
                // name.
                _disk.GetFile(e.Name, f);
                // Flush(true) pushes the copied bytes through to the disk before the stream
                // closes.
                f.Flush(true);
                f.Close();
            }

            // Refreshes the local pane so the copied files show.
            LoadFiles();
        }

        private void F8_Tapped(object sender, RoutedEventArgs e)
        {
            // delete a file...

            if (_selected == adamFiles)
            {
                if (MessageBoxResult.Yes ==
                    MessageBox.Show(this, "Are you sure you want to delete these files?", "Confirm Delete",
                                    MessageBoxButton.YesNo))
                {
                    foreach (var f in
                        adamFiles.SelectedItems.Cast<DirectoryEntry>())
                    {
                        if (null == f) continue;

                        // A new write stream is opened on the image for each deleted entry, and
                        // DeleteFile writes through it.
                        var fi = File.OpenWrite(_adamFile);
                        _disk.DeleteFile(fi, f);
                        fi.Close();
                    }

                    GetAdamFiles(_adamFile);
                }
            }
            else
            {
                if (MessageBoxResult.Yes ==
                    MessageBox.Show(this, "Are you sure you want to delete these files?", "Confirm Delete",
                                    MessageBoxButton.YesNo))
                {
                    foreach (var f in
                        files.SelectedItems.Cast<Info>()
                        )
                    {
                        // Folders carry an empty Length and are never deleted here.
                        if (f.Length == string.Empty) continue;

                        var fi = new FileInfo(Path.Combine(txtDirectoryName.Text, f.Name));
                        fi.Delete();
                    }

                    LoadFiles();
                }
            }
        }

        private void F10_Tapped(object sender, RoutedEventArgs e)
        {
            // rename a file...

            if (_selected == adamFiles)
            {
                if (adamFiles.SelectedItem != null)
                {
                    // The entry is found again in the disk's own directory by name, so the rename
                    // changes the object SaveFile writes; with duplicate names the first match
                    // wins.
                    var f = _disk.Directory.Entries.FirstOrDefault(x => x != null && x.Name == ((DirectoryEntry) adamFiles.SelectedItem).Name);
                    if (f != null)
                    {
                        var dlg = new TextInputDialog
                            {Caption = string.Format("Rename {0}", f.Name), Message = "Choose a new name:"};
                        if (dlg.ShowDialog() == true)
                        {
                            // Only the entry object changes here; the image file changes when
                            // SaveFile writes the whole image.
                            f.Rename(dlg.Value);

                            var fi = File.OpenWrite(_adamFile);
                            _disk.SaveFile(fi);
                            fi.Close();

                            GetAdamFiles(_adamFile);
                        }
                    }
                }
            }
        }

        private void btnFindFolder_Click(object sender, RoutedEventArgs e)
        {
            var fbd = new System.Windows.Forms.FolderBrowserDialog();
            var result = fbd.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                txtDirectoryName.Text = fbd.SelectedPath;
                var d = new DirectoryInfo(fbd.SelectedPath);

                // Folders are listed before files, as in LoadFiles.
                var res = d.GetDirectories().Select(x => new Info(x)).ToList();
                res.AddRange(d.GetFiles().Select(x => new Info(x)));
                _files = res;
                files.ItemsSource = _files;
            }
        }

        private void localfiles_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Selected = files;
        }

        private void btnUpDirectory_Click(object sender, RoutedEventArgs e)
        {
            if (txtDirectoryName.Text != string.Empty)
            {
                var d = new DirectoryInfo(txtDirectoryName.Text);
                // A root folder has no parent, so the path stays unchanged.
                var p = d.Parent?.FullName;
                if (p != null)
                {
                    txtDirectoryName.Text = p;
                    LoadFiles();
                }
            }
        }

        private void LoadFiles()
        {
            if (txtDirectoryName.Text != string.Empty)
            {
                var d = new DirectoryInfo(txtDirectoryName.Text);


                var res = d.GetDirectories().Select(x => new Info(x)).ToList();
                res.AddRange(d.GetFiles().Select(x => new Info(x)));
                _files = res;
                files.ItemsSource = _files;
            }
        }

        private void files_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // walk through local file structure...
            var i = files.SelectedItem as Info;
            if (i != null)
            {
                // An empty Length marks a folder, so the double click descends into it.
                if (i.Length == string.Empty)
                {
                    txtDirectoryName.Text = Path.Combine(txtDirectoryName.Text, i.Name);
                    LoadFiles();
                }
                else
                {
                    // Only these image extensions open in the image pane, in any letter case;
                    // other files do nothing.
                    if (i.Name.ToLower().EndsWith(".ddp") || i.Name.ToLower().EndsWith(".dsk") ||
                        i.Name.ToLower().EndsWith(".ds1") || i.Name.ToLower().EndsWith(".ds2") ||
                        i.Name.ToLower().EndsWith(".ds3"))
                    {
                        _adamFile = Path.Combine(txtDirectoryName.Text, i.Name);
                        GetAdamFiles(_adamFile);
                    }
                }
            }
        }

        private void adamFiles_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Selected = adamFiles;
        }

        private void files_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Selected = files;
        }

        private void F11_Tapped(object sender, RoutedEventArgs e)
        {
            // try to create image file...
            if (txtDirectoryName.Text != string.Empty)
            {
                var dialog = new NewImageDialog();
                // The new image is created in the folder shown in the local pane.
                dialog.Path = txtDirectoryName.Text;
                if (dialog.ShowDialog() == true)
                {
                    // The local list is reloaded first so the new image file shows, then the image
                    // named by dialog.Result is opened.
                    LoadFiles();

                    _adamFile = dialog.Result;
                    GetAdamFiles(_adamFile);
                }
            }
        }
    }
}
