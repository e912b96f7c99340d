/*
 * Bit flags for one attribute byte of a directory entry; MainWindow reads NotAFile and
 * PermanentlyProtected.
 */
using System;

namespace AdamDsk
{
    [Flags]
    public enum DirectoryAttributes : byte
    {
        NotAFile = 0x01,
        ExecuteProtect = 0x02,
        FileDeleted = 0x04,
        SystemFile = 0x08,
        UserFile = 0x10,
        ReadProtected = 0x20,
        WriteProtected = 0x40,
        PermanentlyProtected = 0x80
    }
}
