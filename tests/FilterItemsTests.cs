/*
 * Tests of FilterItems that build filters with one helper and check how adding, removing and
 * re-adding keyed filters change the count, the lookups and the order of enumeration. Each test
 * starts from its own empty collection, so tests share no state.
 */
namespace TeltaTro.MelsaNex.Tests
{
    using System.Linq;
    using TeltaTro.MelsaNex.DataAccess;
    using Xunit;

    /// <summary>
    /// These follow what Apply and Clear Filter do with a table's FilterItems.
    /// </summary>
    public class FilterItemsTests
    {
        #region Helpers

        /// <summary>
        /// Only the key and the filter expression vary. The key fills all four name arguments, and
        /// the other arguments stay fixed because the tests check only keys, counts, order and
        /// FilterExpression.
        /// </summary>
        private static FilterItem Filter(string originalExpression, string filterExpression)
        {
            return new FilterItem(originalExpression, originalExpression, originalExpression, originalExpression, filterExpression, filterExpression, 20, "\"a\" ", 0, null, false);
        }

        #endregion

        #region Tests

        [Fact]
        public void ApplyingAgainReplacesOnlyThatColumnsFilter()
        {
            var filters = new FilterItems();
            filters.AddFilter(Filter("Name", "(Name = \"a\" )"));
            filters.AddFilter(Filter("City", "(City = \"b\" )"));

            // Removing before re-adding moves Name to the end, so the order becomes City, Name, as
            // the last assertion expects.
            filters.RemoveFilter("Name");
            filters.AddFilter(Filter("Name", "(Name = \"c\" )"));

            Assert.Equal(2, filters.Count);
            Assert.Equal("(Name = \"c\" )", filters.GetFilter("Name").FilterExpression);
            Assert.Equal("(City = \"b\" )", filters.GetFilter("City").FilterExpression);
            Assert.Equal(new[] { "City", "Name" }, filters.Select(f => f.OriginalExpression));
        }

        [Fact]
        public void AddingTheSameKeyKeepsOneEntry()
        {
            var filters = new FilterItems();
            filters.AddFilter(Filter("Name", "(Name = \"a\" )"));
            // AddFilter writes through the indexer, so the second filter replaces the first
            // instead of adding a duplicate.
            filters.AddFilter(Filter("Name", "(Name = \"c\" )"));

            Assert.Single(filters);
            Assert.Equal("(Name = \"c\" )", filters.GetFilter("Name").FilterExpression);
        }

        [Fact]
        public void AColumnNeverFilteredHasNoFilter()
        {
            var filters = new FilterItems();
            filters.AddFilter(Filter("Name", "(Name = \"a\" )"));

            Assert.False(filters.HasFilter("City"));
            Assert.Null(filters.GetFilter("City"));
        }

        [Fact]
        public void ClearingTheLastColumnLeavesNoFilter()
        {
            var filters = new FilterItems();
            filters.AddFilter(Filter("Name", "(Name = \"a\" )"));

            filters.RemoveFilter("Name");
            // City was never added, and the test expects removing an absent key to throw nothing
            // and change nothing.
            filters.RemoveFilter("City");

            Assert.Equal(0, filters.Count);
            Assert.False(filters.HasFilter("Name"));
        }

        #endregion
    }
}
