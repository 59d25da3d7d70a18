namespace TeltaTro.MelsaNex.DataAccess
{
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// These are the filters of one table, one for each column, keyed by the column's original
    /// expression. They are gone through in the order they were added.
    /// </summary>
    public class FilterItems : IEnumerable<FilterItem>
    {
        #region Private Members

        private readonly OrderedDictionary<string, FilterItem> _filters = new OrderedDictionary<string, FilterItem>();

        #endregion

        #region Properties

        public int Count
        {
            get { return _filters.Count; }
        }

        #endregion

        #region Methods

        public bool HasFilter(string originalExpression)
        {
            return _filters.ContainsKey(originalExpression);
        }

        /// <summary>
        /// This returns null when the column has no filter.
        /// </summary>
        public FilterItem GetFilter(string originalExpression)
        {
            FilterItem filter;
            return _filters.TryGetValue(originalExpression, out filter) ? filter : null;
        }

        /// <summary>
        /// This replaces any filter already kept for the same column.
        /// </summary>
        public void AddFilter(FilterItem filter)
        {
            _filters[filter.OriginalExpression] = filter;
        }

        public void RemoveFilter(string originalExpression)
        {
            _filters.Remove(originalExpression);
        }

        public IEnumerator<FilterItem> GetEnumerator()
        {
            return _filters.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
