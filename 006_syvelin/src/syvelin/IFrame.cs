using System;

namespace syvelin
{
	namespace Eden
	{
		/// <summary>
		/// The public members of Frame.
		/// </summary>
		public interface IFrame
		{
			byte chk { get; }
			bool hasValidChk { get; }
			bool isSmall { get; }
			byte[] bufferPtr { get; }
			uint bufferSize { get; }
			EProtocolDataFrameScope scope { get; }
			EValue typeValue { get; }
			uint parameterID { get; }
			uint dataPtrIndex { get; }
			uint dataSize { get; }

			string Dump(int maxDataLength = 32);
			uint[] GetDataAsUInt32Array();
			byte[] GetDataAsByteArray();
			bool GetAsBool();
			Char GetAsChar();
			byte GetAsUChar();
			Int16 GetAsShort();
			UInt16 GetAsUShort();
			Int32 GetAsInt();
			UInt32 GetAsUInt();
			Int64 GetAsLong();
			UInt64 GetAsULong();
			string GetAsString();
			object GetAsObject();
			float GetAsFloat();
			double GetAsDouble();

			void Reset();
			bool IsCommand(EEveCommand eCmdType);
			bool IsScope(EProtocolDataFrameScope eScopeType);
			int SetFromHeader(byte[] p9bytes);
			void SetFrameScope(EProtocolDataFrameScope scope);
			void SetTypeValue(byte type);
			void SetParameterID(uint prmID);
			void SetParameterID(EEdenSystemParameters sysParameterID);
			void SetAsData(byte[] pData);
			void SetAsBool(bool val);
			void SetAsChar(Char val);
			void SetAsUChar(byte val);
			void SetAsShort(Int16 val);
			void SetAsUShort(UInt16 val);
			void SetAsInt(Int32 val);
			void SetAsUInt(UInt32 val);
			void SetAsLong(Int64 val);
			void SetAsULong(UInt64 val);
			void SetAsFloat(float val);
			void SetAsDouble(double val);
			void SetAsString(string str);
			int SetValueWithCast(object val);
		}
	}
}
