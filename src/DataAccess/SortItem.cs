namespace TeltaTro.MelsaNex.DataAccess
{
    /// <summary>
    /// This is one column of a sort.
    /// </summary>
    public class SortItem
    {
        /// <summary>
        /// This is the kind of values a column holds, which decides its operators and constants.
        /// </summary>
        public enum ColumnType
        {
            StringColumn,
            NumericColumn,
            DateTimeColumn,
            LogicalColumn
        }
    }
}
