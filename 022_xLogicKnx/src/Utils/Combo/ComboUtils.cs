/*
 * Static lookups over an EVEByte's combo_values list that map a value string to its description or
 * list position, and a position back to its value string.
 */
using Logic;
using Logic.Components.EVE;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
using static Logic.Components.EVE.EVEByte;

namespace Utils.Combo
{
    public class ComboUtils
    {
        public static string GetDescriptionFromComboValue (EVEByte combo, string val)
        {
            // When several entries share the value, the first one wins; no match returns null.
            desc_value d = combo.combo_values.Select(p => p).Where(m => m.value == val).FirstOrDefault();
     
            if (d != null) return d.description;
            else return null;
        }

        public static string GetValFromComboValue(EVEByte combo, int val)
        {
            // An index that is negative or past the end yields null instead of throwing.
            desc_value d = combo.combo_values.ElementAtOrDefault(val);

            if (d != null) return d.value;
            else return null;
        }

        public static int GetIndexFromComboValue(EVEByte combo, string val)
        {
            for(int x =0; x < combo.combo_values.Count; x++)
            {
                if (combo.combo_values[x].value == val) return x;
            }
            // -1 marks no matching entry; otherwise the first matching position has already been
            // returned.
            return -1;
        }
    }
}
