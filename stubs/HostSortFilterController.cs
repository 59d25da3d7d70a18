// Stand-in for the table-browsing host program's controller, which the host hands to the filter
// dialog. The host program is not part of this project; this plain replacement lets the example
// open the dialog. It writes the commands it is asked to run instead of running them.
namespace TeltaTro.MelsaNex.Stubs
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using TeltaTro.MelsaNex.Controllers;
    using TeltaTro.MelsaNex.DataAccess;
    using TeltaTro.MelsaNex.Interop;

    /// <summary>
    /// This stands in for the host's controller of one table.
    /// </summary>
    public class HostSortFilterController : ISortFilterController
    {
        #region Constructors

        public HostSortFilterController(string tableAlias)
        {
            TableAlias = tableAlias;
        }

        #endregion

        #region ISortFilterController Implementation

        public string TableAlias { get; }

        public string GetUnquotedString(string quotedString)
        {
            return quotedString.Substring(1, quotedString.Length - 2).Replace("\"\"", "\"");
        }

        public string FormatEditString(string constant, int columnIndex, bool fromFilter)
        {
            return constant;
        }

        public void ShowFilterHelp()
        {
            Console.WriteLine("Help on filtering was asked for.");
        }

        public bool GenerateAndRunCommand(List<SortItem> sortItems, FilterItems filterItems, QueryType queryType, bool reportErrors)
        {
            if (queryType == QueryType.UnFilterAll)
            {
                Console.WriteLine("Remove all filters from " + TableAlias);
            }
            else
            {
                Console.WriteLine("Filter " + TableAlias + " on " + string.Join(" And ", filterItems.Select(filter => filter.FilterExpression)));
            }
            return true;
        }

        public bool IsValidDateTime(string text, ColumnFormatting formatting)
        {
            DateTime value;
            return DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out value);
        }

        #endregion
    }
}
