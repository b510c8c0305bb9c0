/*
 * Keeps one EVE frame in a single byte array headed by the nine-byte layout documented on the
 * class, and converts typed values to and from it. Each value setter resizes through
 * adjust_buffer, which keeps bytes 0-3 and writes the payload length, if there is one, into bytes
 * 4-7. The setter then stores the value and recomputes byte 8 last. Small types stay at nine bytes
 * with the value in bytes 4-7, while the string, double and binary setters append a payload.
 * Incoming data goes through SetFromHeader, which checks the header and grows the array to the
 * announced length; the getters then read according to typeValue.
 */
using System;
using System.Text;

namespace syvelin
{
	namespace Eden
	{
		/// <summary>
		/// EVE Frame Class
		/// Protocol : byte[9] {8 bytes EVENT_DATA, 1 bytes CHK}
		/// {
		///		EVENT_DATA : byte 0 1 2 3 4 5 6 7
		///		 byte0 : {4 bits EValue typeValue[0:3], 4 bits Event scope[0:3]}}
		///		 byte1 : {4 bits EValue typeValue[3:4], 4 bits Event ParameterID[0:3]}}
		///		 byte2 : {8 bits Event ParameterID[4:12]}}
		///		 byte3 : {8 bits Event ParameterID[12:20]}}
		///		 byte4 : {8 bits Event DataSize[0:8]}}
		///		 byte5 : {8 bits Event DataSize[8:16]}}
		///		 byte6 : {8 bits Event DataSize[16:24]}}
		///		 byte7 : {8 bits Event DataSize[24:32]}}
		///		[
		///		 {data_ptr[0]}},
		///		 {data_ptr[1]}},
		///		 {data_ptr[2]}},
		///		 {data_ptr[3]}},
		///		 {data_ptr[4:DataSize]}}
		///		]
		///	
		///		CHK {byte8 = byte0 ^ byte1 ^ byte2 ^ byte3 ^ byte4 ^ byte5 ^ byte6 ^ byte7}
		///	}
		/// </summary>
		public class Frame : IFrame
		{
			public static uint headerSize {
				get { return _S_HEADER_SIZE; }
			}

			// The Static Function Has Be Used For Data Parsing
			public static byte GetChk(byte[] p8)	{ return (byte)(p8[0] ^ p8[1] ^ p8[2] ^ p8[3] ^ p8[4] ^ p8[5] ^ p8[6] ^ p8[7]); }
			public static EProtocolDataFrameScope GetScope(byte byte0) { return (EProtocolDataFrameScope)(byte0 & 0x0F); }
			/// <summary>
			/// The type is split across two nibbles: bits 0-3 come from the high nibble of byte0
			/// and bits 4-7 from the low nibble of byte1. For type 0x2A, byte0 carries 0xA in its
			/// top half and byte1 carries 0x2 in its bottom half.
			/// </summary>
			public static EValue GetTypeValue(byte byte0, byte byte1) { return (EValue)((byte)((byte0 >> 4) & 0x0F) | (byte)((byte1 & 0x0F) << 4)); }
			/// <summary>
			/// Parameter IDs are 20 bits: the high nibble of byte1 gives bits 0-3, bytes 2 and 3
			/// give the rest, and the mask drops anything above bit 19.
			/// </summary>
			public static uint GetParameterID(byte byte1, byte byte2, byte byte3) { return (((uint)Globals.MakeWord(byte2, byte3) << 4) | (uint)(byte1 >> 4)) & 0xFFFFF; }
			public static uint GetDataSize(byte byte4, byte byte5, byte byte6, byte byte7) { return Globals.MakeDWord(Globals.MakeWord(byte4, byte5), Globals.MakeWord(byte6, byte7)); }
			/// <summary>
			/// Depends on the numeric order of EValue: every type at or below Float counts as small
			/// and is held inside bytes 4-7.
			/// </summary>
			public static bool IsSmall(EValue typeValue)
			{
				bool retVal = false;
				if((uint)typeValue <= (uint)EValue.Float)
				{
					retVal = true;
				}
				return retVal;
			}
			public string Dump(int maxDataLength = 32)
			{
				string sRes = "[" + (this.isSmall ? "Small" : "Big") + "]";
				sRes += "[" + this.scope.ToString() + "]";
				sRes += "[" + this.typeValue.ToString() + "]";

				uint iCmdID = this.parameterID;
				// IDs strictly between 1000000 and 1010000 print as EEdenSystemParameters names
				// and IDs above 1010000 as EEveCommand names. The bounds themselves, for example
				// exactly 1010000, fall through to the plain numeric form.
				if(iCmdID > 1000000 && iCmdID < 1010000)
				{
					sRes += "[" + ((EEdenSystemParameters)iCmdID).ToString() + "]";
				}
				else if(iCmdID > 1010000)
				{
					sRes += "[" + ((EEveCommand)iCmdID).ToString() + "]";
				}
				else
				{
					sRes += "[id][" + iCmdID + "]";
				}
				
				sRes += "[size][" + this.dataSize.ToString() + "]";
				sRes += string.Format("[chk][0x{0:X2}][", chk);
				if(this.typeValue == EValue.BinaryData)
				{
					// Prints binary payloads as hex. The loop appends "..." and stops right after
					// printing index maxDataLength, so with the default 32 at most 33 bytes
					// appear.
					uint nTotal = this.dataSize;
					for(uint i=0; i<nTotal ; ++i)
					{
						sRes += string.Format("0x{0:X2} ", this.bufferPtr[this.dataPtrIndex + i]);
						if(i == maxDataLength)
						{
							sRes += "...";
							break;
						}
					}
				}
				else
				{
					// Other types print through GetAsObject; a null result adds nothing.
					sRes += this.GetAsObject()?.ToString();
				}
				sRes += "]";
				return sRes;
			}

			public byte chk {
				get { return this.m_pBuffer[8]; }
			}
			public bool hasValidChk {
				get { return this.m_pBuffer[8] == GetChk(this.m_pBuffer) ? true : false; }
			}
			public bool isSmall {
				get { return IsSmall(this.typeValue); }
			}
			public byte[] bufferPtr {
				get { return this.m_pBuffer; }
			}
			public uint bufferSize {
				get { return (uint)this.m_pBuffer.Length; }
			}
			public EProtocolDataFrameScope scope {
				get { return GetScope(this.m_pBuffer[0]); }
			}
			public EValue typeValue {
				get { return GetTypeValue(this.m_pBuffer[0], this.m_pBuffer[1]); }
			}
			public uint parameterID {
				get { return GetParameterID(this.m_pBuffer[1], this.m_pBuffer[2], this.m_pBuffer[3]); }
			}
			/// <summary>
			/// A nine-byte frame keeps its value in bytes 4-7, so reading starts at index 4 with a
			/// reported size of 4. Longer frames start at index 9 and take their size from bytes
			/// 4-7.
			/// </summary>
			public uint dataPtrIndex {
				get { return this.m_pBuffer.Length > headerSize ? headerSize : 4; }
			}
			public uint dataSize {
				get { return this.m_pBuffer.Length > headerSize ? GetDataSize(this.m_pBuffer[4], this.m_pBuffer[5], this.m_pBuffer[6], this.m_pBuffer[7]) : 4; }
			}

			public uint[] GetDataAsUInt32Array()
			{
				if(this.typeValue == EValue.BinaryData)
				{
					// Only whole 32-bit words are read: 10 payload bytes give 2 values and the
					// last 2 bytes are ignored.
					uint[] values = new uint[this.dataSize / 4];

					for(int i=0 ; i<values.Length ; ++i)
					{
						values[i] = BitConverter.ToUInt32(this.m_pBuffer, ((int)this.dataPtrIndex + (i * 4)));
					}

					return values;
				}
				return null;
			}
			public byte[] GetDataAsByteArray()
			{
				if(this.typeValue == EValue.BinaryData)
				{
					// Copies dataSize bytes starting at the payload; non-binary frames return
					// null.
					byte[] values = new byte[this.dataSize/1];

					for(int i=0 ; i<values.Length ; ++i)
					{
						values[i] = this.m_pBuffer[this.dataPtrIndex + i];
					}

					return values;
				}
				return null;
			}
			/// <summary>
			/// Bool, char and uchar read byte 4 directly, which matches the nine-byte small layout.
			/// </summary>
			public bool GetAsBool() { return this.m_pBuffer[4] > 0 ? true : false; }
			public Char GetAsChar() { return (Char)(this.m_pBuffer[4]); }
			public byte GetAsUChar() { return this.m_pBuffer[4]; }
			/// <summary>
			/// These read through BitConverter, which uses the platform byte order, while the
			/// setters write the least significant byte first.
			/// </summary>
			public Int16 GetAsShort() { return BitConverter.ToInt16(this.m_pBuffer, (int)this.dataPtrIndex); }
			public UInt16 GetAsUShort() { return BitConverter.ToUInt16(this.m_pBuffer, (int)this.dataPtrIndex); }
			public Int32 GetAsInt() { return BitConverter.ToInt32(this.m_pBuffer, (int)this.dataPtrIndex); }
			public UInt32 GetAsUInt() { return BitConverter.ToUInt32(this.m_pBuffer, (int)this.dataPtrIndex); }
			public Int64 GetAsLong() { return BitConverter.ToInt32(this.m_pBuffer, (int)this.dataPtrIndex); }
			public UInt64 GetAsULong() { return BitConverter.ToUInt32(this.m_pBuffer, (int)this.dataPtrIndex); }
			public string GetAsString()
			{
				// Types not matched below return the text UnKnown.
				string sRes = "UnKnown";
				switch(this.typeValue)
				{
					case EValue.CharString : 
						// Decodes every byte after the header as UTF-8 and removes all NUL
						// characters, including the terminator that SetAsString appends.
						sRes = Encoding.UTF8.GetString(this.m_pBuffer , (int)headerSize , this.m_pBuffer.Length - (int)headerSize).Replace("\0", "");
						break;
					case EValue.Bool :
						sRes = this.GetAsBool().ToString();
						break;
					case EValue.Char :
						sRes = this.GetAsChar().ToString();
						break;
					case EValue.Double :
						sRes = this.GetAsDouble().ToString();
						break;
					case EValue.Float :
						sRes = this.GetAsFloat().ToString();
						break;
					case EValue.Int :
						sRes = this.GetAsInt().ToString();
						break;
					case EValue.Long :
						sRes = this.GetAsLong().ToString();
						break;
					case EValue.Short :
						sRes = this.GetAsShort().ToString();
						break;
					case EValue.UChar :
						sRes = this.GetAsUChar().ToString();
						break;
					case EValue.UInt :
						sRes = this.GetAsUInt().ToString();
						break;
					case EValue.ULong :
						sRes = this.GetAsULong().ToString();
						break;
					case EValue.UShort :
						sRes = this.GetAsUShort().ToString();
						break;
					// Binary data becomes space-separated hex with no length limit, unlike the
					// capped output of Dump.
					case EValue.BinaryData :
						sRes = "";
						uint nTotal = this.dataSize;
						for(uint i=0; i<nTotal ; ++i)
						{
							sRes += string.Format("0x{0:X2} ", this.bufferPtr[this.dataPtrIndex + i]);
						}
						break;
				}
				return sRes;
			}
			public object GetAsObject()
			{
				object res = null;
				switch(this.typeValue)
				{
					case EValue.CharString : 
						// Decodes the payload minus its last byte, which SetAsString fills with
						// the terminating NUL, then strips any remaining NULs.
						res = Encoding.UTF8.GetString(this.m_pBuffer , (int)headerSize , this.m_pBuffer.Length - (int)headerSize - 1).Replace("\0", "");
						break;
					case EValue.Bool :
						res = GetAsBool();
						break;
					case EValue.Char :
						res = GetAsChar();
						break;
					case EValue.Double :
						res = GetAsDouble();
						break;
					case EValue.Float :
						res = GetAsFloat();
						break;
					case EValue.Int :
						res = GetAsInt();
						break;
					case EValue.Long :
						res = GetAsLong();
						break;
					case EValue.Short :
						res = GetAsShort();
						break;
					case EValue.UChar :
						res = GetAsUChar();
						break;
					case EValue.UInt :
						res = GetAsUInt();
						break;
					case EValue.ULong :
						res = GetAsULong();
						break;
					case EValue.UShort :
						res = GetAsUShort();
						break;
					case EValue.BinaryData :
						uint nTotal = this.dataSize;
						// A fresh array is returned, so changing it does not touch the frame
						// buffer.
						var data = new byte[nTotal];
						for(uint i=0 ; i<nTotal ; ++i)
						{
							data[i] = this.bufferPtr[this.dataPtrIndex + i];
						}
						res = data;
						break;
				}
				return res;
			}
			public float GetAsFloat() { return BitConverter.ToSingle(this.m_pBuffer, (int)this.dataPtrIndex); }
			public double GetAsDouble()
			{
				// Doubles do not fit in bytes 4-7, so they are read from the payload right after
				// the header; every other type gives 0.
				if(this.typeValue == EValue.Double)
				{
					return BitConverter.ToDouble(this.m_pBuffer, (int)headerSize);
				}
				return 0;
			}


			// Interface Object Methodes
			private byte[] m_pBuffer = new byte[headerSize];
			// Constructor & Destructor & Memory Operators & Comparators
			public Frame()
			{
				// Leaves a nine-byte all-zero header with a matching checksum.
				this.reset_buffer(headerSize);
				this.m_pBuffer[8] = GetChk(this.m_pBuffer);
			}
			// Implements IFrame
			public void Reset()
			{
				this.reset_buffer(headerSize);
				this.m_pBuffer[8] = GetChk(this.m_pBuffer);
			}
			public bool IsCommand(EEveCommand eCmdType)
			{
				return this.parameterID == (uint)eCmdType ? true : false;
			}
			public bool IsScope(EProtocolDataFrameScope eScopeType)
			{
				return this.scope == eScopeType ? true : false;
			}
			/// <summary>
			/// Returns 1 when the input is not exactly nine bytes. It returns 2 after logging a
			/// checksum mismatch, leaving the copied header in place. It returns 0 once the header
			/// is accepted and the buffer has grown to the announced payload size.
			/// </summary>
			public int SetFromHeader(byte[] p9bytes)
			{
				if(p9bytes.Length == headerSize)
				{
					// Shrinks any earlier, larger buffer back to nine bytes before the header is
					// copied in.
					this.reset_buffer(headerSize);
					Buffer.BlockCopy(p9bytes, 0, this.m_pBuffer, 0, (int)headerSize);
					if(this.hasValidChk == false)
					{
						Console.WriteLine("[Invalid Checksum][" + (this.isSmall ? this.Dump(32) : BitConverter.ToString(this.m_pBuffer)) + "]");
						return 2;
					}
					this.reinterpret_frame();
					return 0;		
				}
				return 1;
			}
			public void SetFrameScope(EProtocolDataFrameScope scope)
			{
				// Replaces only the low nibble of byte0; the high nibble, which holds type bits,
				// is kept.
				this.m_pBuffer[0] = (byte)(((byte)scope & 0x0F) | (this.m_pBuffer[0] & 0xF0));
				this.m_pBuffer[8] = GetChk(this.m_pBuffer);
			}
			public void SetTypeValue(byte type)
			{
				// The byte cast keeps only the low nibble of type in the upper half of byte0, and
				// type >> 4 goes into the low nibble of byte1, leaving the ID nibble of byte1
				// intact.
				this.m_pBuffer[0] = (byte)((this.m_pBuffer[0] & 0x0F) | (type << 4));
				this.m_pBuffer[1] = (byte)((this.m_pBuffer[1] & 0xF0) | (type >> 4));
				this.m_pBuffer[8] = GetChk(this.m_pBuffer);
			}
			public void SetParameterID(uint prmID)
			{
				// Worked example for 0x12345: the bytes 45 23 01 give byte1 a high nibble of 5,
				// byte2 0x34 and byte3 0x12; bits above 19 are dropped.
				var bits = BitConverter.GetBytes(prmID);
				this.m_pBuffer[1] = (byte)((this.m_pBuffer[1] & 0x0F) | ((bits[0]) << 4));
				this.m_pBuffer[2] = (byte)((bits[0] >> 4) | ((bits[1]) << 4));
				this.m_pBuffer[3] = (byte)((bits[1] >> 4) | ((bits[2]) << 4));
				this.m_pBuffer[8] = GetChk(this.m_pBuffer);
			}
			public void SetParameterID(EEdenSystemParameters sysParameterID)
			{
				this.SetParameterID((uint)sysParameterID);
			}
			public void SetAsData(byte[]  pData)
			{
				// The resize writes the payload length into bytes 4-7 and keeps bytes 0-3; the
				// type and the payload follow.
				this.adjust_buffer((uint)(headerSize + pData.Length));
				this.SetTypeValue((byte)EValue.BinaryData);
				Buffer.BlockCopy(pData, 0, this.m_pBuffer, (int)headerSize, pData.Length);
				this.m_pBuffer[8] = GetChk(this.m_pBuffer);
			}
			public void SetAsBool(bool val)
			{
				this.adjust_buffer(headerSize);
				this.SetTypeValue((byte)EValue.Bool);
				// The small value sits in bytes 4-7, with the unused bytes 5-7 set to zero.
				this.m_pBuffer[4] = val ? (byte)1 : (byte)0;
				this.m_pBuffer[5] = this.m_pBuffer[6] = this.m_pBuffer[7] = 0;
				this.m_pBuffer[8] = GetChk(this.m_pBuffer);
			}
			public void SetAsChar(Char val)
			{
				this.adjust_buffer(headerSize);
				this.SetTypeValue((byte)EValue.Char);
				this.m_pBuffer[4] = (byte)val;
				this.m_pBuffer[5] = this.m_pBuffer[6] = this.m_pBuffer[7] = 0;
				this.m_pBuffer[8] = GetChk(this.m_pBuffer);
			}
			public void SetAsUChar(byte val)
			{
				this.adjust_buffer(headerSize);
				this.SetTypeValue((byte)EValue.UChar);
				this.m_pBuffer[4] = val;
				this.m_pBuffer[5] = this.m_pBuffer[6] = this.m_pBuffer[7] = 0;
				this.m_pBuffer[8] = GetChk(this.m_pBuffer);
			}
			public void SetAsShort(Int16 val)
			{
				this.adjust_buffer(headerSize);
				this.SetTypeValue((byte)EValue.Short);
				this.m_pBuffer[4] = (byte)(val & 0xFF);
				// For a negative value, >> 8 sign-extends and the byte cast keeps bits 8-15, so -2
				// is stored as FE FF.
				this.m_pBuffer[5] = (byte)(val >> 8);
				this.m_pBuffer[6] = this.m_pBuffer[7] = 0;
				this.m_pBuffer[8] = GetChk(this.m_pBuffer);
			}
			public void SetAsUShort(UInt16 val)
			{
				this.adjust_buffer(headerSize);
				this.SetTypeValue((byte)EValue.UShort);
				this.m_pBuffer[4] = (byte)(val & 0xFF);
				this.m_pBuffer[5] = (byte)(val >> 8);
				this.m_pBuffer[6] = this.m_pBuffer[7] = 0;
				this.m_pBuffer[8] = GetChk(this.m_pBuffer);
			}
			public void SetAsInt(Int32 val)
			{
				this.adjust_buffer(headerSize);
				this.SetTypeValue((byte)EValue.Int);
				this.m_pBuffer[4] = (byte)(val & 0xFF);
				this.m_pBuffer[5] = (byte)(val >> 8);
				this.m_pBuffer[6] = (byte)(val >> 16);
				this.m_pBuffer[7] = (byte)(val >> 24);
				this.m_pBuffer[8] = GetChk(this.m_pBuffer);
			}
			public void SetAsUInt(UInt32 val)
			{
				this.adjust_buffer(headerSize);
				this.SetTypeValue((byte)EValue.UInt);
				this.m_pBuffer[4] = (byte)(val & 0xFF);
				this.m_pBuffer[5] = (byte)(val >> 8);
				this.m_pBuffer[6] = (byte)(val >> 16);
				this.m_pBuffer[7] = (byte)(val >> 24);
				this.m_pBuffer[8] = GetChk(this.m_pBuffer);
			}
			public void SetAsLong(Int64 val)
			{
				this.adjust_buffer(headerSize);
				this.SetTypeValue((byte)EValue.Long);
				// Only the low 32 bits of val are written, as bytes 4-7.
				this.m_pBuffer[4] = (byte)(val & 0xFF);
				this.m_pBuffer[5] = (byte)(val >> 8);
				this.m_pBuffer[6] = (byte)(val >> 16);
				this.m_pBuffer[7] = (byte)(val >> 24);
				this.m_pBuffer[8] = GetChk(this.m_pBuffer);
			}
			public void SetAsULong(UInt64 val)
			{
				this.adjust_buffer(headerSize);
				this.SetTypeValue((byte)EValue.ULong);
				this.m_pBuffer[4] = (byte)(val & 0xFF);
				this.m_pBuffer[5] = (byte)(val >> 8);
				this.m_pBuffer[6] = (byte)(val >> 16);
				this.m_pBuffer[7] = (byte)(val >> 24);
				this.m_pBuffer[8] = GetChk(this.m_pBuffer);
			}
			public void SetAsFloat(float val)
			{
				this.adjust_buffer(headerSize);
				this.SetTypeValue((byte)EValue.Float);
				var bits = BitConverter.GetBytes(val);
				this.m_pBuffer[4] = bits[0];
				this.m_pBuffer[5] = bits[1];
				this.m_pBuffer[6] = bits[2];
				this.m_pBuffer[7] = bits[3];
				this.m_pBuffer[8] = GetChk(this.m_pBuffer);
			}
			public void SetAsDouble(double val)
			{
				// Doubles take an 8-byte payload, so the buffer becomes 17 bytes and bytes 4-7
				// hold the length 8.
				this.adjust_buffer(headerSize + 8);
				this.SetTypeValue((byte)EValue.Double);
				var bits = BitConverter.GetBytes(val);
				this.m_pBuffer[headerSize] = bits[0];
				this.m_pBuffer[headerSize + 1] = bits[1];
				this.m_pBuffer[headerSize + 2] = bits[2];
				this.m_pBuffer[headerSize + 3] = bits[3];
				this.m_pBuffer[headerSize + 4] = bits[4];
				this.m_pBuffer[headerSize + 5] = bits[5];
				this.m_pBuffer[headerSize + 6] = bits[6];
				this.m_pBuffer[headerSize + 7] = bits[7];
				this.m_pBuffer[8] = GetChk(this.m_pBuffer);
			}
			public void SetAsString(string str)
			{
				// Encapsulate The Data
				var enc = new UTF8Encoding();
				// The appended NUL makes "abc" four bytes, which gives a 13-byte buffer with
				// length 4 in bytes 4-7.
				byte[] data = enc.GetBytes(str + "\0");
				// Resize The Frame
				this.adjust_buffer((uint)((int)headerSize + data.Length));
				this.SetTypeValue((byte)EValue.CharString);
				Buffer.BlockCopy(data, 0, this.m_pBuffer, (int)headerSize, data.Length);
				this.m_pBuffer[8] = GetChk(this.m_pBuffer);
			}
			/// <summary>
			/// Dispatches on the type already in the header, so SetTypeValue or an earlier setter
			/// must run first. Returns -1 for null or an unlisted type and 0 otherwise. The
			/// unboxing casts throw InvalidCastException when the boxed type differs, for example a
			/// boxed int for a Long frame.
			/// </summary>
			public int SetValueWithCast(object val)
			{
				if(val == null) { return -1; }
				switch(this.typeValue)
				{
					case EValue.CharString : this.SetAsString(val.ToString()); break;
					case EValue.Bool : this.SetAsBool((bool)val); break;
					case EValue.Char : this.SetAsChar((char)val); break;
					case EValue.Double : this.SetAsDouble((double)val); break;
					case EValue.Float : this.SetAsFloat((float)val); break;
					case EValue.Int : this.SetAsInt((Int32)val); break;
					case EValue.Long : this.SetAsLong((Int64)val); break;
					case EValue.Short : this.SetAsShort((Int16)val); break;
					case EValue.UChar : this.SetAsUChar((byte)val); break;
					case EValue.UInt : this.SetAsUInt((UInt32)val); break;
					case EValue.ULong : this.SetAsULong((UInt64)val); break;
					case EValue.UShort : this.SetAsUShort((UInt16)val); break;
					case EValue.BinaryData : this.SetAsData(Utility.BinaryFormatter(val)); break;
					default : return -1;
				}
				return 0;
			}

			// Private Interface Methods
			private byte[] reset_buffer(uint size)
			{
				// At the same size the buffer is zeroed in place and bytes 4-7 get no length.
				// Otherwise a new array of at least nine bytes is made, with size minus nine
				// stored least significant byte first: size 14 writes 05 00 00 00.
				if(size == this.m_pBuffer.Length)
				{
					for(uint i=0 ; i<size ; ++i)
					{
						this.m_pBuffer[i] = 0;
					}
					return this.m_pBuffer;
				}

				if(size < headerSize) { size = headerSize; }
				this.m_pBuffer = new byte[size];
				for(uint i=0 ; i<size ; ++i)
				{
					this.m_pBuffer[i] = 0;
				}
				if(size > headerSize)
				{
					uint frameSize = (uint)(size - headerSize);
					this.m_pBuffer[4] = (byte)(frameSize & 0xFF);
					this.m_pBuffer[5] = (byte)(frameSize >> 8);
					this.m_pBuffer[6] = (byte)(frameSize >> 16);
					this.m_pBuffer[7] = (byte)(frameSize >> 24);
				}
				return this.m_pBuffer;
			}
			private byte[] adjust_buffer(uint size)
			{
				// At the same size it returns at once and keeps the existing payload and length;
				// any other size zeroes everything except bytes 0-3.
				if(size == this.m_pBuffer.Length) { return this.m_pBuffer; }
				// Save The ScoppeType
				byte[] scopeType = new byte[4]
				{
					this.m_pBuffer[0], this.m_pBuffer[1], this.m_pBuffer[2], this.m_pBuffer[3]
				};
				// Restore It After Resize
				this.reset_buffer(size);
				this.m_pBuffer[0] = scopeType[0];
				this.m_pBuffer[1] = scopeType[1];
				this.m_pBuffer[2] = scopeType[2];
				this.m_pBuffer[3] = scopeType[3];
				return this.m_pBuffer;
			}
			private bool reinterpret_frame()
			{
				// Small frames need no payload. Otherwise the buffer grows to nine plus the
				// announced length, with the payload zeroed and byte 8 recomputed. A length of 0
				// leaves the nine-byte buffer as it is.
				if(this.isSmall) { return true; }
				uint len = Frame.GetDataSize(this.m_pBuffer[4], this.m_pBuffer[5], this.m_pBuffer[6], this.m_pBuffer[7]);
				this.adjust_buffer((uint)(Frame._S_HEADER_SIZE + len));
				this.m_pBuffer[8] = GetChk(this.m_pBuffer);
				return true;
			}

			// Members - Static
			private static uint _S_HEADER_SIZE = 9;
		}
	}
}
