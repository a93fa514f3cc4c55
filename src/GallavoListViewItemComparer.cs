/*
 * Sorts list-view rows by the text of one sub-item column, reading it as a date, decimal, int,
 * long or plain string according to ColumnType, and flips the sign for descending order.
 * DataParseUtility does the reading with the Convert class and turns any failure into a default
 * value, DateTime.MinValue or zero, instead of throwing. The comparer treats that default as
 * unparsed: when both cells land on it, it compares their raw text instead.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace BranoNex
{
    public class ListViewItemComparer : IComparer
    {
        /// <summary>
        /// ColumnIndex, SortDirection and ColumnType are read on every Compare call, so set all
        /// three before sorting.
        /// </summary>
        private int _columnIndex;
        private SortOrder _sortDirection;
        private TLVColumn.sorttype _columnType;

        public ListViewItemComparer()
        {
            // Starts with no sort order; Compare treats None like Ascending, since only Descending
            // reverses the result.
            _sortDirection = SortOrder.None;
        }

        public int ColumnIndex
        {
            set { _columnIndex = value; }
            get { return _columnIndex; }
        }

        public SortOrder SortDirection
        {
            set { _sortDirection = value; }
            get { return _sortDirection; }
        }

        public TLVColumn.sorttype ColumnType
        {
            get
            {
                return _columnType;
            }
            set
            {
                _columnType = value;
            }
        }

        /// <summary>
        /// Arguments that are not ListViewItem count as null and sort first: null against an item
        /// gives -1 and an item against null gives 1. These are returned before the direction
        /// check, so they do not flip in descending order.
        /// </summary>
        public int Compare(object x, object y)
        {
            var lviX = x as ListViewItem;
            var lviY = y as ListViewItem;

            // Both can't be null.
            if (lviX == null && lviY == null)
                return 0;

            // Check each to see if the other is null.
            if (lviX == null)
                return -1;
            if (lviY == null)
                return 1;

            int returnVal;
            switch (ColumnType)
            {
                case TLVColumn.sorttype.stDate:
                    // A cell that fails to parse becomes DateTime.MinValue: if only one side fails
                    // it sorts before every real date, and if both fail the raw texts are
                    // compared.
                    DateTime x1 = DataParseUtility.ParseDate(lviX.SubItems[ColumnIndex].Text);
                    DateTime y1 = DataParseUtility.ParseDate(lviY.SubItems[ColumnIndex].Text);

                    if (x1 == DateTime.MinValue && y1 == DateTime.MinValue)
                        returnVal = String.Compare(lviX.SubItems[ColumnIndex].Text, lviY.SubItems[ColumnIndex].Text);
                    else
                        returnVal = DateTime.Compare(x1, y1);
                    break;
                case TLVColumn.sorttype.stDecimal:
                    // Dollar signs and commas are stripped first, so "$1,250" becomes "1250".
                    decimal x2 = DataParseUtility.ParseDecimal(lviX.SubItems[ColumnIndex].Text.Replace("$", string.Empty).Replace(",", string.Empty));
                    decimal y2 = DataParseUtility.ParseDecimal(lviY.SubItems[ColumnIndex].Text.Replace("$", string.Empty).Replace(",", string.Empty));

                    // Zero stands for both a real 0 and a failed parse: "0" against "n/a" gives 0
                    // and 0, so the texts are compared, while "5" against "n/a" compares 5 with 0.
                    if (x2 == 0 && y2 == 0)
                        returnVal = String.Compare(lviX.SubItems[ColumnIndex].Text, lviY.SubItems[ColumnIndex].Text);
                    else
                        returnVal = System.Decimal.Compare(x2, y2);
                    break;
                case TLVColumn.sorttype.stInteger:
                    // Convert.ToInt32 throws on "3.5" or on a value past the Int32 range, and
                    // either one reads as 0 here.
                    int x3 = DataParseUtility.ParseInt(lviX.SubItems[ColumnIndex].Text);
                    int y3 = DataParseUtility.ParseInt(lviY.SubItems[ColumnIndex].Text);

                    if (x3 == 0 && y3 == 0)
                        returnVal = String.Compare(lviX.SubItems[ColumnIndex].Text, lviY.SubItems[ColumnIndex].Text);
                    else
                        returnVal = x3.CompareTo(y3);
                    
                    break;
                case TLVColumn.sorttype.stLong:
                    // Same rule as the int column with the wider range, so a value such as
                    // 5000000000 is compared as a number here.
                    long x4 = DataParseUtility.ParseLong(lviX.SubItems[ColumnIndex].Text);
                    long y4 = DataParseUtility.ParseLong(lviY.SubItems[ColumnIndex].Text);

                    if (x4 == 0 && y4 == 0)
                        returnVal = String.Compare(lviX.SubItems[ColumnIndex].Text, lviY.SubItems[ColumnIndex].Text);
                    else
                        returnVal = x4.CompareTo(y4);

                    break;
                case TLVColumn.sorttype.stAlphabetical:
                    // String.Compare with two strings uses the current culture and is
                    // case-sensitive.
                    returnVal = String.Compare(lviX.SubItems[ColumnIndex].Text, lviY.SubItems[ColumnIndex].Text);
                    break;
                default:
                    // Any other column type makes all rows equal, so the sort does not order them.
                    returnVal = 0;
                    break;
            }

            // Negating reverses the order: ascending 5 against 3 gives a positive value, and
            // descending returns its negative.
            if (SortDirection == SortOrder.Descending)
                return -returnVal;
            else
                return returnVal;
        }
    }

    /// <summary>
    /// Each parser catches every exception, format and overflow alike, and returns the type's
    /// default, so a caller cannot tell a bad cell from a real zero or minimum date. Parsing
    /// follows the current culture.
    /// </summary>
    public static class DataParseUtility
    {
        public static DateTime ParseDate(string input)
        {
            try
            {
                return Convert.ToDateTime(input);
            }
            catch
            {
                // problem with input string to date conversion, use min date value which is the smallest date value
                return DateTime.MinValue;
            }
        }

        public static decimal ParseDecimal(string input)
        {
            try
            {
                return Convert.ToDecimal(input);
            }
            catch
            {
                return System.Decimal.Zero;
            }
        }

        public static int ParseInt(string input)
        {
            try
            {
                return Convert.ToInt32(input);
            }
            catch
            {
                return 0;
            }
        }

        public static long ParseLong(string input)
        {
            try
            {
                return Convert.ToInt64(input);
            }
            catch
            {
                return 0;
            }
        }
    }

}
