namespace syvelin
{
    public static class JSON
    {

        public static JSONNode Parse(string aJSON)
        {
            return syvelin.JSONNode.Parse(aJSON);
        }

    }
}
