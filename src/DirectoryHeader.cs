using System;
using System.Linq;
using System.Text;

namespace AdamDsk
{
	/// <summary>
	/// Size and reserved bytes of the directory header record; its fields are in
	/// DirectoryHeader.Record.cs.
	/// </summary>
	public partial class DirectoryHeader
	{
		public byte[] SYSTEM_RESERVED {get{return this.sysReserved;}}
		
		readonly byte[] sysReserved = new byte[6];
		
		public const int SIZE = 26;
	}
}
