namespace TeltaTro.MelsaNex.Interop
{
    /// <summary>
    /// This is a column's display format as the host reports it.
    /// </summary>
    public enum ColumnFormatting
    {
        /// <summary>
        /// The column has no date or time format.
        /// </summary>
        General,
        Date,
        Time,
        DateTime
    }
}
