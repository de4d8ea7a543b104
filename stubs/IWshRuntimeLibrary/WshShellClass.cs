// Stand-in for Interop.IWshRuntimeLibrary.dll, the Windows Script Host interop that the discovery
// app loads by reflection to read Start Menu shortcuts. It holds only the members the app calls:
// WshShellClass.CreateShortcut and the TargetPath, WorkingDirectory and Arguments of IWshShortcut,
// read from an existing .lnk file in the Shell Link binary format. Nothing is ever written.
using System;
using System.IO;
using System.Text;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; }
        string WorkingDirectory { get; }
        string Arguments { get; }
    }

    public class WshShellClass
    {
        public object CreateShortcut(string PathLink)
        {
            return new ShellLink(File.ReadAllBytes(PathLink));
        }
    }

    /// <summary>
    /// Reads the header's flags, skips the item ID list, takes the target from the link info's
    /// local base path and common path suffix, and the working folder and arguments from the
    /// string data that follows.
    /// </summary>
    class ShellLink : IWshShortcut
    {
        const int HasLinkTargetIDList = 0x1, HasLinkInfo = 0x2, HasName = 0x4, HasRelativePath = 0x8,
            HasWorkingDir = 0x10, HasArguments = 0x20, IsUnicode = 0x80;
        const int HeaderSize = 0x4C;

        public string TargetPath { get; private set; }
        public string WorkingDirectory { get; private set; }
        public string Arguments { get; private set; }

        public ShellLink(byte[] data)
        {
            if (data.Length < HeaderSize || BitConverter.ToInt32(data, 0) != HeaderSize)
            {
                throw new InvalidDataException("Not a shell link file.");
            }

            int flags = BitConverter.ToInt32(data, 0x14);
            int offset = HeaderSize;
            TargetPath = string.Empty;

            if ((flags & HasLinkTargetIDList) != 0)
            {
                offset += 2 + BitConverter.ToUInt16(data, offset);
            }

            if ((flags & HasLinkInfo) != 0)
            {
                int linkInfoSize = BitConverter.ToInt32(data, offset);
                int linkInfoHeaderSize = BitConverter.ToInt32(data, offset + 4);
                int linkInfoFlags = BitConverter.ToInt32(data, offset + 8);
                if ((linkInfoFlags & 0x1) != 0)
                {
                    if (linkInfoHeaderSize >= 0x24)
                    {
                        TargetPath = ReadUnicodeZ(data, offset + BitConverter.ToInt32(data, offset + 0x1C))
                            + ReadUnicodeZ(data, offset + BitConverter.ToInt32(data, offset + 0x20));
                    }
                    else
                    {
                        TargetPath = ReadAnsiZ(data, offset + BitConverter.ToInt32(data, offset + 0x10))
                            + ReadAnsiZ(data, offset + BitConverter.ToInt32(data, offset + 0x18));
                    }
                }
                offset += linkInfoSize;
            }

            bool unicode = (flags & IsUnicode) != 0;
            ReadStringData(data, ref offset, flags, HasName, unicode);
            ReadStringData(data, ref offset, flags, HasRelativePath, unicode);
            WorkingDirectory = ReadStringData(data, ref offset, flags, HasWorkingDir, unicode);
            Arguments = ReadStringData(data, ref offset, flags, HasArguments, unicode);
        }

        static string ReadStringData(byte[] data, ref int offset, int flags, int flag, bool unicode)
        {
            if ((flags & flag) == 0)
            {
                return string.Empty;
            }

            int count = BitConverter.ToUInt16(data, offset);
            int length = unicode ? count * 2 : count;
            string value = (unicode ? Encoding.Unicode : Encoding.Default).GetString(data, offset + 2, length);
            offset += 2 + length;
            return value;
        }

        static string ReadAnsiZ(byte[] data, int start)
        {
            int end = Array.IndexOf(data, (byte)0, start);
            return Encoding.Default.GetString(data, start, end - start);
        }

        static string ReadUnicodeZ(byte[] data, int start)
        {
            int end = start;
            while (data[end] != 0 || data[end + 1] != 0)
            {
                end += 2;
            }
            return Encoding.Unicode.GetString(data, start, end - start);
        }
    }
}
