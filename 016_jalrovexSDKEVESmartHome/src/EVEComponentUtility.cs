using Newtonsoft.Json.Linq;
using System;

namespace jalrovex.SDK.EVE.SmartHome
{
    public static class EVEComponentUtility
    {
        /// <summary>
        /// True only for a JSON object or array.
        /// </summary>
        public static bool IsValidJson(string text)
        {
            if (string.IsNullOrEmpty(text))
                return false;
            text = text.Trim();
            if (!(text.StartsWith("{") && text.EndsWith("}")) && !(text.StartsWith("[") && text.EndsWith("]")))
                return false;
            try
            {
                JToken.Parse(text);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The type with this name (case ignored), otherwise UNKNOWN.
        /// </summary>
        public static EVEComponentType ToEVEComponentType(this string name)
        {
            EVEComponentType type;
            return Enum.TryParse(name, true, out type) && Enum.IsDefined(typeof(EVEComponentType), type) ? type : EVEComponentType.UNKNOWN;
        }

        /// <summary>
        /// The trait with this name (case ignored), otherwise UNKNOWN.
        /// </summary>
        public static EVETraitType ToEVETraitType(this string name)
        {
            EVETraitType type;
            return Enum.TryParse(name, true, out type) && Enum.IsDefined(typeof(EVETraitType), type) ? type : EVETraitType.UNKNOWN;
        }
    }
}
