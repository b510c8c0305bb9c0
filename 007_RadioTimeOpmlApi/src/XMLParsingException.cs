/*
 * Exception thrown by the NanoXML parser on unexpected tokens.
 */
using System;

class XMLParsingException : Exception
{
    public XMLParsingException(string message)
        : base(message)
    {
    }
}
