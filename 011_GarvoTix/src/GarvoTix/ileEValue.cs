/*
 * Lists value kinds, from unknown (zero) through signed and unsigned integers and floating types
 * to strings and binary data.
 */
namespace GarvoTix
{
    public enum ileEValue
    {
        ileValue_UnKnown,
        ileValue_Bool,
        ileValue_Char,
        ileValue_UChar,
        ileValue_Short,
        ileValue_UShort,
        ileValue_Int,
        ileValue_UInt,
        ileValue_Long,
        ileValue_ULong,
        ileValue_Float,
        ileValue_Double,
        ileValue_CharString,
        ileValue_BinaryData
    }
}
