namespace TeltaTro.MelsaNex.Controllers
{
    using System.Collections.Generic;
    using TeltaTro.MelsaNex.DataAccess;
    using TeltaTro.MelsaNex.Interop;

    /// <summary>
    /// This is the controller that the host program hands to the dialog for the table being
    /// browsed. The host implements it.
    /// </summary>
    public interface ISortFilterController
    {
        /// <summary>
        /// This is the alias of the table, shown in the dialog's title.
        /// </summary>
        string TableAlias { get; }

        /// <summary>
        /// This gives a quoted constant back without its quotes, with doubled quotes made single.
        /// </summary>
        string GetUnquotedString(string quotedString);

        /// <summary>
        /// This turns a stored constant into the text shown for editing in the column's display
        /// form.
        /// </summary>
        string FormatEditString(string constant, int columnIndex, bool fromFilter);

        /// <summary>
        /// This shows the help for filtering.
        /// </summary>
        void ShowFilterHelp();

        /// <summary>
        /// This builds the command for the sort items and filter items and runs it. It returns
        /// false when the command failed.
        /// </summary>
        bool GenerateAndRunCommand(List<SortItem> sortItems, FilterItems filterItems, QueryType queryType, bool reportErrors);

        /// <summary>
        /// This tells whether text is a valid date, time or date and time for the column's
        /// formatting.
        /// </summary>
        bool IsValidDateTime(string text, ColumnFormatting formatting);
    }
}
