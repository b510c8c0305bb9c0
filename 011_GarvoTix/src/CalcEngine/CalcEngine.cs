/*
 * Declares the token identifiers (comparisons, arithmetic, grouping, separators, end marker,
 * atoms) and token categories, a delegate for engine functions that take a list of Expression
 * arguments and return an object, and an interface for anything that can hand back a value.
 */
using GarvoTix;
using System;
using System.Collections.Generic;

namespace CalcEngine
{
    internal enum TKID
    {
        GT,   // >
        LT,   // <
        GE,   // >= 
        LE,   // <=
        EQ,   // ==
        NE,   // <>
        ADD,  // + 
        SUB,  // -
        MUL,  // *
        DIV,  // /
        DIVINT, // \ integer div
        MOD,  // Modulus
        POWER,// ^
        OPEN, // (
        CLOSE,// )
        END,  // end of expression
        COMMA, // ,
        PERIOD, // .
        ATOM, // atomic token

    }

    internal enum TKTYPE
    {
        COMPARE, // Comparison >,<,etc
        ADDSUB,  // +,-
        MULDIV, // *,/,%
        POWER, // ^
        GROUP, // ( or )
        LITERAL, // string or number
        IDENTIFIER // variable, function identifier
    }





    public delegate object CalcEngineFunction(List<Expression> parms);

    public interface IValueObject
    {
         object GetValue();
    }
}
