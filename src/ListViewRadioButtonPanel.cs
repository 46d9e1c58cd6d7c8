/*
 * Panel laid over a run of adjacent ListView columns in one row, with one radio button centred in
 * each column. The buttons share this panel as parent, so checking one unchecks the others. The
 * handler turns that into a single CheckedChanged event carrying the row and the chosen index.
 * CheckRadioButton sets a choice from code and raises the same event. A row past the last item is
 * clamped to the last item and yields an empty panel one row below it.
 */
using System;
using System.Reflection;
using System.Windows.Forms;

namespace FTSWTool
{
    public class ListViewRadioButtonPanel : Panel
    {
        /// <summary>
        /// Null when the panel was built for a row past the end, or when the constructor returned
        /// early.
        /// </summary>
        private RadioButton[] radioButtons;
        public event RadioButtonPanelEventHandler CheckedChanged;
        /// <summary>
        /// One args object is reused for every event: row is set once in the constructor, and
        /// checkedIndex is overwritten on each selection.
        /// </summary>
        private RadioButtonPanelEventArgs radioButtonPanelEventArgs = new RadioButtonPanelEventArgs();

        public ListViewRadioButtonPanel(ListView listView, int row, int startColumn, int numOfButton)
        {
            string myMethod = String.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);

            // An empty list leaves the panel unplaced and without buttons.
            if (listView.Items.Count <= 0)
            {
                DebugLog.TraceErr(String.Format("{0} ListView count error", myMethod));
                return;
            }

            bool exceeded = false;
            // A row beyond the list is clamped to the last item and flagged, so the panel is
            // positioned but gets no buttons.
            if (listView.Items.Count <= row)
            {
                row = listView.Items.Count - 1;
                exceeded = true;
            }
            ListViewItem li = listView.Items[row];

            // Every column covered must exist as a subitem of the row; for example, startColumn 2
            // with 3 buttons needs at least 5 subitems.
            if (li.SubItems.Count < (startColumn + numOfButton))
            {
                DebugLog.TraceErr(String.Format("{0} parameter error, startColumn={1}, numOfColumn={2}", myMethod, startColumn, numOfButton));
                return;
            }

            radioButtonPanelEventArgs.row = row;

            int left = 0;
            for (int i = 0; i < startColumn; i ++)
            {
                left += listView.Columns[i].Width;
            }
            int top = li.Position.Y;
            if (exceeded)
            {
                // Moves the panel down by one row height, to just below the last item.
                top += li.Bounds.Height;
            }

            int width = 0;
            for (int i = 0; i < numOfButton; i++)
            {
                width += listView.Columns[startColumn + i].Width;
            }
            int height = li.Bounds.Height;

            // The panel is 1 px narrower and 1 px shorter than the cells it covers, and shifted 1
            // px right.
            left ++;
            width --;
            height --;

            Parent = listView;
            Width = width;
            Height = height;
            Top = top;
            Left = left;

            if (!exceeded)
            {
                radioButtons = new RadioButton[numOfButton];

                for (int i = 0; i < numOfButton; i++)
                {
                    RadioButton rb = new RadioButton();

                    // The left edge within the panel is the width of the covered columns before
                    // this one, plus half this column's width, minus half the 15 px button; with
                    // 60 px columns, button 1 gets 60 + 30 - 7 = 83.
                    left = 0;
                    for (int j = startColumn; j < (startColumn + i); j++)
                    {
                        left += listView.Columns[j].Width;
                    }
                    top = 0;
                    width = 15;
                    height = li.Bounds.Height;
                    left += (listView.Columns[startColumn + i].Width / 2);
                    left -= (width / 2);

                    rb.Parent = this;
                    rb.Width = width;
                    rb.Height = height;
                    rb.Top = top;
                    rb.Left = left;
                    rb.CheckedChanged += new EventHandler(radioButton_CheckedChanged);
                    rb.Show();

                    radioButtons[i] = rb;
                }
            }
        }

        /// <summary>
        /// Unchecking the previous button also raises CheckedChanged. That call returns early, so
        /// subscribers hear once per selection, with the index of the newly checked button.
        /// </summary>
        void radioButton_CheckedChanged(object sender, EventArgs e)
        {
            DebugLog.TraceDbg(String.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name));

            for (int i = 0; i < radioButtons.Length; i++)
            {
                if (sender == radioButtons[i])
                {
                    if (radioButtons[i].Checked == false)
                    {
                        return;
                    }

                    radioButtonPanelEventArgs.checkedIndex = i;

                    if (CheckedChanged != null)
                    {
                        CheckedChanged(this, radioButtonPanelEventArgs);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Setting Checked raises the button's event when the button was not already checked, so
        /// subscribers are notified as for a click; an index past the end is logged and ignored.
        /// </summary>
        public void CheckRadioButton(int index)
        {
            string myMethod = String.Format("({0}:{1})", className, MethodBase.GetCurrentMethod().Name);

            DebugLog.TraceDbg(String.Format("{0} {1}", myMethod, index));

            if (radioButtons.Length <= index)
            {
                DebugLog.TraceErr(String.Format("{0} parameter error", myMethod));
                return;
            }

            radioButtons[index].Checked = true;
        }

        public class RadioButtonPanelEventArgs : EventArgs
        {
            public int row = 0;
            public int checkedIndex = 0;
        }
        public delegate void RadioButtonPanelEventHandler(object sender, RadioButtonPanelEventArgs e);

        #region private parts
        private static readonly string className = "ListViewRadioButtonPanel";
        #endregion
    }
}
