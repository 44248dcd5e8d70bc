/*
 * Holds one page of per-button tooltip states together with that page's colour, and keeps the
 * gamepad tooltip controls on the MainWindow in step with those states. Each state's
 * StateIdChanged and LongTextChanged events are routed to this page's handlers, which look up the
 * matching tooltip control by ButtonId. Both handlers do nothing while the window's
 * UpdateGUIOnlyForFirstPage flag is set or when the window has no tooltip for that button. A state
 * change turns Record and other wheel-menu buttons on or off across the tac switches, and a text
 * change picks a background brush from the tooltip's resources according to its side and its place
 * in a group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows;

namespace CalnoRel
{
    public class GPPage
    {
        public const ushort VKS_PAGE_SIZE = 4096;
        /// <summary>
        /// One TooltipState per gamepad control, filled by the constructor and looked up by button.
        /// </summary>
        public Dictionary<TimelineEditor.Buttons, TooltipState> PageStates;
        public Brush PageColor;

        public GPPage(Brush Color)
        {
            PageStates = new Dictionary<TimelineEditor.Buttons, TooltipState>();

            // Twenty buttons are added, each with a fresh state whose two events are both wired to
            // this page; Dictionary.Add throws if a key is added twice.
            PageStates.Add(TimelineEditor.Buttons.SyncButton, new TooltipState());
            PageStates[TimelineEditor.Buttons.SyncButton].StateIdChanged += GPPage_StateIdChanged;
            PageStates[TimelineEditor.Buttons.SyncButton].LongTextChanged += GPPage_LongTextChanged;
            PageStates.Add(TimelineEditor.Buttons.LeftBumper, new TooltipState());
            PageStates[TimelineEditor.Buttons.LeftBumper].StateIdChanged += GPPage_StateIdChanged;
            PageStates[TimelineEditor.Buttons.LeftBumper].LongTextChanged += GPPage_LongTextChanged;
            PageStates.Add(TimelineEditor.Buttons.LeftStick, new TooltipState());
            PageStates[TimelineEditor.Buttons.LeftStick].StateIdChanged += GPPage_StateIdChanged;
            PageStates[TimelineEditor.Buttons.LeftStick].LongTextChanged += GPPage_LongTextChanged;
            PageStates.Add(TimelineEditor.Buttons.RightStick, new TooltipState());
            PageStates[TimelineEditor.Buttons.RightStick].StateIdChanged += GPPage_StateIdChanged;
            PageStates[TimelineEditor.Buttons.RightStick].LongTextChanged += GPPage_LongTextChanged;
            PageStates.Add(TimelineEditor.Buttons.RightBumper, new TooltipState());
            PageStates[TimelineEditor.Buttons.RightBumper].StateIdChanged += GPPage_StateIdChanged;
            PageStates[TimelineEditor.Buttons.RightBumper].LongTextChanged += GPPage_LongTextChanged;
            PageStates.Add(TimelineEditor.Buttons.ButtonX, new TooltipState());
            PageStates[TimelineEditor.Buttons.ButtonX].StateIdChanged += GPPage_StateIdChanged;
            PageStates[TimelineEditor.Buttons.ButtonX].LongTextChanged += GPPage_LongTextChanged;
            PageStates.Add(TimelineEditor.Buttons.ButtonY, new TooltipState());
            PageStates[TimelineEditor.Buttons.ButtonY].StateIdChanged += GPPage_StateIdChanged;
            PageStates[TimelineEditor.Buttons.ButtonY].LongTextChanged += GPPage_LongTextChanged;
            PageStates.Add(TimelineEditor.Buttons.ButtonB, new TooltipState());
            PageStates[TimelineEditor.Buttons.ButtonB].StateIdChanged += GPPage_StateIdChanged;
            PageStates[TimelineEditor.Buttons.ButtonB].LongTextChanged += GPPage_LongTextChanged;
            PageStates.Add(TimelineEditor.Buttons.ButtonA, new TooltipState());
            PageStates[TimelineEditor.Buttons.ButtonA].StateIdChanged += GPPage_StateIdChanged;
            PageStates[TimelineEditor.Buttons.ButtonA].LongTextChanged += GPPage_LongTextChanged;
            PageStates.Add(TimelineEditor.Buttons.DpadDOWN, new TooltipState());
            PageStates[TimelineEditor.Buttons.DpadDOWN].StateIdChanged += GPPage_StateIdChanged;
            PageStates[TimelineEditor.Buttons.DpadDOWN].LongTextChanged += GPPage_LongTextChanged;
            PageStates.Add(TimelineEditor.Buttons.LeftTacSwitch1, new TooltipState());
            PageStates[TimelineEditor.Buttons.LeftTacSwitch1].StateIdChanged += GPPage_StateIdChanged;
            PageStates[TimelineEditor.Buttons.LeftTacSwitch1].LongTextChanged += GPPage_LongTextChanged;
            PageStates.Add(TimelineEditor.Buttons.LeftTacSwitch2, new TooltipState());
            PageStates[TimelineEditor.Buttons.LeftTacSwitch2].StateIdChanged += GPPage_StateIdChanged;
            PageStates[TimelineEditor.Buttons.LeftTacSwitch2].LongTextChanged += GPPage_LongTextChanged;
            PageStates.Add(TimelineEditor.Buttons.LeftTacSwitch3, new TooltipState());
            PageStates[TimelineEditor.Buttons.LeftTacSwitch3].StateIdChanged += GPPage_StateIdChanged;
            PageStates[TimelineEditor.Buttons.LeftTacSwitch3].LongTextChanged += GPPage_LongTextChanged;
            PageStates.Add(TimelineEditor.Buttons.RightTacSwitch1, new TooltipState());
            PageStates[TimelineEditor.Buttons.RightTacSwitch1].StateIdChanged += GPPage_StateIdChanged;
            PageStates[TimelineEditor.Buttons.RightTacSwitch1].LongTextChanged += GPPage_LongTextChanged;
            PageStates.Add(TimelineEditor.Buttons.RightTacSwitch2, new TooltipState());
            PageStates[TimelineEditor.Buttons.RightTacSwitch2].StateIdChanged += GPPage_StateIdChanged;
            PageStates[TimelineEditor.Buttons.RightTacSwitch2].LongTextChanged += GPPage_LongTextChanged;
            PageStates.Add(TimelineEditor.Buttons.RightTacSwitch3, new TooltipState());
            PageStates[TimelineEditor.Buttons.RightTacSwitch3].StateIdChanged += GPPage_StateIdChanged;
            PageStates[TimelineEditor.Buttons.RightTacSwitch3].LongTextChanged += GPPage_LongTextChanged;
            PageStates.Add(TimelineEditor.Buttons.StartButton, new TooltipState());
            PageStates[TimelineEditor.Buttons.StartButton].StateIdChanged += GPPage_StateIdChanged;
            PageStates[TimelineEditor.Buttons.StartButton].LongTextChanged += GPPage_LongTextChanged;
            PageStates.Add(TimelineEditor.Buttons.BackButton, new TooltipState());
            PageStates[TimelineEditor.Buttons.BackButton].StateIdChanged += GPPage_StateIdChanged;
            PageStates[TimelineEditor.Buttons.BackButton].LongTextChanged += GPPage_LongTextChanged;
            PageStates.Add(TimelineEditor.Buttons.LeftTrigger, new TooltipState());
            PageStates[TimelineEditor.Buttons.LeftTrigger].StateIdChanged += GPPage_StateIdChanged;
            PageStates[TimelineEditor.Buttons.LeftTrigger].LongTextChanged += GPPage_LongTextChanged;
            PageStates.Add(TimelineEditor.Buttons.RightTrigger, new TooltipState());
            PageStates[TimelineEditor.Buttons.RightTrigger].StateIdChanged += GPPage_StateIdChanged;
            PageStates[TimelineEditor.Buttons.RightTrigger].LongTextChanged += GPPage_LongTextChanged;
            
            PageColor = Color;
        }

        /// <summary>
        /// Picks the tooltip background by building a resource key from an optional prefix plus the
        /// side and group place of the tooltip.
        /// </summary>
        void GPPage_LongTextChanged(object sender, TooltipState.LongTextEventArgs e)
        {
            var t = sender as TooltipState;
            if (Application.Current.MainWindow is MainWindow)
            {
                MainWindow window = Application.Current.MainWindow as MainWindow;

                if(!window.myGPControl.GPButtonTooltipsDictionary.Keys.Contains(t.ButtonId))
                {
                    return;
                }

                if(window.UpdateGUIOnlyForFirstPage)
                {
                    return;
                }

                string suffix = string.Empty;

                // Empty text selects the DefaultMask brushes, e.g. a right singular tooltip looks
                // up "DefaultMaskGPRightBorderedTooltipBackground" instead of
                // "GPRightBorderedTooltipBackground".
                if (e.LongText == string.Empty)
                {
                    suffix = "DefaultMask";
                }

                // Singular tooltips take a bordered brush for their side; grouped ones take an
                // upper, middle or bottom brush.
                if (window.myGPControl.GPButtonTooltipsDictionary[t.ButtonId].IsTooltipSingular == true)
                {
                    if (window.myGPControl.GPButtonTooltipsDictionary[t.ButtonId].IsTooltipRight == true)
                    {
                        // The lookup is cast with as, so a resource that is missing or not a
                        // DrawingBrush sets the background to null.
                        window.myGPControl.GPButtonTooltipsDictionary[t.ButtonId].mainContainer.Background = window.myGPControl.GPButtonTooltipsDictionary[t.ButtonId].Resources[suffix + "GPRightBorderedTooltipBackground"] as DrawingBrush;
                        return;
                    }
                    else
                    {
                        window.myGPControl.GPButtonTooltipsDictionary[t.ButtonId].mainContainer.Background = window.myGPControl.GPButtonTooltipsDictionary[t.ButtonId].Resources[suffix + "GPLeftBorderedTooltipBackground"] as DrawingBrush;
                        return;
                    }
                }
                else
                {
                    // For a grouped tooltip whose upper, middle and lower flags are all unset, no
                    // branch is taken and the background stays as it was.
                    if (window.myGPControl.GPButtonTooltipsDictionary[t.ButtonId].IsTooltipRight == true)
                    {
                        if (window.myGPControl.GPButtonTooltipsDictionary[t.ButtonId].IsTooltipSingular == true)
                        {
                            window.myGPControl.GPButtonTooltipsDictionary[t.ButtonId].mainContainer.Background = window.myGPControl.GPButtonTooltipsDictionary[t.ButtonId].Resources[suffix + "GPRightBorderedTooltipBackground"] as DrawingBrush;
                            return;
                        }
                        else if (window.myGPControl.GPButtonTooltipsDictionary[t.ButtonId].IsTooltipUpper == true)
                        {
                            window.myGPControl.GPButtonTooltipsDictionary[t.ButtonId].mainContainer.Background = window.myGPControl.GPButtonTooltipsDictionary[t.ButtonId].Resources[suffix + "GPUpperRightGroupedTooltipBackground"] as DrawingBrush;
                            return;
                        }
                        else if (window.myGPControl.GPButtonTooltipsDictionary[t.ButtonId].IsTooltipMiddle == true)
                        {
                            window.myGPControl.GPButtonTooltipsDictionary[t.ButtonId].mainContainer.Background = window.myGPControl.GPButtonTooltipsDictionary[t.ButtonId].Resources[suffix + "GPMiddleRightGroupedTooltipBackground"] as DrawingBrush;
                            return;
                        }
                        else if (window.myGPControl.GPButtonTooltipsDictionary[t.ButtonId].IsTooltipLower == true)
                        {
                            window.myGPControl.GPButtonTooltipsDictionary[t.ButtonId].mainContainer.Background = window.myGPControl.GPButtonTooltipsDictionary[t.ButtonId].Resources[suffix + "GPBottomRightGroupedTooltipBackground"] as DrawingBrush;
                            return;
                        }
                    }
                    else
                    {
                        // On the left side a brush is set only when IsTooltipSingular is exactly
                        // false.
                        if (window.myGPControl.GPButtonTooltipsDictionary[t.ButtonId].IsTooltipSingular == false)
                        {
                            if (window.myGPControl.GPButtonTooltipsDictionary[t.ButtonId].IsTooltipUpper == true)
                            {
                                window.myGPControl.GPButtonTooltipsDictionary[t.ButtonId].mainContainer.Background = window.myGPControl.GPButtonTooltipsDictionary[t.ButtonId].Resources[suffix + "GPUpperLeftGroupedTooltipBackground"] as DrawingBrush;
                                return;
                            }
                            else if (window.myGPControl.GPButtonTooltipsDictionary[t.ButtonId].IsTooltipMiddle == true)
                            {
                                window.myGPControl.GPButtonTooltipsDictionary[t.ButtonId].mainContainer.Background = window.myGPControl.GPButtonTooltipsDictionary[t.ButtonId].Resources[suffix + "GPMiddleLeftGroupedTooltipBackground"] as DrawingBrush;
                                return;
                            }
                            else if (window.myGPControl.GPButtonTooltipsDictionary[t.ButtonId].IsTooltipLower == true)
                            {
                                window.myGPControl.GPButtonTooltipsDictionary[t.ButtonId].mainContainer.Background = window.myGPControl.GPButtonTooltipsDictionary[t.ButtonId].Resources[suffix + "GPBottomLeftGroupedTooltipBackground"] as DrawingBrush;
                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reacts to a button entering or leaving the macro-recording and recorded-playback states
        /// by enabling or disabling wheel-menu buttons on the tooltip controls.
        /// </summary>
        void GPPage_StateIdChanged(object sender, TooltipState.StateIdEventArgs e)
        {
            var t = sender as TooltipState;
            if (Application.Current.MainWindow is MainWindow)
            {
                MainWindow window = Application.Current.MainWindow as MainWindow;
                if (window.UpdateGUIOnlyForFirstPage)
                {
                    //Loading Page State from Vks
                    return;
                }
                if (!window.myGPControl.GPButtonTooltipsDictionary.Keys.Contains(t.ButtonId))
                {
                    return;
                }
                
                // While one tac switch records, the Record button is disabled on every other tac
                // switch and enabled on the recording one; non-tac buttons are left alone.
                if (e.NewId == TooltipStatesId.MacroRecording)
                {
                    foreach (var button in window.myGPControl.GPButtonTooltipsDictionary)
                    {
                        if (UIHelper.IsTacSwitchButton(button.Key) && button.Key != t.ButtonId)
                        {
                            window.myGPControl.GPButtonTooltipsDictionary[button.Key].WheelMenu.RecordButton.IsEnabled = false;
                        }
                        else if (UIHelper.IsTacSwitchButton(button.Key))
                        {
                            window.myGPControl.GPButtonTooltipsDictionary[button.Key].WheelMenu.RecordButton.IsEnabled = true;
                        }
                    }
                }

                // Leaving recording re-enables Record on every tac switch and gives back the
                // wheel-menu buttons of any tooltip that is in playback state.
                if (e.OldId == TooltipStatesId.MacroRecording && e.OldId != e.NewId)
                {
                    foreach (var button in window.myGPControl.GPButtonTooltipsDictionary)
                    {
                        if (UIHelper.IsTacSwitchButton(button.Key))
                        {
                            window.myGPControl.GPButtonTooltipsDictionary[button.Key].WheelMenu.RecordButton.IsEnabled = true;
                        }

                        // Tac switches get all their wheel-menu buttons back, other buttons only
                        // the set that EnableButtons restores.
                        if (button.Value.State.StateId == TooltipStatesId.RecordedMacroPlayback)
                        {
                            if (UIHelper.IsTacSwitchButton(window.myGPControl.GPButtonTooltipsDictionary[button.Key].State.ButtonId))
                            {
                                UIHelper.EnableAllButtons(ref window.myGPControl.GPButtonTooltipsDictionary[button.Key].WheelMenu);
                            }
                            else
                            {
                                UIHelper.EnableButtons(ref window.myGPControl.GPButtonTooltipsDictionary[button.Key].WheelMenu);
                            }
                        }
                    }
                }
                
                // The checks run in sequence, so going straight from recording to playback first
                // re-enables buttons in the block above and then disables this button's menu here.
                if (e.NewId == TooltipStatesId.RecordedMacroPlayback)
                {
                    //Disable other buttons than Show Text
                    
                    if (window.myGPControl.RecordedVkmStream != null && window.myGPControl.RecordedVkmStream.Length > 0)
                    {
                        // With a non-empty recorded stream only part of the menu is disabled and
                        // the text names the recorded file; otherwise the whole menu is disabled
                        // and a generic label is shown.
                        UIHelper.RecordedMacroPlaybackDisable(ref window.myGPControl.GPButtonTooltipsDictionary[t.ButtonId].WheelMenu);
                        t.LongText = "recorded.vkm";
                    }
                    else
                    {
                        UIHelper.DisableAllButtons(ref window.myGPControl.GPButtonTooltipsDictionary[t.ButtonId].WheelMenu);
                        t.LongText = "Recorded Macro Playback";
                    }
                }

                // Leaving playback restores this button's menu, all of it for a tac switch and the
                // EnableButtons set otherwise.
                if (e.OldId == TooltipStatesId.RecordedMacroPlayback && e.OldId != e.NewId)
                {
                    //Enable other buttons than Show Text
                    if (UIHelper.IsTacSwitchButton(t.ButtonId))
                    {
                        UIHelper.EnableAllButtons(ref window.myGPControl.GPButtonTooltipsDictionary[t.ButtonId].WheelMenu);
                    }
                    else
                    {
                        UIHelper.EnableButtons(ref window.myGPControl.GPButtonTooltipsDictionary[t.ButtonId].WheelMenu);
                    }
                }
            }
        }
    }
}
