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
        public Dictionary<TimelineEditor.Buttons, TooltipState> PageStates;
        public Brush PageColor;

        public GPPage(Brush Color)
        {
            PageStates = new Dictionary<TimelineEditor.Buttons, TooltipState>();

            PageStates.Add(TimelineEditor.Buttons.Up, new TooltipState());
            PageStates[TimelineEditor.Buttons.Up].StateIdChanged += GPPage_StateIdChanged;
            PageStates[TimelineEditor.Buttons.Up].LongTextChanged += GPPage_LongTextChanged;
            PageStates.Add(TimelineEditor.Buttons.Down, new TooltipState());
            PageStates[TimelineEditor.Buttons.Down].StateIdChanged += GPPage_StateIdChanged;
            PageStates[TimelineEditor.Buttons.Down].LongTextChanged += GPPage_LongTextChanged;
            PageStates.Add(TimelineEditor.Buttons.W1, new TooltipState());
            PageStates[TimelineEditor.Buttons.W1].StateIdChanged += GPPage_StateIdChanged;
            PageStates[TimelineEditor.Buttons.W1].LongTextChanged += GPPage_LongTextChanged;
            PageStates.Add(TimelineEditor.Buttons.W2, new TooltipState());
            PageStates[TimelineEditor.Buttons.W2].StateIdChanged += GPPage_StateIdChanged;
            PageStates[TimelineEditor.Buttons.W2].LongTextChanged += GPPage_LongTextChanged;
            PageStates.Add(TimelineEditor.Buttons.W3, new TooltipState());
            PageStates[TimelineEditor.Buttons.W3].StateIdChanged += GPPage_StateIdChanged;
            PageStates[TimelineEditor.Buttons.W3].LongTextChanged += GPPage_LongTextChanged;
            PageStates.Add(TimelineEditor.Buttons.W4, new TooltipState());
            PageStates[TimelineEditor.Buttons.W4].StateIdChanged += GPPage_StateIdChanged;
            PageStates[TimelineEditor.Buttons.W4].LongTextChanged += GPPage_LongTextChanged;
            PageStates.Add(TimelineEditor.Buttons.W5, new TooltipState());
            PageStates[TimelineEditor.Buttons.W5].StateIdChanged += GPPage_StateIdChanged;
            PageStates[TimelineEditor.Buttons.W5].LongTextChanged += GPPage_LongTextChanged;
            PageStates.Add(TimelineEditor.Buttons.W6, new TooltipState());
            PageStates[TimelineEditor.Buttons.W6].StateIdChanged += GPPage_StateIdChanged;
            PageStates[TimelineEditor.Buttons.W6].LongTextChanged += GPPage_LongTextChanged;
            PageStates.Add(TimelineEditor.Buttons.Down2, new TooltipState());
            PageStates[TimelineEditor.Buttons.Down2].StateIdChanged += GPPage_StateIdChanged;
            PageStates[TimelineEditor.Buttons.Down2].LongTextChanged += GPPage_LongTextChanged;
            PageStates.Add(TimelineEditor.Buttons.Stop, new TooltipState());
            PageStates[TimelineEditor.Buttons.Stop].StateIdChanged += GPPage_StateIdChanged;
            PageStates[TimelineEditor.Buttons.Stop].LongTextChanged += GPPage_LongTextChanged;
            PageStates.Add(TimelineEditor.Buttons.Play, new TooltipState());
            PageStates[TimelineEditor.Buttons.Play].StateIdChanged += GPPage_StateIdChanged;
            PageStates[TimelineEditor.Buttons.Play].LongTextChanged += GPPage_LongTextChanged;
            PageStates.Add(TimelineEditor.Buttons.Pause, new TooltipState());
            PageStates[TimelineEditor.Buttons.Pause].StateIdChanged += GPPage_StateIdChanged;
            PageStates[TimelineEditor.Buttons.Pause].LongTextChanged += GPPage_LongTextChanged;
            PageStates.Add(TimelineEditor.Buttons.Wframe, new TooltipState());
            PageStates[TimelineEditor.Buttons.Wframe].StateIdChanged += GPPage_StateIdChanged;
            PageStates[TimelineEditor.Buttons.Wframe].LongTextChanged += GPPage_LongTextChanged;
            PageStates.Add(TimelineEditor.Buttons.Wtime, new TooltipState());
            PageStates[TimelineEditor.Buttons.Wtime].StateIdChanged += GPPage_StateIdChanged;
            PageStates[TimelineEditor.Buttons.Wtime].LongTextChanged += GPPage_LongTextChanged;
            PageStates.Add(TimelineEditor.Buttons.Frame, new TooltipState());
            PageStates[TimelineEditor.Buttons.Frame].StateIdChanged += GPPage_StateIdChanged;
            PageStates[TimelineEditor.Buttons.Frame].LongTextChanged += GPPage_LongTextChanged;
            PageStates.Add(TimelineEditor.Buttons.Time, new TooltipState());
            PageStates[TimelineEditor.Buttons.Time].StateIdChanged += GPPage_StateIdChanged;
            PageStates[TimelineEditor.Buttons.Time].LongTextChanged += GPPage_LongTextChanged;
            PageStates.Add(TimelineEditor.Buttons.SW1, new TooltipState());
            PageStates[TimelineEditor.Buttons.SW1].StateIdChanged += GPPage_StateIdChanged;
            PageStates[TimelineEditor.Buttons.SW1].LongTextChanged += GPPage_LongTextChanged;
            PageStates.Add(TimelineEditor.Buttons.SW2, new TooltipState());
            PageStates[TimelineEditor.Buttons.SW2].StateIdChanged += GPPage_StateIdChanged;
            PageStates[TimelineEditor.Buttons.SW2].LongTextChanged += GPPage_LongTextChanged;
            PageStates.Add(TimelineEditor.Buttons.SW3, new TooltipState());
            PageStates[TimelineEditor.Buttons.SW3].StateIdChanged += GPPage_StateIdChanged;
            PageStates[TimelineEditor.Buttons.SW3].LongTextChanged += GPPage_LongTextChanged;
            PageStates.Add(TimelineEditor.Buttons.SW4, new TooltipState());
            PageStates[TimelineEditor.Buttons.SW4].StateIdChanged += GPPage_StateIdChanged;
            PageStates[TimelineEditor.Buttons.SW4].LongTextChanged += GPPage_LongTextChanged;
            
            PageColor = Color;
        }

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

                if (e.LongText == string.Empty)
                {
                    suffix = "DefaultMask";
                }

                if (window.myGPControl.GPButtonTooltipsDictionary[t.ButtonId].IsTooltipSingular == true)
                {
                    if (window.myGPControl.GPButtonTooltipsDictionary[t.ButtonId].IsTooltipRight == true)
                    {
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

                if (e.OldId == TooltipStatesId.MacroRecording && e.OldId != e.NewId)
                {
                    foreach (var button in window.myGPControl.GPButtonTooltipsDictionary)
                    {
                        if (UIHelper.IsTacSwitchButton(button.Key))
                        {
                            window.myGPControl.GPButtonTooltipsDictionary[button.Key].WheelMenu.RecordButton.IsEnabled = true;
                        }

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
                
                if (e.NewId == TooltipStatesId.RecordedMacroPlayback)
                {
                    //Disable other buttons than Show Text
                    
                    if (window.myGPControl.RecordedVkmStream != null && window.myGPControl.RecordedVkmStream.Length > 0)
                    {
                        UIHelper.RecordedMacroPlaybackDisable(ref window.myGPControl.GPButtonTooltipsDictionary[t.ButtonId].WheelMenu);
                        t.LongText = "recorded.vkm";
                    }
                    else
                    {
                        UIHelper.DisableAllButtons(ref window.myGPControl.GPButtonTooltipsDictionary[t.ButtonId].WheelMenu);
                        t.LongText = "Recorded Macro Playback";
                    }
                }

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
