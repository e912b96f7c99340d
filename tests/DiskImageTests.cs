/*
 * Round-trip tests for the disk image types: each test builds a new 160-block image in memory,
 * reopens it by the same load path the application uses, then edits, saves and reloads it to check
 * the directory and the file bytes. NewImage and Save produce image bytes, Open parses them back,
 * and List walks the directory the way the main window does, so assertions see what a user would
 * see. Tests share no state; each works on its own MemoryStream copies, and only the local folder
 * test touches the file system, in a temporary folder it deletes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace AdamDsk.Tests
{
    public class DiskImageTests
    {
        // As NewImageDialog.btnOK_Click: a 160-block image named TEST, saved.
        static byte[] NewImage()
        {
            var file = new DskFile(160 * 1024);
            // The volume name ends with the same 0x03 character that every name passed to AddFile
            // and the header here carries.
            file.Directory.Header = new DirectoryHeader("TEST" + '\x03', 160);
            return Save(file);
        }

        static byte[] Save(DskFile disk)
        {
            var ms = new MemoryStream();
            disk.SaveFile(ms);
            return ms.ToArray();
        }

        static DskFile Open(byte[] image)
        {
            // The DskFile is sized from the image's own length, so any saved image reopens at its
            // size, and the disk that LoadFile returns is used directly.
            return new DskFile((uint)image.Length).LoadFile(new MemoryStream(image));
        }

        // The listing and blocks left as MainWindow.GetAdamFiles makes them.
        static List<DirectoryEntry> List(DskFile disk, out uint blocksLeft)
        {
            var entries = new List<DirectoryEntry>();
            blocksLeft = 0;
            foreach (var entry in disk.Directory.Entries)
            {
                // Empty directory slots are null and are skipped.
                if (null == entry) continue;
                if ((entry.DIR_ATTRIBUTES & DirectoryAttributes.NotAFile) == DirectoryAttributes.NotAFile)
                {
                    // The first NotAFile entry ends the listing, and its start block is where free
                    // space begins. On a new 160-block image its start is 2, leaving 158. Without
                    // such an entry, blocksLeft stays 0.
                    blocksLeft = disk.TotalBlocks - BitConverter.ToUInt32(entry.DIR_START_BLOCK, 0);
                    break;
                }
                // Protected entries are hidden from the listing, which is why a new image lists
                // nothing.
                if ((entry.DIR_ATTRIBUTES & DirectoryAttributes.PermanentlyProtected) ==
                    DirectoryAttributes.PermanentlyProtected) continue;
                entries.Add(entry);
            }
            return entries;
        }

        static byte[] Bytes(int length, int seed)
        {
            var data = new byte[length];
            // A fixed seed gives the same contents on every run, so a failing comparison can be
            // reproduced.
            new Random(seed).NextBytes(data);
            return data;
        }

        [Fact]
        public void NewImageOpensEmptyWithItsNameSizeAndSystemEntries()
        {
            var image = NewImage();
            var disk = Open(image);

            Assert.Equal("TEST", disk.Directory.Header.Name);
            Assert.Equal(160u, BitConverter.ToUInt32(disk.Directory.Header.VOL_SIZE, 0));
            Assert.Empty(List(disk, out var left));
            Assert.Equal(158u, left);

            // Slots 1 to 3 of the saved directory block: name, attribute, start block.
            var dir = image.Skip(1024).Take(1024).ToArray();
            foreach (var (slot, name, attr, start) in new[] { (1, "BOOT", 0x80, 0), (2, "DIRECTORY", 0x80, 1), (3, "BLOCKS LEFT", 0x01, 2) })
            {
                // Each directory slot is 26 bytes, so slot 3 starts at byte 78 of the block.
                var entry = new DirectoryEntry(dir.Skip(slot * 26).Take(26).ToArray());
                Assert.Equal(name, entry.Name);
                Assert.Equal(attr, (int)entry.DIR_ATTRIBUTES);
                Assert.Equal(start, BitConverter.ToInt32(entry.DIR_START_BLOCK, 0));
            }
        }

        [Fact]
        public void FilesCopiedToTheImageComeBackByteForByte()
        {
            var disk = Open(NewImage());
            // The sizes cover exactly one block, a partial third block, and an empty file.
            var files = new[] { ("ONE.BIN", Bytes(1024, 1)), ("TWO.TXT", Bytes(2500, 2)), ("NIL.A", new byte[0]) };
            foreach (var (name, data) in files)
                Assert.NotNull(disk.AddFile(new MemoryStream(data), name + (char)0x03, DirectoryAttributes.UserFile));
            // CopyFromLocal checks the next file against this count.
            Assert.Equal(154, BitConverter.ToUInt16(disk.Directory.Find("BLOCKS LEFT").DIR_MAX_LENGTH, 0));

            // 1024 bytes take one block and 2500 take three, so 158 less 4 leaves 154, and the
            // empty file is expected to take none. Saving and reopening checks that this count and
            // the order of entries survive.
            disk = Open(Save(disk));
            Assert.Equal(new[] { "ONE.BIN", "TWO.TXT", "NIL.A" }, List(disk, out var left).Select(e => e.Name));
            Assert.Equal(154u, left);
            foreach (var (name, data) in files)
            {
                var local = new MemoryStream();
                // A non-null result means the name was found; the file's bytes are written into
                // the given stream.
                Assert.NotNull(disk.GetFile(name, local));
                Assert.Equal(data, local.ToArray());
            }
            // A long name keeps its first 10 characters and its last one.
            Assert.Equal("LONGFILENAT", disk.AddFile(new MemoryStream(Bytes(10, 5)), "LONGFILENAME.TXT" + (char)0x03, DirectoryAttributes.UserFile).Name);
        }

        [Fact]
        public void DeleteMarksTheEntryAndSavesIt()
        {
            var disk = Open(NewImage());
            var entry = disk.AddFile(new MemoryStream(Bytes(10, 3)), "GONE.A" + (char)0x03, DirectoryAttributes.UserFile);
            var saved = new MemoryStream();

            // DeleteFile writes the whole image into the stream it is given, so reopening those
            // bytes shows whether the delete was saved.
            disk.DeleteFile(saved, entry);

            Assert.Contains("!", entry.ToString());
            var reopened = List(Open(saved.ToArray()), out _).Single();
            // The entry stays listed with FileDeleted added to its attributes, rather than being
            // removed.
            Assert.Equal(DirectoryAttributes.UserFile | DirectoryAttributes.FileDeleted, reopened.DIR_ATTRIBUTES);
            Assert.Contains("!", reopened.ToString());
        }

        [Fact]
        public void RenameIsKeptAfterSaving()
        {
            var disk = Open(NewImage());
            disk.AddFile(new MemoryStream(Bytes(10, 4)), "OLD.A" + (char)0x03, DirectoryAttributes.UserFile);

            // The entry object held in Entries is renamed in place, and the next Save writes the
            // change.
            var entry = disk.Directory.Entries.First(x => x != null && x.Name == "OLD.A");

            entry.Rename("NEWNAME.A");
            Assert.Equal("NEWNAME.A", List(Open(Save(disk)), out _).Single().Name);
            // Twelve characters and the 0x03 ending overfill the field: 10 and the last one stay.
            entry.Rename("TWELVECHAR.A");
            Assert.Equal("TWELVECHARA", List(Open(Save(disk)), out _).Single().Name);
        }

        [Fact]
        public void LocalFolderListsFoldersFirstThenFilesWithSize()
        {
            var dir = Directory.CreateTempSubdirectory();
            try
            {
                dir.CreateSubdirectory("SUB");
                File.WriteAllBytes(Path.Combine(dir.FullName, "a.dsk"), new byte[2048]);

                // As MainWindow.LoadFiles.
                var rows = dir.GetDirectories().Select(x => new Info(x)).ToList();
                rows.AddRange(dir.GetFiles().Select(x => new Info(x)));

                // Folders come first with an empty Length. File sizes use N0 grouping and may be
                // padded, which is why the size is trimmed before comparing.
                Assert.Equal("SUB", rows[0].ToString());
                Assert.Equal(string.Empty, rows[0].Length);
                Assert.Equal(2048.ToString("N0"), rows[1].Length.Trim());
                Assert.EndsWith(" a.dsk", rows[1].ToString());
            }
            finally
            {
                // The recursive delete removes the subfolder and the file even when an assertion
                // has failed.
                dir.Delete(true);
            }
        }

        [Fact]
        public void DataOfTheWrongSizeIsRejected()
        {
            // Assert.Throws matches the exact type, so LoadFile must throw a plain Exception when
            // a 320K image is loaded into a 160K disk.
            Assert.Throws<Exception>(() => new DskFile(160 * 1024).LoadFile(new MemoryStream(new byte[320 * 1024])));
            Assert.Throws<ArgumentException>(() => new DirectoryBlock(new byte[1000]));
            Assert.Throws<ArgumentException>(() => new DirectoryEntry(new byte[25]));
            Assert.Throws<ArgumentException>(() => new DirectoryHeader(new byte[27]));
        }

        [Fact]
        public void GetFileOfAMissingNameReturnsNull()
        {
            var local = new MemoryStream();
            Assert.Null(Open(NewImage()).GetFile("NOTHERE.A", local));
            // Nothing is written to the stream when the name is missing.
            Assert.Equal(0, local.Length);
        }

        [Fact]
        public void AddFileToAFullDirectoryReturnsNull()
        {
            var disk = Open(NewImage());
            // Slots 3 to 35 take files; BLOCKS LEFT then stands in slot 36.
            for (var i = 0; i < 33; ++i)
                Assert.NotNull(disk.AddFile(new MemoryStream(new byte[1]), "F" + i + ".A" + (char)0x03, DirectoryAttributes.UserFile));

            // The 34th file finds no free slot, and AddFile reports this by returning null.
            Assert.Null(disk.AddFile(new MemoryStream(new byte[1]), "LAST.A" + (char)0x03, DirectoryAttributes.UserFile));
        }
    }
}
