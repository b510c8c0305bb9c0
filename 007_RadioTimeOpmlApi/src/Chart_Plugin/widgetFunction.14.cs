using System;
using Logic;
using Logic.Base;
using Logic.Components;
using Logic.ConfigOptions;
using GarvoTix.libs;
using GarvoTix.libs.Charts;
using SQLite = Mono.Data.Sqlite;


namespace Chart_Plugin
{
    public partial class widgetFunction : WidgetBase, IDisposable
    {
        /// <summary>
        /// Time span the user picks for the chart; members keep their Italian names: daily, weekly,
        /// monthly, yearly.
        /// </summary>
        public enum ViewMode
        {
            giornaliero,
            settimanale,
            mensile,
            annuale
        }

        /// <summary>
        /// How the recorded values are drawn: as a line, a filled area or bars.
        /// </summary>
        public enum GraphType
        {
            Line,
            Area,
            Bar
        }
    }
}
