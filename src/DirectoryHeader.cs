using System;
using System.Linq;
using System.Text;

namespace AdamDsk
{
	/// <summary>
	/// Header record of the directory block: byte 0, then the name from byte 1 and the volume size
	/// at bytes 17 to 20.
	/// </summary>
	public class DirectoryHeader
	{
		public byte ADDM_DATA {get{return this.block[0];}set{this.block[0]=value;}}	// always 0
		public byte[] SYSTEM_RESERVED {get{return this.sysReserved;}}
		public string Name {
			get
			{
				// Substring(0,11) throws if trimming leaves fewer than 11 characters.
				return new string(this.block.Select(x => (char)x).Skip(1)
				                  .Take(11).ToArray()).Trim().Substring(0,11);
			}
			set {
				// Writes up to 11 characters plus 0x03, at most 12 bytes starting at offset 1.
				byte[] bytes = (value.Substring(0,value.Length>11?11:value.Length) + '\x03').ToCharArray().Select(x => (byte)x).ToArray();
				for(int i= 0; i<bytes.Length; ++i) {
					this.block[i+1] = bytes[i];
				}
			}
		}
		public byte[] VOL_SIZE {get{return this.total;}}	// in blocks
		
		readonly byte[] block = new byte[26];
		readonly byte[] sysReserved = new byte[6];
		readonly byte[] total = new byte[4];
		
		/// <summary>
		/// Only the raw block bytes are saved, so VOL_SIZE and SYSTEM_RESERVED changes made after
		/// loading are not written.
		/// </summary>
		public byte[] ToArray() {
			byte[] block = new byte[SIZE];
			Array.ConstrainedCopy(this.block,0,block,0,block.Length);
			return block;
		}
		
		public DirectoryHeader(byte[] data)
		{
			if(data.Length != SIZE) throw new ArgumentException(string.Format("Invalid directory entry data block. Cannot exceed {0} bytes",SIZE));
			Array.ConstrainedCopy(data,0,block,0,26);
			// Bytes 13 and 21 are moved into SYSTEM_RESERVED and zeroed in the block, so ToArray
			// writes zeros there.
			SYSTEM_RESERVED[0] = 0;
			SYSTEM_RESERVED[1] = block[13];
			block[13] = 0;
			SYSTEM_RESERVED[2] = block[21];
			block[21] = 0;
			SYSTEM_RESERVED[3] = 0;
			SYSTEM_RESERVED[4] = 0;
			SYSTEM_RESERVED[5] = 0;
			Array.ConstrainedCopy(block,17,total,0,4);
		}
		
		public DirectoryHeader(string name,int totalblocks)
		{
			// Here VOL_SIZE is filled only in its own array, not in the block that ToArray writes.
			this.VOL_SIZE[0] = BitConverter.GetBytes((uint)totalblocks)[0];
			this.VOL_SIZE[1] = BitConverter.GetBytes((uint)totalblocks)[1];
			this.VOL_SIZE[2] = BitConverter.GetBytes((uint)totalblocks)[2];
			this.VOL_SIZE[3] = BitConverter.GetBytes((uint)totalblocks)[3];
			this.SYSTEM_RESERVED[1] = 0xda;
			this.SYSTEM_RESERVED[2] = 0x0d;
			this.Name = name;
		}

		public const int SIZE = 26;
	}
}
