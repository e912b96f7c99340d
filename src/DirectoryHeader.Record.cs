/*
 * Holds a volume directory header as separate fixed-length byte fields, filled either from a name
 * and block count or by splitting a raw block of SIZE bytes. ToArray packs the fields back in the
 * order the byte constructor reads them: 12 name bytes, one size byte, then 4 check, 4
 * volume-size, 2 reserved and 3 date bytes, 26 bytes in all. The byte constructor and ToArray must
 * stay in step. Name turns the name bytes back into text.
 */
using System;
using System.Linq;

namespace AdamDsk
{
    public partial class DirectoryHeader
    {
        /// <summary>
        /// Starts as zeros; Rename writes only as many bytes as the new name has, so bytes past its
        /// end keep their earlier values.
        /// </summary>
        private readonly byte[] _VOL_NAME = new byte[12];
        public byte[] VOL_NAME
        {
            get { return _VOL_NAME; }
        }
        /// <summary>
        /// Defaults to 1. MainWindow subtracts it from the disk's total blocks when no BLOCKS LEFT
        /// entry exists.
        /// </summary>
        private byte _DIR_SIZE = 0x01;
        public byte DIR_SIZE
        {
            get { return _DIR_SIZE; }
            set { _DIR_SIZE = value; }
        }
        private readonly byte[] _DIR_CHECK = new byte[4];
        public byte[] DIR_CHECK
        {
            get { return _DIR_CHECK; }
        }
        private readonly byte[] _VOL_SIZE = new byte[4];
        public byte[] VOL_SIZE
        {
            get { return _VOL_SIZE; }
        }
        private readonly byte[] _RESERVED = new byte[2];
        public byte[] RESERVED
        {
            get { return _RESERVED; }
        }
        private readonly byte[] _CREATION_DATE = new byte[3];
        public byte[] CREATION_DATE
        {
            get { return _CREATION_DATE; }
        }

        // blocks is the total number of blocks on the disk.
        public DirectoryHeader(string name, int blocks)
        {
            // Throws ArgumentException for names longer than 12 characters, before any other field
            // is set.
            Rename(name);

            // Copies the four bytes of blocks in the platform's byte order; on a little-endian
            // machine 160 becomes A0 00 00 00.
            VOL_SIZE[0] = BitConverter.GetBytes(blocks)[0];
            VOL_SIZE[1] = BitConverter.GetBytes(blocks)[1];
            VOL_SIZE[2] = BitConverter.GetBytes(blocks)[2];
            VOL_SIZE[3] = BitConverter.GetBytes(blocks)[3];

            // Year is stored as an offset from 1900, month and day as zero-based values, each cast
            // to one byte; each line reads the clock again.
            CREATION_DATE[0] = (byte)(DateTime.Now.Year - 1900);
            CREATION_DATE[1] = (byte)(DateTime.Now.Month - 1);
            CREATION_DATE[2] = (byte)(DateTime.Now.Day - 1);
        }

        public DirectoryHeader(byte[] bytes)
        {
            // Only an array of exactly SIZE bytes is accepted; a null array fails on the Length
            // read.
            if (bytes.Length != SIZE) throw new ArgumentException("Invalid directory header data block.");

            // idx advances once per copied byte, so each field begins where the previous one
            // ended.
            var idx = 0;
            for (var i = 0; i < 12; i++) _VOL_NAME[i] = bytes[idx++];
            _DIR_SIZE = bytes[idx++];
            for (var i = 0; i < 4; i++) _DIR_CHECK[i] = bytes[idx++];
            for (var i = 0; i < 4; i++) _VOL_SIZE[i] = bytes[idx++];
            for (var i = 0; i < 2; i++) _RESERVED[i] = bytes[idx++];
            for (var i = 0; i < 3; i++) _CREATION_DATE[i] = bytes[idx++];
        }

        /// <summary>
        /// Returns this so calls can be chained. Each character is cast to a byte, which keeps only
        /// its low 8 bits.
        /// </summary>
        public DirectoryHeader Rename(string newName)
        {
            if (newName.Length > 12) throw new ArgumentException("Name must be twelve characters or less.");

            var idx = 0;
            foreach (var b in newName.ToCharArray().Select(x => (byte)x)) _VOL_NAME[idx++] = b;
            return this;
        }

        public string Name
        {
            get
            {
                // Each byte becomes one character; Trim drops surrounding white space but not zero
                // bytes.
                var name = new string(_VOL_NAME.Select(x => (char)x).ToArray()).Trim();
                // Cuts at the first character with code 3. Bytes "DISK", 3, then zeros give
                // "DISK"; names copied in from local files get this character appended.
                for (var i = 0; i < name.Length; ++i)
                {
                    if (name.ToCharArray()[i] == 3)
                    {
                        name = name.Substring(0, i);
                        break;
                    }
                }

                return name;
            }
        }

        /// <summary>
        /// Returns a new array each call, so changing it does not change the header.
        /// </summary>
        public byte[] ToArray()
        {
            var result = new byte[SIZE];
            var idx = 0;

            for (var i = 0; i < 12; ++i) result[idx++] = VOL_NAME[i];
            result[idx++] = DIR_SIZE;
            for (var i = 0; i < 4; ++i) result[idx++] = DIR_CHECK[i];
            for (var i = 0; i < 4; ++i) result[idx++] = VOL_SIZE[i];
            for (var i = 0; i < 2; ++i) result[idx++] = RESERVED[i];
            for (var i = 0; i < 3; ++i) result[idx++] = CREATION_DATE[i];

            return result;
        }
    }
}
