using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TimelineEditor;
using System.Windows.Ink;
using System.Windows.Resources;
using System.Windows.Documents;
namespace CalnoRel
{
    //Helper class used for various UI functions.  These should be self-explanatory.
    public static class UIHelper
    {
        /// <summary>
        /// Depth-first search of the visual tree for the first descendant of type T, with the name
        /// childName when one is given. With a null or empty childName the first T found is
        /// returned. A T whose name does not match is skipped without searching below it. Returns
        /// null when nothing matches or parent is null.
        /// </summary>
        public static T FindChild<T>(DependencyObject parent, string childName)
           where T : DependencyObject
        {
            // Confirm parent and childName are valid.
            if (parent == null)
                return null;
            T foundChild = null;

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                // If the child is not of the request child type child
                T childType = child as T;
                // The descendants of a non-T child are searched before its next sibling, so the
                // first match in document order wins, not the shallowest one.
                if (childType == null)
                {
                    // recursively drill down the tree
                    foundChild = FindChild<T>(child, childName);

                    // If the child is found, break so we do not overwrite the found child. 
                    if (foundChild != null)
                        break;
                }
                else if (!string.IsNullOrEmpty(childName))
                {
                    var frameworkElement = child as FrameworkElement;

                    // If the child's name is set for search
                    if (frameworkElement != null && frameworkElement.Name == childName)
                    {
                        // if the child's name is of the request name
                        foundChild = (T)child;
                        break;
                    }
                }
                else
                {
                    // child element found.
                    foundChild = (T)child;
                    break;
                }
            }

            return foundChild;
        }

        /// <summary>
        /// Same search as FindChild but over the logical tree. A T with a non-matching name is also
        /// searched below, so named elements nested inside same-typed containers are still reached.
        /// </summary>
        public static T FindLogicalChild<T>(DependencyObject parent, string childName)
           where T : DependencyObject
        {
            // Confirm parent and childName are valid.
            if (parent == null)
                return null;
            
            T foundChild = null;

            foreach (var child in LogicalTreeHelper.GetChildren(parent))
            {
                // If the child is not of the request child type child
                T childType = child as T;
                if (childType == null)
                {
                    // recursively drill down the tree
                    foundChild = FindLogicalChild<T>(child as DependencyObject, childName);

                    // If the child is found, break so we do not overwrite the found child. 
                    if (foundChild != null)
                        break;
                }
                else if (!string.IsNullOrEmpty(childName))
                {
                    var frameworkElement = child as FrameworkElement;

                    // If the child's name is set for search
                    if (frameworkElement != null && frameworkElement.Name == childName)
                    {
                        // if the child's name is of the request name
                        foundChild = (T)child;
                        
                        break;
                    }
                    else
                    {
                        // recursively drill down the tree
                        foundChild = FindLogicalChild<T>(child as DependencyObject, childName);

                        // If the child is found, break so we do not overwrite the found child. 
                        if (foundChild != null)
                            break;
                    }
                }
                else
                {
                    // child element found.
                    foundChild = (T)child;
                    break;
                }
            }
            
            return foundChild;
        }

        /// <summary>
        /// Logical-tree search for the first T whose Width equals width exactly. A width of 0
        /// returns the first T found. Elements without an explicit Width hold NaN, which never
        /// compares equal, so only elements with Width set can match.
        /// </summary>
        public static T FindLogicalChildByWidth<T>(DependencyObject parent, double width)
            where T : DependencyObject
        {
            // Confirm parent and width are valid.
            if (parent == null)
                return null;

            T foundChild = null;

            foreach (var child in LogicalTreeHelper.GetChildren(parent))
            {
                // If the child is not of the request child type child
                T childType = child as T;
                if (childType == null)
                {
                    // recursively drill down the tree
                    foundChild = FindLogicalChildByWidth<T>(child as DependencyObject, width);

                    // If the child is found, break so we do not overwrite the found child. 
                    if (foundChild != null)
                        break;
                }
                else if (width != 0)
                {
                    var frameworkElement = child as FrameworkElement;

                    // If the child's width is set for search
                    if (frameworkElement != null && frameworkElement.Width == width)
                    {
                        // if the child's width is of the request width
                        foundChild = (T)child;

                        break;
                    }
                    else
                    {
                        // recursively drill down the tree
                        foundChild = FindLogicalChildByWidth<T>(child as DependencyObject, width);

                        // If the child is found, break so we do not overwrite the found child. 
                        if (foundChild != null)
                            break;
                    }
                }
                else
                {
                    // child element found.
                    foundChild = (T)child;
                    break;
                }
            }

            return foundChild;
        }

        /// <summary>
        /// Returns child itself or its nearest visual ancestor whose type name equals
        /// strParentType. The match is on the exact class name from DependencyObjectType, so a
        /// derived class with another name does not match its base's name. Returns null when the
        /// root is reached without a match.
        /// </summary>
        public static T FindParent<T>(DependencyObject child, string strParentType)
                      where T : DependencyObject
        {
            // Confirm child and ParentName are valid. 
            if (child == null) return null;

            T foundParent = null;


            if (child.DependencyObjectType.Name == strParentType)
            {
                foundParent = (T)child; //the parent of the image is of correct type - rare case
            }
            else
            {
                // Each ancestor on the way up is cast to T, so T must be a type all of them share,
                // such as DependencyObject. Otherwise the cast throws InvalidCastException. A text
                // element is not in the visual tree, so the climb goes on from its logical parent.
                foundParent = (T)(child is ContentElement ? LogicalTreeHelper.GetParent(child) : VisualTreeHelper.GetParent(child));
                if (foundParent != null) 
                    foundParent = FindParent<T>(foundParent, strParentType); //dig one step deeper into the visual tree
            }
            return foundParent;
        }

        /// <summary>
        /// Checks the type name of child itself first, then climbs the logical tree from its
        /// logical parent.
        /// </summary>
        public static T FindLogicalParent<T>(DependencyObject child, string strParentType)
                      where T : DependencyObject
        {
            // Confirm child and ParentName are valid. 
            if (child == null) return null;

            T foundParent = null;


            if (child.DependencyObjectType.Name == strParentType)
            {
                foundParent = (T)child; //the parent of the image is of correct type - rare case
            }
            else
            {
                foundParent = (T)LogicalTreeHelper.GetParent(child);
                if (foundParent != null)
                    foundParent = FindLogicalParent<T>(foundParent, strParentType); //dig one step deeper into the logical tree
            }
            return foundParent;
        }
        /// <summary>
        /// Finds children of DependencyObject matching a certain type.
        /// </summary>
        /// <typeparam name="T">Type of object for which to search.</typeparam>
        /// <param name="depObj">DependencyObject to search for children</param>
        /// <returns>The found objects.</returns>
        public static IEnumerable<T> FindVisualChildrenByType<T>(DependencyObject depObj)
            where T : DependencyObject
        {
            if (depObj != null)
            {
                // Iterate all direct and indirect children of the DependencyObject.
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        // Return as result, if the child object is required type.
                        yield return (T)child;
                    }

                    // Iterate into indirect children.
                    foreach (T childOfChild in FindVisualChildrenByType<T>(child))
                    {
                        // Each nested item is yielded again by every enclosing iterator, so the
                        // cost of producing an item grows with its depth.
                        yield return childOfChild;
                    }
                }
            }
        }

        /// <summary>
        /// True only for the three left and three right tac switches.
        /// </summary>
        public static bool IsTacSwitchButton(TimelineEditor.Buttons button)
        {
            if ((button == TimelineEditor.Buttons.LeftTacSwitch1) ||
                (button == TimelineEditor.Buttons.LeftTacSwitch2) ||
                (button == TimelineEditor.Buttons.LeftTacSwitch3) ||
                (button == TimelineEditor.Buttons.RightTacSwitch1) ||
                (button == TimelineEditor.Buttons.RightTacSwitch2) ||
                (button == TimelineEditor.Buttons.RightTacSwitch3))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Sets IsEnabled on the nine wheel menu buttons. Disabling runs after enabling, so a
        /// button in both lists ends up disabled, and a button in neither list keeps its current
        /// state. Both lists must be non-null. Buttons are matched by reference.
        /// </summary>
        public static void EnableDisableWheelMenuButtons(ref WheelMenuControl wheelMenu, List<Button> enable, List<Button> disable)
        {
            if (enable.Contains(wheelMenu.OpenButton))
                wheelMenu.OpenButton.IsEnabled = true;

            if (enable.Contains(wheelMenu.EditButton))
                wheelMenu.EditButton.IsEnabled = true;

            if (enable.Contains(wheelMenu.ToggleButton))
                wheelMenu.ToggleButton.IsEnabled = true;

            if (enable.Contains(wheelMenu.ReassignButton))
                wheelMenu.ReassignButton.IsEnabled = true;

            if (enable.Contains(wheelMenu.RecordButton))
                wheelMenu.RecordButton.IsEnabled = true;

            if (enable.Contains(wheelMenu.PageLeftButton))
                wheelMenu.PageLeftButton.IsEnabled = true;

            if (enable.Contains(wheelMenu.PageRightButton))
                wheelMenu.PageRightButton.IsEnabled = true;

            if (enable.Contains(wheelMenu.ClearButton))
                wheelMenu.ClearButton.IsEnabled = true;

            if (enable.Contains(wheelMenu.SaveButton))
                wheelMenu.SaveButton.IsEnabled = true;

            if (disable.Contains(wheelMenu.OpenButton))
                wheelMenu.OpenButton.IsEnabled = false;

            if (disable.Contains(wheelMenu.EditButton))
                wheelMenu.EditButton.IsEnabled = false;

            if (disable.Contains(wheelMenu.ToggleButton))
                wheelMenu.ToggleButton.IsEnabled = false;

            if (disable.Contains(wheelMenu.ReassignButton))
                wheelMenu.ReassignButton.IsEnabled = false;

            if (disable.Contains(wheelMenu.RecordButton))
                wheelMenu.RecordButton.IsEnabled = false;

            if (disable.Contains(wheelMenu.PageLeftButton))
                wheelMenu.PageLeftButton.IsEnabled = false;

            if (disable.Contains(wheelMenu.PageRightButton))
                wheelMenu.PageRightButton.IsEnabled = false;

            if (disable.Contains(wheelMenu.ClearButton))
                wheelMenu.ClearButton.IsEnabled = false;

            if (disable.Contains(wheelMenu.SaveButton))
                wheelMenu.SaveButton.IsEnabled = false;
        }
        public static void EnableButtons(ref WheelMenuControl wheelMenu)
        {
            // Save, Edit, Open and Clear become usable; Record, both paging buttons, Toggle and
            // Reassign are disabled.
            EnableDisableWheelMenuButtons(ref wheelMenu, new List<Button>() { wheelMenu.SaveButton, wheelMenu.EditButton, wheelMenu.OpenButton, wheelMenu.ClearButton }, new List<Button>() { wheelMenu.RecordButton, wheelMenu.PageLeftButton, wheelMenu.PageRightButton, wheelMenu.ToggleButton, wheelMenu.ReassignButton });
        }

        public static void RecordedMacroPlaybackDisable(ref WheelMenuControl wheelMenu)
        {
            // Only Save and Edit stay usable; every other wheel menu button, Open and Clear
            // included, is disabled.
            EnableDisableWheelMenuButtons(ref wheelMenu, new List<Button>() { wheelMenu.SaveButton, wheelMenu.EditButton }, new List<Button>() { wheelMenu.RecordButton, wheelMenu.OpenButton, wheelMenu.PageLeftButton, wheelMenu.PageRightButton, wheelMenu.ToggleButton, wheelMenu.ReassignButton, wheelMenu.ClearButton });
        }

        /// <summary>
        /// All nine buttons must be listed here and in EnableAllButtons, because a button left out
        /// keeps whatever state it had before.
        /// </summary>
        public static void DisableAllButtons(ref WheelMenuControl wheelMenu)
        {
            EnableDisableWheelMenuButtons(ref wheelMenu, new List<Button>() { },
                new List<Button>() { wheelMenu.SaveButton, wheelMenu.EditButton, wheelMenu.RecordButton, wheelMenu.OpenButton, wheelMenu.PageLeftButton, wheelMenu.PageRightButton, wheelMenu.ToggleButton, wheelMenu.ReassignButton, wheelMenu.ClearButton });
        }

        public static void EnableAllButtons(ref WheelMenuControl wheelMenu)
        {
            EnableDisableWheelMenuButtons(ref wheelMenu, new List<Button>() { wheelMenu.SaveButton, wheelMenu.EditButton, wheelMenu.RecordButton, wheelMenu.OpenButton, wheelMenu.PageLeftButton, wheelMenu.PageRightButton, wheelMenu.ToggleButton, wheelMenu.ReassignButton, wheelMenu.ClearButton },
                new List<Button>() { });
        }

        /// <summary>
        /// Returns the tooltip to the Clear state with no action button, no LED and no text. The
        /// colour is cleared in both the state and the selected colour.
        /// </summary>
        public static void ClearGPButtonTooltip(GPButtonTooltip tooltip)
        {
            tooltip.State.StateId = TooltipStatesId.Clear;
            tooltip.State.ActionButtonId = TimelineEditor.Buttons.None;
            tooltip.State.LedId = TimelineEditor.Buttons.None;
            tooltip.State.LongText = "";
            tooltip.State.Color = null;
            tooltip.TooltipColorSelected = null;
            tooltip.State.VkmOffset = uint.MaxValue;
        }

        /// <summary>
        /// value is a byte count shown as a percentage of 1 MiB. 10485.76 is 1024*1024/100, so
        /// 524288 bytes gives 50 and 2 MiB gives 200. Does nothing unless the main window is a
        /// MainWindow. It touches a WPF control, so it must run on the UI thread.
        /// </summary>
        public static void UpdateProgressBar(ulong value)
        {
            MainWindow main = Application.Current.MainWindow as MainWindow;
            if (main != null)
            {
                main.myMemoryUsageIndicatorControl.ProgressBar.Value = (double)value / 10485.76; // value/(1024*1024)*100
            }
        }

        /// <summary>
        /// Reports a VKM load error to the user. An Errors value without a case here leaves the
        /// text empty, and a dialog is still shown.
        /// </summary>
        public static void ProcessVKMError(Errors error)
        {
            String errStr = "";
            switch (error)
            {
                case Errors.VersionMismatch:
                    errStr = "VKM file has wrong version.";
                    break;
                case Errors.BadSpeedMultiplier:
                    errStr = "VKM file has bad speed multiplier.";
                    break;
                case Errors.MacroDataSizeMismatch:
                    errStr = "VKM file has wrong size of macro data.";
                    break;
                case Errors.HeadersMismatch:
                    errStr = "VKM file has wrong header.";
                    break;
                case Errors.DisplayOnTimeLineEditorError:
                    errStr = "VKM file is displayed with errors.";
                    break;
                case Errors.FatalError:
                    errStr = "Bad VKM file.";
                    break;
                case Errors.LastVKM:
                    errStr = "Empty VKM file.";
                    break;
            }

            // When the main window is not a MainWindow, the code falls back to a standard message
            // box, which shows the error icon instead of the warning icon.
            MainWindow main = Application.Current.MainWindow as MainWindow;
            if (main != null)
            {
                main.ModalDialog.ShowHandlerDialog(errStr, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
            {
                MessageBox.Show(errStr, "CalnoRel", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Mapping button ID to three strings: System, Short and Long.
        /// System: represents string to be used as index in resource dictionary.
        /// Short: represent string to be presented in a small place.
        /// Long: represent full string to be presented in a button tooltip.
        /// </summary>
        public static Dictionary<Buttons, ButtonInfo> ButtonsText = new Dictionary<Buttons, ButtonInfo>() 
                { { TimelineEditor.Buttons.None, new ButtonInfo {System="None", Short="None", Long="Select Button"} }, /* Default button representation */
                  { /* Buttons */
                    TimelineEditor.Buttons.SyncButton, new ButtonInfo {System="SyncButton", Short="SB", Long="Synchronization"} },
                    { TimelineEditor.Buttons.LeftBumper, new ButtonInfo {System="LeftBumper", Short="LB", Long="Left Bumper"} },
                    { TimelineEditor.Buttons.LeftStick, new ButtonInfo {System="LeftStick", Short="LS", Long="Left Stick"} },
                    { TimelineEditor.Buttons.RightStick, new ButtonInfo {System="RightStick", Short="RS", Long="Right Stick"} },
                    { TimelineEditor.Buttons.RightBumper, new ButtonInfo {System="RightBumper", Short="RB", Long="Right Bumper"} },
                    { TimelineEditor.Buttons.ButtonX, new ButtonInfo {System="ButtonX", Short="X", Long="Button X"} },
                    { TimelineEditor.Buttons.ButtonY, new ButtonInfo {System="ButtonY", Short="Y", Long="Button Y"} },
                    { TimelineEditor.Buttons.ButtonB, new ButtonInfo {System="ButtonB", Short="B", Long="Button B"} },
                    { TimelineEditor.Buttons.ButtonA, new ButtonInfo {System="ButtonA", Short="A", Long="Button A"} },
                    { TimelineEditor.Buttons.DpadUP, new ButtonInfo {System="DpadUP", Short=Convert.ToChar(0x25B2).ToString(), Long="D-pad Up"} },
                    { TimelineEditor.Buttons.DpadDOWN, new ButtonInfo {System="DpadDOWN", Short=Convert.ToChar(0x25BC).ToString(), Long="D-pad Down"} },
                    { TimelineEditor.Buttons.DpadLEFT, new ButtonInfo {System="DpadLEFT", Short=Convert.ToChar(0x25C4).ToString(), Long="D-pad Left"} },
                    { TimelineEditor.Buttons.DpadRIGHT, new ButtonInfo {System="DpadRIGHT", Short=Convert.ToChar(0x25BA).ToString(), Long="D-pad Right"} },
                    { TimelineEditor.Buttons.LeftTacSwitch1, new ButtonInfo {System="LeftTacSwitch1", Short="LT1", Long="Left Tac Switch 1"} },
                    { TimelineEditor.Buttons.LeftTacSwitch2, new ButtonInfo {System="LeftTacSwitch2", Short="LT2", Long="Left Tac Switch 2"} },
                    { TimelineEditor.Buttons.LeftTacSwitch3, new ButtonInfo {System="LeftTacSwitch3", Short="LT3", Long="Left Tac Switch 3"} },
                    { TimelineEditor.Buttons.RightTacSwitch1, new ButtonInfo {System="RightTacSwitch1", Short="RT1", Long="Right Tac Switch 1"} },
                    { TimelineEditor.Buttons.RightTacSwitch2, new ButtonInfo {System="RightTacSwitch2", Short="RT2", Long="Right Tac Switch 2"} },
                    { TimelineEditor.Buttons.RightTacSwitch3, new ButtonInfo {System="RightTacSwitch3", Short="RT3", Long="Right Tac Switch 3"} },
                    { TimelineEditor.Buttons.StartButton, new ButtonInfo {System="StartButton", Short="Start", Long="Start Button"} },
                    { TimelineEditor.Buttons.GuideButton, new ButtonInfo {System="GuideButton", Short="Guide", Long="Guide Button"} },
                    { TimelineEditor.Buttons.BackButton, new ButtonInfo {System="BackButton", Short="Back", Long="Back Button"} },
                    { TimelineEditor.Buttons.LeftTrigger, new ButtonInfo {System="LeftTrigger", Short="LT", Long="Left Trigger"} },
                    { TimelineEditor.Buttons.RightTrigger, new ButtonInfo {System="RightTrigger", Short="RT", Long="Right Trigger"} },
                    { TimelineEditor.Buttons.LeftStickXaxis, new ButtonInfo {System="LeftStickXaxis", Short="LSX", Long="Left Stick X Axis"} },
                    { TimelineEditor.Buttons.LeftStickYaxis, new ButtonInfo {System="LeftStickYaxis", Short="LSY", Long="Left Stick Y Axis"} },
                    { TimelineEditor.Buttons.RightStickXaxis, new ButtonInfo {System="RightStickXaxis", Short="RSX", Long="Right Stick X Axis"} },
                    { TimelineEditor.Buttons.RightStickYaxis, new ButtonInfo {System="RightStickYaxis", Short="RSY", Long="Right Stick Y Axis"} },
                    { /* LEDs */
                    TimelineEditor.Buttons.LED1, new ButtonInfo {System="LED1", Short="LED1", Long="LED 1"} },
                    { TimelineEditor.Buttons.LED2, new ButtonInfo {System="LED2", Short="LED2", Long="LED 2"} },
                    { TimelineEditor.Buttons.LED3, new ButtonInfo {System="LED3", Short="LED3", Long="LED 3"} },
                    { TimelineEditor.Buttons.LED4, new ButtonInfo {System="LED4", Short="LED4", Long="LED 4"} },
                   };
    }
}
