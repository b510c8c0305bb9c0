/*
 * Declares a nested enum of chart styles (line, area or bar) inside the partial widgetFunction
 * class.
 */
using System;
using Logic;
using Logic.Components;
using GarvoTix.libs;
using GarvoTix.libs.Charts;
using SQLite = Mono.Data.Sqlite;


namespace Chart_Plugin
{
    public partial class widgetFunction : WidgetBase, IDisposable
    {
        /// <summary>
        /// Values are implicit, so Line is 0 and is the enum's default value.
        /// </summary>
        public enum GraphType
        {
            Line,
            Area,
            Bar
        }
    }
}
