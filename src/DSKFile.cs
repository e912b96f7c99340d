/*
 * Holds a disk image in memory as 1024-byte blocks. Block 1 is the directory and is kept as a
 * parsed DirectoryBlock. LoadFile fills the buffer and reparses block 1, while AddFile and
 * directory edits change only memory. SaveFile writes block 0, then the serialized directory, then
 * the remaining blocks.
 */
using System;
using System.IO;
using System.Linq;

namespace AdamDsk
{
	public class DskFile
	{
		/// <summary>
		/// Raw image bytes; block n starts at n*1024. Bytes 1024..2047 go stale once Directory
		/// changes, since SaveFile writes Directory instead.
		/// </summary>
		protected readonly byte[] data;
		protected readonly uint length;

		/// <summary>
		/// For 160 blocks, BLOCKS LEFT starts at block 2 with 158 blocks; the directory reaches the
		/// image bytes only on SaveFile.
		/// </summary>
		public DskFile(uint length)
		{
			this.data = new byte[length];
			this.length = length;
			this.Directory = new DirectoryBlock(new byte[1024]);
			this.Directory.Entries[1] = new DirectoryEntry("BOOT\x03",DirectoryAttributes.PermanentlyProtected,0,1,1,0,DateTime.Today);
			this.Directory.Entries[2] = new DirectoryEntry("DIRECTORY\x03",DirectoryAttributes.PermanentlyProtected,1,1,1,0,DateTime.Today);
			this.Directory.Entries[3] = new DirectoryEntry("BLOCKS LEFT\x03",DirectoryAttributes.NotAFile,2,(ushort)(length/1024-2),(ushort)(length/1024-2),(ushort)(length/1024-2),DateTime.Today);
		}
		
		public DskFile LoadFile(Stream file)
		{
			// A stream whose Length differs from the image size throws before anything is read.
			if(file.Length == this.length) {
				file.Read(this.data,0,(int)this.length);
			} else {
				throw new Exception("File stream and disk image are not the same size.");
			}
			
			byte[] dirData = new byte[1024];
			Array.ConstrainedCopy(this.data,1024,dirData,0,1024);
			this.Directory = new DirectoryBlock(dirData);
			System.Diagnostics.Debug.WriteLine(string.Format("Loaded image {0} with {1} blocks of data.",this.Directory.Header.Name,BitConverter.ToUInt32(this.Directory.Header.VOL_SIZE,0)));
			return this;
		}
		
		public uint TotalBlocks {
			get {return this.length/1024;}
		}
		
		/// <summary>
		/// Writes from the stream's current position, taking block 1 from Directory.ToArray() so
		/// in-memory directory edits are saved.
		/// </summary>
		public DskFile SaveFile(Stream file)
		{
			if(file == Stream.Null) throw new ArgumentNullException("file","file cannot be null.");
			file.Write(this.data,0,1024);
			file.Flush();
			file.Write(this.Directory.ToArray(),0,1024);
			file.Flush();
			file.Write(this.data, 2048, (int)length-2048);
			file.Flush();
			return this;
		}
		
		public DirectoryEntry DeleteFile(Stream file, DirectoryEntry entry)
		{
			if(entry == null) throw new ArgumentNullException("entry");
			if(file == Stream.Null) throw new ArgumentNullException("file");
			// XOR flips the bit, so a deleted entry becomes undeleted; the whole image is then
			// written out.
			entry.DIR_ATTRIBUTES ^= DirectoryAttributes.FileDeleted;
			this.SaveFile(file);
			return entry;
		}
		
		/// <summary>
		/// The new entry takes the BLOCKS LEFT slot, its data follows the previous entry's reserved
		/// blocks, and BLOCKS LEFT moves one slot down; null means no slot is free.
		/// </summary>
		public DirectoryEntry AddFile(Stream fileData, string filename, DirectoryAttributes attributes)
		{
			if(filename.Length>12) filename = filename.Substring(0,10) + filename.TrimEnd('\x03').Last() + '\x03';
			uint nextBlock = 2;	// this is the first block that isn't used for system stuff.
			
			int i = 38;
			DirectoryEntry entry = null;
			
			// Walks back from slot 37 to BLOCKS LEFT or DIRECTORY; if BLOCKS LEFT follows a file,
			// i returns to its slot while entry stays on that file.
			while((entry=this.Directory.Entries[--i]) != null && entry.Name != "BLOCKS LEFT" && entry.Name != "DIRECTORY") {}	// get the last filled entry.

			if(entry.Name == "BLOCKS LEFT") {
				entry = this.Directory.Entries[--i];
				if(entry.Name != "DIRECTORY") {
					++i;
				}
			}

			// On a new image entry is DIRECTORY (block 1, 1 block), so nextBlock is 2 and i ends
			// at 3.
			nextBlock = BitConverter.ToUInt32(entry.DIR_START_BLOCK,0) + BitConverter.ToUInt16(entry.DIR_MAX_LENGTH,0);

			if(entry.Name == "DIRECTORY") ++i;	// adjust for no boot/directory blocks
			
			// Keeps slot i+1 inside the array for the new BLOCKS LEFT.
			if(i<36) {
				ushort blocks = (ushort)((fileData.Length/1024) + ((fileData.Length%1024)>0?1:0));
				byte[] data = new byte[fileData.Length];
				fileData.Read(data,0,data.Length);
				// Only the in-memory image changes; SaveFile must be called to write it out. Data
				// past the image end throws here, before the directory is changed.
				Array.ConstrainedCopy(data,0,this.data,(int)(nextBlock*1024),data.Length);
				// Last count runs 1..1024: 2500 bytes give 3 blocks and 452.
				this.Directory.Entries[i] = new DirectoryEntry(filename,attributes,nextBlock,blocks,blocks,(ushort)((fileData.Length-1)%1024+1),DateTime.Now);
				// A 3-block file at block 2 on a 160-block image leaves BLOCKS LEFT at block 5
				// with 155 blocks.
				this.Directory.Entries[i+1] = new DirectoryEntry("BLOCKS LEFT\x03",DirectoryAttributes.NotAFile,nextBlock+blocks,(ushort)((this.length/1024)-(nextBlock+blocks)),(ushort)((this.length/1024)-(nextBlock+blocks)),(ushort)((this.length/1024)-(nextBlock+blocks)),DateTime.Now);
				return this.Directory.Entries[i];
			}
			return null;
		}
		
		/// <summary>
		/// Returns null and writes nothing when no entry matches; only the low two bytes of
		/// DIR_START_BLOCK set the start.
		/// </summary>
		public DirectoryEntry GetFile(string filename, Stream file)
		{
			DirectoryEntry entry = this.Directory.Find(filename);
			if(entry != null) {
				int start = BitConverter.ToUInt16(entry.DIR_START_BLOCK,0)*1024;	// start of file data
				// The file length is the whole used blocks minus the last one plus DIR_LAST_COUNT,
				// e.g. 3 used blocks and 452 gives 2*1024 + 452 = 2500 bytes. A DIR_LAST_COUNT of 0
				// stands for a whole block, so 0 used blocks gives 0 bytes.
				int extents = BitConverter.ToUInt16(entry.DIR_USED_LENGTH,0) - 1;
				int lastCount = BitConverter.ToUInt16(entry.DIR_LAST_COUNT,0);
				int fileLength = extents*1024 + (lastCount == 0 ? 1024 : lastCount);
				byte[] data = new byte[fileLength];
				Array.ConstrainedCopy(this.data,start,data,0,fileLength);
				file.Write(data,0,data.Length);
				file.Flush();
			}
			
			return entry;
		}
		
		/// <summary>
		/// Returns a copy; editing it leaves the image unchanged.
		/// </summary>
		public byte[] GetBlock(uint blockNumber)
		{
			byte[] blockData = new byte[1024];
			if(blockNumber*1024 >= this.length) throw new ArgumentException("Block Number does not exist.");
			for(uint i = 0; i<1024; ++i)
			{
				blockData[i] = this.data[i+blockNumber*1024];
			}
			return blockData;
		}
		
		public DirectoryBlock Directory {get;protected set;}
	}
}
