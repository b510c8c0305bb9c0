using System.Collections.Generic;


// The base of the XML document is actually a Node, but it has no
// header and has the declarations

class NanoXMLDocument : NanoXMLBase
{
    NanoXMLNode rootNode;
    List<NanoXMLAttribute> declarations = new List<NanoXMLAttribute>();

    /// <summary>
    /// Reads the prolog until the first ordinary tag, which becomes the root. Nothing after the
    /// root is read here.
    /// </summary>
    public NanoXMLDocument(string xmlString)
    {
        // Parse the header / declarations
        int i = 0;
        while (true)
        {
            // parse out any leading white space
            SkipSpaces(xmlString, ref i);
            // Text before the root throws. So does input that holds only spaces, because i is left
            // at the end of the string.
            if (xmlString[i] != '<')
                throw new XMLParsingException("Unexpected token");
            ++i;
            
            // is it a declaration?
            if (xmlString[i] == '?')
            {
                // Declarations from every "<?...?>" are added to one list in order. The name that
                // ParseAttributes returns, for example "xml", is dropped.
                ++i;
                // read name='value' pairs
                ParseAttributes(xmlString, ref i, declarations, '?', '>');
                // move on to the next character after '>', because this loop will skip whitespace 
                ++i;
                // Together with the increment before it, this consumes the '?' and '>' that
                // ParseAttributes stopped at.
                ++i;
            }
            // is it a comment or Capital Cased Tag of some kind?
            else if (xmlString[i] == '!')
            {
                // This is what msXML does, just skip the line, there
                // is no real way to define \"content\" for a tag.
                while (xmlString[i] != '>')
                    ++i;
                // move on to the next character after '>', because this loop will skip whitespace
                ++i;
            }
            // if it is not a declaration, its a tag - so parse the
            // document root node, and we're done.
            else
            {
                this.rootNode = new NanoXMLNode(xmlString, ref i);
                return;
            }
        }
    }

    public NanoXMLNode RootNode { get { return this.rootNode; } }
    public IEnumerable<NanoXMLAttribute> Declarations { get { return this.declarations; } }
}
