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
        DisplayOnTimeLineEditorError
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
