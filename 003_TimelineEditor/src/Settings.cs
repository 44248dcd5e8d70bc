using System.Windows;

namespace TimelineEditor
{
    public class Settings
    {
        /// <summary>
        /// Timeline pixels per frame; Dot divides its edge positions by this to get frame numbers.
        /// </summary>
        public const int OneDivision = 10;
    }
}
