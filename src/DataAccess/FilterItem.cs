namespace TeltaTro.MelsaNex.DataAccess
{
    /// <summary>
    /// This is one column's filter. The operators are the dialog's tokens, and the constants are
    /// kept in query form so the dialog can reload them.
    /// </summary>
    public class FilterItem
    {
        #region Constructors

        public FilterItem(string originalExpression, string columnExpression, string originalColumnName, string columnName, string originalFilterExpression, string filterExpression,
            int firstOperator, string firstConstant, int secondOperator, string secondConstant, bool combineWithOr)
        {
            OriginalExpression = originalExpression;
            ColumnExpression = columnExpression;
            OriginalColumnName = originalColumnName;
            ColumnName = columnName;
            OriginalFilterExpression = originalFilterExpression;
            FilterExpression = filterExpression;
            FirstOperator = firstOperator;
            FirstConstant = firstConstant;
            SecondOperator = secondOperator;
            SecondConstant = secondConstant;
            CombineWithOr = combineWithOr;
        }

        #endregion

        #region Properties

        /// <summary>
        /// This is the key of the filter in FilterItems.
        /// </summary>
        public string OriginalExpression { get; }
        public string ColumnExpression { get; }
        public string OriginalColumnName { get; }
        public string ColumnName { get; }
        public string OriginalFilterExpression { get; }
        /// <summary>
        /// This is the condition the host filters on, for example (Name = "a" ).
        /// </summary>
        public string FilterExpression { get; }
        public int FirstOperator { get; }
        public string FirstConstant { get; }
        public int SecondOperator { get; }
        public string SecondConstant { get; }
        public bool CombineWithOr { get; }

        #endregion
    }
}
