/*
 * Sorts ListView rows by the text of one column, in either direction. Each pair is compared as
 * numbers if both cells parse as doubles, else as dates if both parse as DateTime, else as
 * strings. A row without that column compares as an empty string.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace TwoFactor.Admin.Model
{
    class ListViewComparer : IComparer
    {
        private readonly int columnNumber;
        private readonly SortOrder sortOrder;

        public ListViewComparer(int columnNumber, SortOrder sortOrder)
        {
            this.columnNumber = columnNumber;
            this.sortOrder = sortOrder;
        }

        /// <summary>
        /// For example, "10" and "9" both parse as numbers, so 10 sorts after 9, whereas a string
        /// comparison would put "10" first. If "5" is compared with "abc", neither number nor date
        /// parsing succeeds for both cells, so they are compared as text.
        /// </summary>
        public int Compare(object? objectX, object? objectY)
        {
            var itemX = objectX as ListViewItem;
            var itemY = objectY as ListViewItem;
            string x = itemX!.SubItems.Count <= columnNumber ? "" : itemX.SubItems[columnNumber].Text;
            string y = itemY!.SubItems.Count <= columnNumber ? "" : itemY.SubItems[columnNumber].Text;

            int result;
            double xx;
            double yy;

            if (double.TryParse(x, out xx) && double.TryParse(y, out yy))
            {
                result = xx.CompareTo(yy);
            }
            else
            {
                DateTime dt1;
                DateTime dt2;

                if (DateTime.TryParse(x, out dt1) && DateTime.TryParse(y, out dt2))
                {
                    result = dt1.CompareTo(dt2);
                }
                else
                {
                    result = x.CompareTo(y);
                }
            }

            // Descending order is produced by negating the result, so equal items stay equal.
            if (sortOrder == SortOrder.Ascending)
            {
                // Return the result of the comparison. 
                return result;
            }
            else
            {
                // Descending sort is selected: return the inverted result of the comparison.
                return -result;
            }
        }
    }
}
