/*
 * Holds one 26-byte directory record as separate byte arrays, built from raw bytes or from values
 * and turned back into bytes by ToArray in the same field order. Numbers pass through BitConverter
 * both ways, the name ends with 0x03, and the date is three offset bytes that Date turns back into
 * a DateTime. ToString formats the entry as one listing line.
 */
using System;
using System.Linq;
using System.Text;

namespace AdamDsk
{
	public class DirectoryEntry
	{
		public byte[] DIR_NAME {get {return this.name;}}
		/// <summary>
		/// The only field with a setter; the others are changed through the returned arrays or
		/// Rename.
		/// </summary>
		public DirectoryAttributes DIR_ATTRIBUTES {get {return this.attr;} set {this.attr = value;}}
		public byte[] DIR_START_BLOCK {get {return this.start;}}
		public byte[] DIR_MAX_LENGTH {get {return this.max;}}
		public byte[] DIR_USED_LENGTH {get {return this.used;}}
		public byte[] DIR_LAST_COUNT {get {return this.last;}}
		public byte[] CREATION_DATE {get {return this.date;}}

		
		/// <summary>
		/// Multi-byte values are split with BitConverter, the byte order that readers decode with
		/// BitConverter.
		/// </summary>
		public DirectoryEntry(string name, DirectoryAttributes attributes, uint startBlock, ushort maxLength, ushort usedLength, ushort lastCount, DateTime creationDate)
		{
			this.Rename(name);
			this.DIR_ATTRIBUTES = attributes;
			this.DIR_START_BLOCK[0] = BitConverter.GetBytes(startBlock)[0];
			this.DIR_START_BLOCK[1] = BitConverter.GetBytes(startBlock)[1];
			this.DIR_START_BLOCK[2] = BitConverter.GetBytes(startBlock)[2];
			this.DIR_START_BLOCK[3] = BitConverter.GetBytes(startBlock)[3];
			this.DIR_MAX_LENGTH[0] = BitConverter.GetBytes(maxLength)[0];
			this.DIR_MAX_LENGTH[1] = BitConverter.GetBytes(maxLength)[1];
			this.DIR_USED_LENGTH[0] = BitConverter.GetBytes(usedLength)[0];
			this.DIR_USED_LENGTH[1] = BitConverter.GetBytes(usedLength)[1];
			this.DIR_LAST_COUNT[0] = BitConverter.GetBytes(lastCount)[0];
			this.DIR_LAST_COUNT[1] = BitConverter.GetBytes(lastCount)[1];
			// Year is stored minus 1900, month and day minus 1, so month 12 and day 1 give 11 and
			// 0.
			this.CREATION_DATE[0] = (byte)(creationDate.Year-1900);
			this.CREATION_DATE[1] = (byte)(creationDate.Month-1);
			this.CREATION_DATE[2] = (byte)(creationDate.Day-1);
		}
		
		/// <summary>
		/// Bytes past the new name keep their old values, but Name stops at the first 0x03 so they
		/// are not read. Each char keeps only its low 8 bits.
		/// </summary>
		public DirectoryEntry Rename(string newName)
		{
			if(!newName.EndsWith("\x03",StringComparison.Ordinal)) {
				newName += "\x03";
			}
			// Long names keep 10 characters plus the last one and the 0x03, so the name fits the
			// 12-byte field.
			if(newName.Length>12) newName = newName.Substring(0,10) + newName.Substring(newName.Length-2);

			int i = 0;
			foreach(byte c in newName.ToCharArray().Select(x => (byte)x)) {
				this.DIR_NAME[i++] = c;
			}
			return this;
		}
		
		public string Name {
			get {
				// Trim drops only whitespace; cutting at the first 0x03 removes the marker and
				// what follows, and with no 0x03 the whole trimmed string is returned.
				string name = new string(DIR_NAME.Select(x => (char)x).ToArray()).Trim();
				for(int i = 0; i< name.Length;++i)
				{
					if(name.ToCharArray()[i] == 0x03) {
						name = name.Substring(0,i);
						break;
					}
				}
				return name;
			}
		}
		
		/// <summary>
		/// Layout: name 12, attributes 1, start 4, max 2, used 2, last count 2, date 3, for 26
		/// bytes.
		/// </summary>
		public byte[] ToArray()
		{
			int j = 0;
			byte[] data = new byte[26];
			for(int i = 0; i<12; ++i) data[j++] = this.DIR_NAME[i];
			data[j++] = (byte)this.DIR_ATTRIBUTES;
			for(int i = 0; i<4; ++i) data[j++] = this.DIR_START_BLOCK[i];
			for(int i = 0; i<2; ++i) data[j++] = this.DIR_MAX_LENGTH[i];
			for(int i = 0; i<2; ++i) data[j++] = this.DIR_USED_LENGTH[i];
			for(int i = 0; i<2; ++i) data[j++] = this.DIR_LAST_COUNT[i];
			for(int i = 0; i<3; ++i) data[j++] = this.CREATION_DATE[i];
			return data;
		}
		
		/// <summary>
		/// Reverses ToArray byte for byte; any other length throws.
		/// </summary>
		public DirectoryEntry(byte[] bytes)
		{
			if(bytes.Length != 26) throw new ArgumentException("Invalid directory entry data block.");
			int j = 0;
			for(int i = 0; i<12; ++i) this.DIR_NAME[i] = bytes[j++];
			this.DIR_ATTRIBUTES = (DirectoryAttributes)bytes[j++];
			for(int i = 0; i<4; ++i) this.DIR_START_BLOCK[i] = bytes[j++];
			for(int i = 0; i<2; ++i) this.DIR_MAX_LENGTH[i] = bytes[j++];
			for(int i = 0; i<2; ++i) this.DIR_USED_LENGTH[i] = bytes[j++];
			for(int i = 0; i<2; ++i) this.DIR_LAST_COUNT[i] = bytes[j++];
			for(int i = 0; i<3; ++i) this.CREATION_DATE[i] = bytes[j++];
		}

		/// <summary>
		/// Bytes that form no valid date, such as a month byte of 12 (month 13), give
		/// DateTime.MinValue instead of throwing.
		/// </summary>
		public DateTime Date {
			get {
				DateTime d;
				try {
					d = new DateTime(CREATION_DATE[0]+1900,CREATION_DATE[1]+1,CREATION_DATE[2]+1);
				}catch (Exception) {
					d = DateTime.MinValue;
				}
				return d;
			}
		}
		
		public override string ToString()
		{
			// Entries with the 0x80 bit are listed as a plain name; the others split the last
			// character off as a type letter.
			if((this.DIR_ATTRIBUTES&DirectoryAttributes.PermanentlyProtected) != DirectoryAttributes.PermanentlyProtected) {
				if(!string.IsNullOrEmpty(this.Name)) {
					// "!" marks FileDeleted, and the start block is padded to five digits.
					return string.Format("{0:00000} {1:00000} {2} {3,-11} {4}  {5:d}",
					                 BitConverter.ToInt32(this.DIR_START_BLOCK,0),
					                 BitConverter.ToUInt16(this.DIR_USED_LENGTH,0),
					                 this.Name.Substring(this.Name.Length-1),
					                 this.Name.Substring(0,this.Name.Length-1),
					                 ((this.DIR_ATTRIBUTES&DirectoryAttributes.FileDeleted) == DirectoryAttributes.FileDeleted)?"!":" ",
					                 this.Date
					                );
				} else {
					// An empty name takes this placeholder, since taking a last character from it
					// would throw.
					return string.Format("{0:00000} {1:00000}   <UNNAMED>    {2}  {3:d}",
					                 BitConverter.ToInt32(this.DIR_START_BLOCK, 0),
					                 BitConverter.ToUInt16(this.DIR_USED_LENGTH, 0),
					                 ((this.DIR_ATTRIBUTES&DirectoryAttributes.FileDeleted) == DirectoryAttributes.FileDeleted)?"!":" ",
					                 this.Date
					                );
				}
				
			} else return string.Format("{0:00000}   {1:00000} {2,-12} {3}  {4:d}",
					                 BitConverter.ToInt32(this.DIR_START_BLOCK, 0),
					                 BitConverter.ToUInt16(this.DIR_USED_LENGTH, 0),
					                 this.Name,
					                 ((this.DIR_ATTRIBUTES&DirectoryAttributes.FileDeleted) == DirectoryAttributes.FileDeleted)?"!":" ",
					                 this.Date
					                );
		}

		/// <summary>
		/// Record fields in on-disk order, sized by the byte counts noted beside them.
		/// </summary>
		private readonly byte[] name = new byte[12];	// byte - 12
		DirectoryAttributes attr = DirectoryAttributes.NotAFile;	// byte - 1
		private readonly byte[] start = new byte[4];	// uint - 4
		private readonly byte[] max = new byte[2];	// ushort - 2
		private readonly byte[] used = new byte[2];	// ushort - 2
		private readonly byte[] last = new byte[2];	// ushort - 2
		private readonly byte[] date = new byte[3];	// byte - 3
	}	// total: 26 byte struct
}
