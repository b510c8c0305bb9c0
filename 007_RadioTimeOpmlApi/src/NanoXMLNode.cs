using System.Collections.Generic;
using System.Text;


/// <summary>
/// One element of a Nano XML document: its name as written (prefix kept, e.g. "dc:title"), its
/// attributes, its child elements and its text. The text is taken as it stands (entities are not
/// decoded) and trimmed; CDATA content is added to it, comments and processing instructions are
/// skipped.
/// </summary>
class NanoXMLNode : NanoXMLBase
{
    string name;
    string value;
    List<NanoXMLNode> subNodes = new List<NanoXMLNode>();
    List<NanoXMLAttribute> attributes = new List<NanoXMLAttribute>();

    /// <summary>
    /// Parses the element whose name starts at index (just after its '<') and leaves index just
    /// after its closing tag.
    /// </summary>
    internal NanoXMLNode(string str, ref int i)
    {
        name = ParseAttributes(str, ref i, attributes, '>', '/');

        // empty element <name ... />
        if (str[i] == '/')
        {
            ++i;
            if (str[i] != '>')
                throw new XMLParsingException("Expected '>' after '/' in " + name);
            ++i;
            return;
        }
        ++i;

        StringBuilder text = new StringBuilder();
        while (true)
        {
            int start = i;
            while (i < str.Length && str[i] != '<')
                ++i;
            text.Append(str, start, i - start);

            if (i >= str.Length)
                throw new XMLParsingException("Missing closing tag of " + name);

            if (string.CompareOrdinal(str, i, "</", 0, 2) == 0)
            {
                i += 2;
                string closing = GetValue(str, ref i, '>', '\0', true);
                SkipSpaces(str, ref i);
                if (closing != name || i >= str.Length || str[i] != '>')
                    throw new XMLParsingException("Closing tag " + closing + " does not match " + name);
                ++i;
                break;
            }
            else if (string.CompareOrdinal(str, i, "<!--", 0, 4) == 0)
            {
                int end = str.IndexOf("-->", i + 4);
                if (end < 0)
                    throw new XMLParsingException("Unclosed comment in " + name);
                i = end + 3;
            }
            else if (string.CompareOrdinal(str, i, "<![CDATA[", 0, 9) == 0)
            {
                int end = str.IndexOf("]]>", i + 9);
                if (end < 0)
                    throw new XMLParsingException("Unclosed CDATA in " + name);
                text.Append(str, i + 9, end - (i + 9));
                i = end + 3;
            }
            else if (string.CompareOrdinal(str, i, "<?", 0, 2) == 0)
            {
                int end = str.IndexOf("?>", i + 2);
                if (end < 0)
                    throw new XMLParsingException("Unclosed declaration in " + name);
                i = end + 2;
            }
            else
            {
                ++i;
                subNodes.Add(new NanoXMLNode(str, ref i));
            }
        }

        value = text.ToString().Trim();
    }

    public string Name { get { return this.name; } }
    public string Value { get { return this.value; } }
    public IEnumerable<NanoXMLNode> SubNodes { get { return this.subNodes; } }
    public IEnumerable<NanoXMLAttribute> Attributes { get { return this.attributes; } }

    /// <summary>
    /// The first child element with this exact name, or null.
    /// </summary>
    public NanoXMLNode this[string nodeName]
    {
        get
        {
            foreach (NanoXMLNode node in subNodes)
                if (node.name == nodeName)
                    return node;
            return null;
        }
    }
}
