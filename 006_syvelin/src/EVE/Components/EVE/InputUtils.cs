/*
 * Expands placeholders of the form [[id]] in a string into the lower-cased string value of the
 * matching parameter, leaving unknown ids and all other text as they are; on any exception the
 * input is returned with whatever replacements were already made.
 */
using System;
using System.Text.RegularExpressions;
using Logic.Components.EVE;

namespace EVE.Components.EVE
{
    public class InputUtils
    {
        public static string replace_braket_components(string input)
        {
            try
            {
                // define your regular expression
                string pattern = @"(?=\[\[.*?\]\])|(?<=\]\])";

                // split the input string        
                var split = Regex.Split(input, pattern);
                foreach(string component in split)
                {


                    if (component.StartsWith("[["))
                    {
                        string searchTerm = component.Replace("[[", "");
                        searchTerm = searchTerm.Replace("]]", "");

                        EVEParameter param = EVESuperBase.searchByParameterId(searchTerm);
                        if (param != null)
                        {
                            // The text replaced is built from param.EVE_ID, not from searchTerm,
                            // so it only matches when the id's ToString equals the bracketed text;
                            // every occurrence is replaced in one call.
                            input = input.Replace("[[" + param.EVE_ID.ToString() + "]]", param.getValueAsString().ToLower());
                        }
                    }

                }
                return input;
            }
            catch(Exception)
            {

                return input;
            }

        }
    }
}
