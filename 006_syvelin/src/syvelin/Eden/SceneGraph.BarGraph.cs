using System;
using System.Collections.Generic;
using System.Globalization;

namespace syvelin.Eden
{
    public partial class SceneGraph
    {
        /// <summary>
        /// The Info that feeds a BarGraph ("gui/components" array form) changed: every BarGraph
        /// reading it takes the new value.
        /// </summary>
        private void item_onValueChangeCallback(Base sender, EChanger eChanger)
        {
            Info info = sender as Info;
            float value;
            if (info != null && float.TryParse(info.value, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                set_bargraphs_value(info, value);
            }
        }

        /// <summary>
        /// The same for the legacy form (a plain id): the text may carry a unit after the number.
        /// </summary>
        private void legacy_item_onValueChangeCallback(Base sender, EChanger eChanger)
        {
            Info info = sender as Info;
            if (info == null || info.value == null)
                return;
            string text = info.value.Trim().Replace(',', '.');
            int end = 0;
            while (end < text.Length && (char.IsDigit(text[end]) || text[end] == '.' || (end == 0 && (text[end] == '-' || text[end] == '+'))))
                end++;
            float value;
            if (float.TryParse(text.Substring(0, end), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                set_bargraphs_value(info, value);
            }
        }

        private void set_bargraphs_value(Info info, float value)
        {
            foreach (List<Base> nodes in m_scene.components.Values)
            {
                foreach (Base node in nodes)
                {
                    BarGraph bar = node as BarGraph;
                    if (bar != null && bar.data == info)
                    {
                        bar.SetValue(value, EChanger.Eve);
                    }
                }
            }
        }
    }
}
