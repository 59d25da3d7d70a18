namespace TeltaTro.MelsaNex.Example
{
    using System;
    using System.Windows;
    using TeltaTro.MelsaNex.DataAccess;
    using TeltaTro.MelsaNex.Dialogs;
    using TeltaTro.MelsaNex.Interop;
    using TeltaTro.MelsaNex.Stubs;

    /// <summary>
    /// This does the host program's part: it opens the filter dialog for the Name column of a
    /// table, then once more for the same column, so the filter applied the first time reloads.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
            var controller = new HostSortFilterController("Customers");
            var filterItems = new FilterItems();
            for (int shown = 0; shown < 2; shown++)
            {
                new FilterDialog(controller, filterItems, 0, "Name", "Name", "Name", "Name", SortItem.ColumnType.StringColumn, ColumnFormatting.General).ShowDialog();
            }
        }
    }
}
