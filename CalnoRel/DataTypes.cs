using TimelineEditor;

namespace CalnoRel
{
    /// <summary>
    /// One macro of the library. The default value (Size 0) means not found.
    /// </summary>
    public struct VKMInfo
    {
        /// <summary>
        /// Relative to the start of the library.
        /// </summary>
        public uint Offset;
        /// <summary>
        /// The 512-byte header plus the macro data.
        /// </summary>
        public uint Size;
        public byte[] Data;
        public Buttons ButtonId;
        public ushort PageNumber;
    }

    public class HardwareDescription
    {
        public string Name;
        /// <summary>
        /// The controller picture shown for this hardware.
        /// </summary>
        public string Path;
    }

    public class ButtonInfo
    {
        public string System;
        public string Short;
        public string Long;
    }

    /// <summary>
    /// Codes of VKS.Validate.
    /// </summary>
    public enum VKMVKSErrors : sbyte
    {
        NoError = 0,
        FreeSpace = -5
    }

    /// <summary>
    /// Caption and colour of one wheel menu entry, bound by its Button.
    /// </summary>
    public class Action
    {
        public string Color { get; set; }
        public string Text { get; set; }
    }
}
