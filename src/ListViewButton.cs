/*
 * Button placed over one cell of a ListView. The constructor finds the cell's left edge by adding
 * up the widths of the columns before it, takes the row's top and the cell's height, and parents
 * itself to the list. A row or column out of range is logged, and the button is left with no
 * parent.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace FTSWTool
{
    public class ListViewButton : Button
    {
        public ListViewButton (ListView listView, int editRow, int editIndex, int width)
        {
            string myMethod = String.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);

            if (listView.Items.Count <= editRow)
            {
                DebugLog.TraceErr(String.Format("{0} parameter error, editRow={1}", myMethod, editRow));
                return;
            }
            ListViewItem li = listView.Items[editRow];

            if (li.SubItems.Count <= editIndex)
            {
                DebugLog.TraceErr(String.Format("{0} parameter error, editIndex={1}", myMethod, editIndex));
                return;
            }

            // Example: columns 100 and 80 px wide with editIndex 2 give left 180, then 182 after
            // the adjustment below.
            int left = 0;
            for (int i = 0; i < editIndex; i++)
            {
                left += listView.Columns[i].Width;
            }
            int top = li.Position.Y;
            int height = li.SubItems[editIndex].Bounds.Height;

            // Shifts the button 2 px right and 1 px up, and makes it 1 px taller than the cell.
            left += 2;
            top --;
            height ++;

            Parent = listView;
            Size = new Size(width, height);

            Left = left;
            Top = top;
        }

        #region private parts
        private static readonly string className = "ListViewButton";
        #endregion
    }
}
