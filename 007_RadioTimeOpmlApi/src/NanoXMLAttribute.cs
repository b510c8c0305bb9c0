/// <summary>
/// Name/value pair from the NanoXML parser; built only inside the assembly and read-only
/// afterwards.
/// </summary>
class NanoXMLAttribute
{
    string name;
    string value;

    public string Name { get { return this.name; } }
    public string Value { get { return this.value; } }

    internal NanoXMLAttribute(string name, string value)
    {
        this.name = name;
        this.value = value;
    }
}
