using System.Collections.Generic;
using System.Linq;


/// <summary>
/// Scanning helpers that move the index passed by ref. GetValue and ParseAttributes read str[i]
/// with no length check, so the text must not end inside a tag.
/// </summary>
class NanoXMLBase
{
    // return true if the character is white space
    protected static bool IsSpace(char c)
    {
        return c == ' ' || c == '\t' || c == '\n' || c == '\r';
    }

    // Skip white space and comments in the string from index.
    // Leave index pointing at the next non-space character,
    // or at the end of the string if there is nothing left but space.
    protected static void SkipSpaces(string str, ref int i)
    {
        for (; i < str.Length; ++i)
        {
            // if its not space, its our token
            if (!IsSpace(str[i]))
            {
                // if its a start of comment, skip over the comment
                if (str[i] == '<' && i + 4 < str.Length
                    && str[i + 1] == '!' && str[i + 2] == '-' && str[i + 3] == '-')
                {
                    i += 4;
                    while (i + 2 < str.Length && (str[i] != '-' || str[i + 1] != '-'))
                        ++i;
                    // This lands on the closing '>', and the loop's ++i then steps past it. For an
                    // unclosed comment, i ends at or past the end and the loop stops.
                    i += 2;
                    continue;
                }
                return;
            }
        }
    }

    // Get string value starting at index, and altering
    // index to point immediately following the item parsed.
    // The item could be either a <b>'quoted string'</b> or a
    // <b>token</b> ended with character <b>endChar</b>.
    // An optional second end-character can also be passed in.
    protected static string GetValue(string str, ref int i, char endChar, char endChar2, bool stopOnSpace)
    {
        int start = i;
        // Stops at the first end character and does not consume it. '\0' as endChar2 means there
        // is no second stop character. The text must contain a stop character.
        while ((!stopOnSpace || !IsSpace(str[i])) && str[i] != endChar && str[i] != endChar2)
            ++i;
        return str.Substring(start, i - start);
    }

    // Returns true if the given character is a valid quote character.
    protected static bool IsQuote(char c)
    {
        return c == '"' || c == '\'';
    }

    // Parse the attributes that may be present starting at index,
    // and alter index to point to character immediately following the tokens.
    // Can stop at either of two characters passed it (such as '?' and '>'),
    // or at any non-space character if null values are passed.
    // Returns the first token immediately following, which will be the
    // name of a tag if this is called from parseTag or the value of a
    // key/value pair from parseDeclarations.
    protected static string ParseAttributes(string str,
                                                   ref int i, List<NanoXMLAttribute> attributes, char endChar, char endChar2)
    {
        SkipSpaces(str, ref i);
        // The first token, such as the tag name, ends at a space or an end character.
        string name = GetValue(str, ref i, endChar, endChar2, true);
        SkipSpaces(str, ref i);

        // while we dont see either endChar - either 1st or 2nd if it was provided
        while (str[i] != endChar && str[i] != endChar2)
        {
            // look for an attribute name
            string key = GetValue(str, ref i, '=', '\0', true);
            // skip white space and the '=' character
            SkipSpaces(str, ref i);
            // Steps over one character, which is taken to be '=' without being checked.
            ++i;
            SkipSpaces(str, ref i);
            // accept either ' or " for quoting the value
            char quote = str[i];
            if (!IsQuote(quote))
                throw new XMLParsingException("Unexpected token after " + key);
            ++i;
            // The opening quote also ends the value, so a value can hold the other quote kind, for
            // example 'a"b'.
            string value = GetValue(str, ref i, quote, '\0', false);
            // Steps past the closing quote.
            ++i;

            // add an attribute for the name value pair
            attributes.Add(new NanoXMLAttribute(key, value));

            // to see if there are more attributes or return the name
            SkipSpaces(str, ref i);
        }

        return name;
    }
}
