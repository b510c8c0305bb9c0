// Part of the EVE server stand-in (stubs/EveServer): the frame codec of the EVE protocol as the
// client (006_syvelin Frame.cs) defines it. 9-byte header: byte0 = scope (low nibble) | value type
// bits 0-3 (high nibble); byte1 = value type bits 4-7 (low nibble) | parameter id bits 0-3 (high
// nibble); byte2/3 = parameter id bits 4-19; bytes 4-7 = small value inline or payload size (LE);
// byte8 = XOR of bytes 0-7. Big values (Double, CharString + '\0', BinaryData) follow the header.
using System;
using System.IO;
using System.Text;

namespace EveServer
{
    public enum EValue { UnKnown, Bool, Char, UChar, Short, UShort, Int, UInt, Long, ULong, Float, Double, CharString, BinaryData }

    /// <summary>Scope numbers: the same values as syvelin.EProtocolDataFrameScope.</summary>
    public enum Scope { Read = 0, Write = 1, Response = 2, Physical = 3, WriteVisual = 4 }

    public class EveFrame
    {
        public const int HeaderSize = 9;

        public Scope scope;
        public EValue type;
        public uint id;
        /// <summary>4 inline bytes for small values, the payload for big ones.</summary>
        public byte[] data = new byte[4];

        public static bool IsSmall(EValue t) { return (int)t <= (int)EValue.Float; }

        public byte[] ToBytes()
        {
            bool small = IsSmall(type);
            byte[] b = new byte[HeaderSize + (small ? 0 : data.Length)];
            byte t = (byte)type;
            b[0] = (byte)(((byte)scope & 0x0F) | ((t & 0x0F) << 4));
            b[1] = (byte)(((t >> 4) & 0x0F) | ((id & 0x0F) << 4));
            b[2] = (byte)((id >> 4) & 0xFF);
            b[3] = (byte)((id >> 12) & 0xFF);
            if (small)
                Buffer.BlockCopy(data, 0, b, 4, 4);
            else
                Buffer.BlockCopy(BitConverter.GetBytes((uint)data.Length), 0, b, 4, 4);
            b[8] = Chk(b);
            if (!small)
                Buffer.BlockCopy(data, 0, b, HeaderSize, data.Length);
            return b;
        }

        public static byte Chk(byte[] h) { return (byte)(h[0] ^ h[1] ^ h[2] ^ h[3] ^ h[4] ^ h[5] ^ h[6] ^ h[7]); }

        /// <summary>Reads one frame; null at end of stream. Throws on a bad checksum.</summary>
        public static EveFrame Read(Stream s)
        {
            byte[] h = new byte[HeaderSize];
            if (!ReadAll(s, h, HeaderSize)) return null;
            if (Chk(h) != h[8]) throw new InvalidDataException("bad frame checksum");
            EveFrame f = new EveFrame();
            f.scope = (Scope)(h[0] & 0x0F);
            f.type = (EValue)(((h[0] >> 4) & 0x0F) | ((h[1] & 0x0F) << 4));
            f.id = (((uint)h[1] >> 4) | ((uint)h[2] << 4) | ((uint)h[3] << 12)) & 0xFFFFF;
            if (IsSmall(f.type))
            {
                Buffer.BlockCopy(h, 4, f.data, 0, 4);
            }
            else
            {
                int len = (int)BitConverter.ToUInt32(h, 4);
                f.data = new byte[len];
                if (!ReadAll(s, f.data, len)) return null;
            }
            return f;
        }

        private static bool ReadAll(Stream s, byte[] buf, int len)
        {
            int got = 0;
            while (got < len)
            {
                int n = s.Read(buf, got, len - got);
                if (n <= 0) return false;
                got += n;
            }
            return true;
        }

        // Builders
        public static EveFrame Small(uint id, Scope scope, EValue type, uint raw)
        {
            EveFrame f = new EveFrame { id = id, scope = scope, type = type };
            f.data = BitConverter.GetBytes(raw);
            return f;
        }
        public static EveFrame OfFloat(uint id, Scope scope, float v)
        {
            EveFrame f = new EveFrame { id = id, scope = scope, type = EValue.Float };
            f.data = BitConverter.GetBytes(v);
            return f;
        }
        public static EveFrame OfString(uint id, Scope scope, string v)
        {
            return new EveFrame { id = id, scope = scope, type = EValue.CharString, data = Encoding.UTF8.GetBytes(v + "\0") };
        }
        public static EveFrame OfData(uint id, Scope scope, byte[] v)
        {
            return new EveFrame { id = id, scope = scope, type = EValue.BinaryData, data = v };
        }

        // Readers
        public uint AsUInt() { return IsSmall(type) ? BitConverter.ToUInt32(data, 0) : 0; }
        public float AsFloat() { return BitConverter.ToSingle(data, 0); }
        public string AsString()
        {
            if (type == EValue.CharString) return Encoding.UTF8.GetString(data).Replace("\0", "");
            return ValueText();
        }

        /// <summary>The value as text, the way the console prints it.</summary>
        public string ValueText()
        {
            switch (type)
            {
                case EValue.Bool: return (data[0] != 0).ToString();
                case EValue.Char: return ((char)data[0]).ToString();
                case EValue.UChar: return data[0].ToString();
                case EValue.Short: return BitConverter.ToInt16(data, 0).ToString();
                case EValue.UShort: return BitConverter.ToUInt16(data, 0).ToString();
                case EValue.Int: case EValue.Long: return BitConverter.ToInt32(data, 0).ToString();
                case EValue.UInt: case EValue.ULong: return BitConverter.ToUInt32(data, 0).ToString();
                case EValue.Float: return BitConverter.ToSingle(data, 0).ToString(System.Globalization.CultureInfo.InvariantCulture);
                case EValue.Double: return BitConverter.ToDouble(data, 0).ToString(System.Globalization.CultureInfo.InvariantCulture);
                case EValue.CharString: return Encoding.UTF8.GetString(data).Replace("\0", "");
                case EValue.BinaryData: return BitConverter.ToString(data).Replace("-", " ");
            }
            return "";
        }
    }
}
