/*
 * These tests check the sort comparer's rule for each column type, the parse helpers and the
 * counting of Flag, all without showing a form.
 */
using System;
using System.Windows.Forms;
using Xunit;

namespace BranoNex.Tests
{
    public class RuleTests
    {
        /// <summary>
        /// Builds a comparer on column 0 and reduces its result to -1, 0 or 1, so each check
        /// compares only the order.
        /// </summary>
        private static int Compare(TLVColumn.sorttype type, string x, string y, SortOrder order = SortOrder.Ascending)
        {
            var comparer = new ListViewItemComparer { ColumnIndex = 0, ColumnType = type, SortDirection = order };
            return Math.Sign(comparer.Compare(new ListViewItem(x), new ListViewItem(y)));
        }

        [Fact]
        public void EachSortTypeComparesByItsValueAndFallsBackToTheText()
        {
            // Currency signs and thousands separators are read as numbers, so 99.00 sorts before
            // 1,250.50.
            Assert.Equal(-1, Compare(TLVColumn.sorttype.stDecimal, "$99.00", "$1,250.50"));
            Assert.Equal(-1, Compare(TLVColumn.sorttype.stInteger, "9", "10"));
            Assert.Equal(1, Compare(TLVColumn.sorttype.stAlphabetical, "9", "10"));
            Assert.Equal(1, Compare(TLVColumn.sorttype.stLong, "5000000000", "10"));
            Assert.Equal(-1, Compare(TLVColumn.sorttype.stDate, "2023-12-31", "2024-01-01"));
            // A value that is not a date sorts before a real date, in line with ParseDate
            // returning DateTime.MinValue.
            Assert.Equal(-1, Compare(TLVColumn.sorttype.stDate, "no date", "2024-01-01"));
            // Two non-numbers are ordered by their text. With only one side numeric, "x" still
            // sorts below 5.
            Assert.Equal(-1, Compare(TLVColumn.sorttype.stInteger, "abc", "abd"));
            Assert.Equal(-1, Compare(TLVColumn.sorttype.stInteger, "x", "5"));
            Assert.Equal(1, Compare(TLVColumn.sorttype.stDecimal, "$99.00", "$1,250.50", SortOrder.Descending));
            // This type always leaves the order as it is.
            Assert.Equal(0, Compare(TLVColumn.sorttype.stNoLibrarySort, "a", "b"));
        }

        [Fact]
        public void ParsersNeverThrow()
        {
            Assert.Equal(DateTime.MinValue, DataParseUtility.ParseDate("no date"));
            Assert.Equal(0m, DataParseUtility.ParseDecimal("1.2.3"));
            Assert.Equal(0, DataParseUtility.ParseInt("12.5"));
            Assert.Equal(0L, DataParseUtility.ParseLong(null));
            Assert.Equal(12L, DataParseUtility.ParseLong("12"));
        }

        [Fact]
        public void AFlagCountsDownOnlyForItsPermittedMethods()
        {
            // The flag is created by "ctor". Only a method added with that creator's name takes
            // effect, so "other" changes nothing in any of its calls.
            var flag = new Flag(2, "ctor");
            flag.AddPermittedMethod("tick", "ctor");
            flag.AddPermittedMethod("other", "not the creator");
            flag.SetFlag("other");
            Assert.False(flag.IsFlagSet());
            // One set from "tick" holds through one count-down and ends after the second.
            // ClearFlag ends it at once.
            flag.SetFlag("tick");
            flag.CountFlagDown("other");
            flag.CountFlagDown("tick");
            Assert.True(flag.IsFlagSet());
            flag.CountFlagDown("tick");
            Assert.False(flag.IsFlagSet());
            flag.SetFlag("tick");
            flag.ClearFlag("tick");
            Assert.False(flag.IsFlagSet());
        }
    }
}
