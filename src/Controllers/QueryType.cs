namespace TeltaTro.MelsaNex.Controllers
{
    /// <summary>
    /// This says which command GenerateAndRunCommand builds from the filters.
    /// </summary>
    public enum QueryType
    {
        /// <summary>
        /// The table is filtered on every column filter in FilterItems.
        /// </summary>
        Filter,

        /// <summary>
        /// All filtering is removed from the table.
        /// </summary>
        UnFilterAll
    }
}
