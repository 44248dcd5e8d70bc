using System;

namespace TimelineEditor
{
    public enum Errors
    {
        None,
        VersionMismatch,
        BadSpeedMultiplier,
        MacroDataSizeMismatch,
        HeadersMismatch,
        EndOfNotFound,
        LastVKM,
        DisplayOnTimeLineEditorError,
        FatalError
    }

    /// <summary>
    /// Codes of TimelineEditorControl.ValidateVKM; they share one range with VKMHelper's and with
    /// Errors, which CalnoRel casts them to.
    /// </summary>
    public enum VKMValidation
    {
        VKM_OK = (int)Errors.None,
        VKM_VALID_DONT_HAVE_EOF = (int)Errors.EndOfNotFound,
        VKM_INVALID_FILE = (int)Errors.DisplayOnTimeLineEditorError,
        VKM_INVALID_FILE_FORMAT = (int)Errors.FatalError,
        VKM_INVALID_HEADER_SIZE = (int)Errors.FatalError
    }

    /// <summary>
    /// StickButtonControl.Mode values: both axes, X only, Y only, no output.
    /// </summary>
    public enum JoystickAxisMode : byte
    {
        XY = 1,
        X = 2,
        Y = 3,
        None = 4
    }
    /// <summary>
    /// Values from FrameMarker up count from 0; EndOfMacro is fixed at 255.
    /// </summary>
    public enum PacketTypes
    {
        FrameMarker,
        DigitalValueOn,
        DigitalValueOff,
        AnalogOutputValue,
        AnalogDACOff,
        LEDOutputValue,
        LEDOutputOff,
        EndOfMacro = 255,
        /// <summary>
        /// Not yet set; no file byte has this value.
        /// </summary>
        None = 254

    }

    /// <summary>
    /// Order sets each button's value from 0 upward, so inserting an entry renumbers all later
    /// ones; None is fixed at 255.
    /// </summary>
    public enum Buttons
    {
        SyncButton,
        LeftBumper,
        LeftStick,
        RightStick,
        RightBumper,
        ButtonX,
        ButtonY,
        ButtonB,
        ButtonA,
        DpadUP,
        DpadDOWN,
        DpadLEFT,
        DpadRIGHT,
        LeftTacSwitch1,
        LeftTacSwitch2,
        LeftTacSwitch3,
        RightTacSwitch1,
        RightTacSwitch2,
        RightTacSwitch3,
        StartButton,
        GuideButton,
        BackButton,
        LeftTrigger,
        RightTrigger,
        LeftStickXaxis,
        LeftStickYaxis,
        RightStickXaxis,
        RightStickYaxis,
        LED1,
        LED2,
        LED3,
        LED4,
        None = 255
    }

    public enum Action
    {
        Off,
        On
    }
}
