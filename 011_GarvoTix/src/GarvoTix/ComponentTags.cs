using System;
using System.Collections.Generic;

namespace GarvoTix
{
    /// <summary>
    /// The search tags of a component, from its custom tags ("tag1|tag2")
    /// </summary>
    public class ComponentTags
    {
        public List<string> tags = new List<string>();

        public bool isTagPresent(string tag)
        {
            if (tag == null) return false;
            foreach (string t in tags)
            {
                if (string.Equals(t, tag.Trim(), StringComparison.OrdinalIgnoreCase)) return true;
            }
            return false;
        }

        public void fillTagsFromComponent(Component c, string customTags)
        {
            tags.Clear();
            if (string.IsNullOrEmpty(customTags)) return;
            foreach (string t in customTags.Split('|'))
            {
                if (t.Trim() != "") tags.Add(t.Trim());
            }
        }
    }
}
