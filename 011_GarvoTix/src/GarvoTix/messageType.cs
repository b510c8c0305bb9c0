/*
 * Kinds of message: plain string, value or measure.
 */
using System;

namespace GarvoTix
{
    internal enum messageType
    {
        String,
        Value,
        Measure
    }
}
