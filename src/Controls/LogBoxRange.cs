/*
 * Marks an inclusive span of log rows from Begin to End, which is walked through the rows' Next
 * links.
 */
namespace Melbevex.Controls
{
    class LogBoxRange
    {
        #region Properties
        public LogBoxItem Begin { get; set; }
        public LogBoxItem End { get; set; }
        #endregion

        #region Constructor
        public LogBoxRange(LogBoxItem begin, LogBoxItem end)
        {
            Begin = begin;
            End = end;
        }

        public LogBoxRange(LogBoxItem item) : this(item, item)
        {
        }
        #endregion

        #region Public functions
        /// <summary>
        /// Sets the flag on every row from Begin through End; the walk also stops at the end of the
        /// chain if End is never reached.
        /// </summary>
        public void SetSelected(bool enable)
        {
            for (LogBoxItem item = Begin; item != null; item = item.Next)
            {
                item.IsSelected = enable;

                if (item == End)
                {
                    break;
                }
            }
        }
        #endregion
    }
}
