using System.Windows;

namespace TimelineEditor
{
    public class Settings
    {
        /// <summary>
        /// Timeline pixels per frame; the markers divide their edge positions by this to get frame numbers.
        /// </summary>
        public const int OneDivision = 10;

        /// <summary>
        /// Height of every timeline row and of its row header.
        /// </summary>
        public const double RowHeight = 40;
    }
}
