/*
 * Parses and rebuilds the 1024-byte directory block: a 26-byte header, then 26-byte entries in
 * slots 1..37, with slot 0 null because the header fills those bytes.
 */
using System;
using System.Linq;

namespace AdamDsk
{
	public class DirectoryBlock
	{
		public DirectoryHeader Header {get;set;}
		public DirectoryEntry[] Entries {get{return this.entries;}}
		
		readonly DirectoryEntry[] entries = new DirectoryEntry[38];
		
		public DirectoryBlock(byte[] data)
		{
			if(data.Length != 1024) throw new ArgumentException("Directory Blocks must be 1024 bytes long.");
			byte[] entryData = new byte[DirectoryHeader.SIZE];
			Array.ConstrainedCopy(data,0,entryData,0,DirectoryHeader.SIZE);
			this.Header = new DirectoryHeader(entryData);
			// Covers bytes 26..987; bytes 988..1023 are not read and are written back as zeros.
			for(int i = 26; i<988; i+=26)
			{
				Array.ConstrainedCopy(data,i,entryData,0,26);
				this.Entries[i/26] = new DirectoryEntry(entryData);
			}
		}

		public byte[] ToArray()
		{
			byte[] data = new byte[1024];
			Array.ConstrainedCopy(this.Header.ToArray(),0,data,0,DirectoryHeader.SIZE);
			for(int i=1;i<38;++i)
			{
				if(Entries[i] != null) {
					Array.ConstrainedCopy(Entries[i].ToArray(),0,data,i*26,26);
				}
			}
			return data;
		}
		
		public DirectoryEntry Find(string filename)
		{
			// Exact, case-sensitive match on the trimmed name; the first match wins.
			return this.Entries.FirstOrDefault(x => x != null && x.Name != null && x.Name.Trim() == filename);
		}
	}
}
