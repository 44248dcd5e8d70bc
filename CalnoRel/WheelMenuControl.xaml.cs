/*
 * A WPF user control that shows a wheel of action buttons for the gamepad button tooltip kept in
 * Application.Current.Properties["HoveredTooltip"]. The constructor gives each wheel button an
 * Action holding a color string and label. Hovering a button parses its CommandParameter into
 * WheelMenuButtonColor and shows its label on the tooltip. Clicking a button changes that
 * tooltip's state and, through the main window, the macro library (aVKS), the timeline editor or
 * one of three selection popups. Save and Open encrypt or decrypt .vkm files with AES settings
 * read from application properties, so both build the cipher the same way.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.IO;
using System.Security.Principal;
using AESEncryption;
using TimelineEditor;

namespace CalnoRel
{
    /// <summary>
    /// Interaction logic for WheelMenuControl.xaml
    /// </summary>
    public partial class WheelMenuControl : UserControl
    {

        /// <summary>
        /// Registered without default metadata, so the value is null until WheelButton_MouseEnter
        /// sets it. The Save, Open, Edit, Page Left and Page Right handlers then reuse it as the
        /// color of the tooltip's new state.
        /// </summary>
        public static DependencyProperty WheelMenuButtonColorProperty =
            DependencyProperty.Register("WheelMenuButtonColor", typeof(Brush), typeof(WheelMenuControl));

        /// <summary>
        /// Reads and writes go through GetValue/SetValue, so the value lives in the WPF property
        /// system rather than in a field.
        /// </summary>
        public Brush WheelMenuButtonColor
        {
            get { return (Brush)GetValue(WheelMenuButtonColorProperty); }
            set { SetValue(WheelMenuButtonColorProperty, value); }
        }

        private Buttons _ButtonId;
        /// <summary>
        /// Setting this also switches five wheel buttons: Record, Page Left, Page Right, Reassign
        /// and Toggle are enabled only when UIHelper.IsTacSwitchButton accepts the new id. Open,
        /// Edit, Clear and Save are not touched here.
        /// </summary>
        public Buttons ButtonId
        {
            get
            {
                return this._ButtonId;
            }
            set
            {
                // The field is stored before the check, so the getter and the enabled flags agree
                // once the setter returns.
                this._ButtonId = value;
                if (UIHelper.IsTacSwitchButton(this._ButtonId))
                {
                    this.RecordButton.IsEnabled = true;
                    this.PageLeftButton.IsEnabled = true;
                    this.PageRightButton.IsEnabled = true;
                    this.ReassignButton.IsEnabled = true;
                    this.ToggleButton.IsEnabled = true;
                }
                else
                {
                    this.RecordButton.IsEnabled = false;
                    this.PageLeftButton.IsEnabled = false;
                    this.PageRightButton.IsEnabled = false;
                    this.ReassignButton.IsEnabled = false;
                    this.ToggleButton.IsEnabled = false;
                }
           }
        }

        /// <summary>
        /// InitializeComponent has to run first, because the named buttons used below are created
        /// by it. Each button then gets its own Action as DataContext with a color string and
        /// label. Open, Edit and Save share one color string, Page Left and Page Right share
        /// another, and Record and Clear share a third.
        /// </summary>
        public WheelMenuControl()
        {
            InitializeComponent();

            // Set colors.
            Action aArgs = new Action();
            aArgs.Color = "#FF5f880f";
            aArgs.Text = "Open Macro";
            // A new Action is created for each button rather than reusing one instance, so no two
            // buttons share a DataContext object.
            this.OpenButton.DataContext = aArgs;
            aArgs = new Action();
            aArgs.Color = "#FF5f880f";
            aArgs.Text = "Edit Macro";
            this.EditButton.DataContext = aArgs;
            aArgs = new Action();
            aArgs.Color = "#FF1c5191";
            aArgs.Text = "Toggle Macro On/Off";
            this.ToggleButton.DataContext = aArgs;
            aArgs = new Action();
            aArgs.Color = "#FF6a2393";
            aArgs.Text = "Button Reassignment";
            this.ReassignButton.DataContext = aArgs;
            aArgs = new Action();
            aArgs.Color = "#FF9b1b33";
            aArgs.Text = "Macro Recording";
            this.RecordButton.DataContext = aArgs;
            aArgs = new Action();
            aArgs.Color = "#FFd3bb28";
            aArgs.Text = "Page Left";
            this.PageLeftButton.DataContext = aArgs;
            aArgs = new Action();
            aArgs.Color = "#FFd3bb28";
            aArgs.Text = "Page Right";
            this.PageRightButton.DataContext = aArgs;
            aArgs = new Action();
            aArgs.Color = "#FF9b1b33";
            aArgs.Text = "Clear";
            this.ClearButton.DataContext = aArgs;
            aArgs = new Action();
            aArgs.Color = "#FF5f880f";
            aArgs.Text = "Save Macro";
            this.SaveButton.DataContext = aArgs;
        }

        #region Event Handlers

        /// <summary>
        /// Entering the wheel asks the main window's page selector to close its color picker. The
        /// cast assumes the application's main window is a MainWindow.
        /// </summary>
        private void WheelMenu_MouseEnter(object sender, MouseEventArgs e)
        {
            MainWindow window = Application.Current.MainWindow as MainWindow;
            window.myPageSelector.CloseColorPicker();
        }

        /// <summary>
        /// Shared hover handler for the wheel buttons. BrushConverter parses the button's
        /// CommandParameter, for example an ARGB hex string of the kind set in the constructor,
        /// into WheelMenuButtonColor. That value is then shown on the hovered tooltip together with
        /// the button's label.
        /// </summary>
        private void WheelButton_MouseEnter(object sender, MouseEventArgs e)
        {
            // Update tooltip text while hovered.
            Button button = sender as Button;
            var converter = new BrushConverter();
            this.WheelMenuButtonColor = (Brush)converter.ConvertFromString((button.CommandParameter as string));
            // The entry is read from application properties; the as cast gives null when the key
            // is absent or holds another type, and then only WheelMenuButtonColor changes.
            GPButtonTooltip tooltip = Application.Current.Properties["HoveredTooltip"] as GPButtonTooltip;
            if (tooltip != null)
            {
                // The tooltip's current color is saved in TooltipColorSelected before the hover
                // color replaces it, so WheelButton_MouseLeave can put it back.
                tooltip.TooltipColorSelected = tooltip.TooltipColor;
                tooltip.TooltipColor = this.WheelMenuButtonColor;
                // The label is the button's Content taken as a string; non-string content gives
                // null.
                tooltip.WheelMenuElementInfoText.Text = (button.Content as string);
                // Display text.
                tooltip.WheelMenuElementInfoContainer.Opacity = 100;
            }
        }

        /// <summary>
        /// Reverses the hover: the info container is hidden, the color saved in
        /// TooltipColorSelected comes back and the label is emptied.
        /// </summary>
        private void WheelButton_MouseLeave(object sender, MouseEventArgs e)
        {
            GPButtonTooltip tooltip = Application.Current.Properties["HoveredTooltip"] as GPButtonTooltip;
            if (tooltip != null)
            {
                // Hide text.
                tooltip.WheelMenuElementInfoContainer.Opacity = 0;
                tooltip.TooltipColor = tooltip.TooltipColorSelected;
                tooltip.WheelMenuElementInfoText.Text = "";
            }
        }

        /// <summary>
        /// IsVKSChanged is set first, even when no tooltip is hovered. If the button holds a
        /// library macro, that macro is removed by its offset, and every tooltip whose
        /// ActionButtonId names this button is cleared. For example, if ButtonB toggles ButtonA,
        /// clearing ButtonA also clears ButtonB. If the button is recording, every tooltip in
        /// recorded playback is cleared. The hovered tooltip is cleared last.
        /// </summary>
        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            GPButtonTooltip tooltip = Application.Current.Properties["HoveredTooltip"] as GPButtonTooltip;
            MainWindow window = Application.Current.MainWindow as MainWindow;
            window.IsVKSChanged = true;

            if (tooltip != null)
            {
                if (tooltip.State.StateId == TooltipStatesId.MacroAssigned)
                {
                    window.aVKS.RemoveByOffset(tooltip.State.VkmOffset);

                    foreach (KeyValuePair<Buttons, GPButtonTooltip> item in window.myGPControl.GPButtonTooltipsDictionary)
                    {
                        if (item.Value.State.ActionButtonId == tooltip.State.ButtonId)
                        {
                            UIHelper.ClearGPButtonTooltip(item.Value);
                        }
                    }
                }

                // Recorded playback tooltips are cleared here whichever button they sit on, not
                // only those linked to this one.
                if (tooltip.State.StateId == TooltipStatesId.MacroRecording)
                {
                    foreach (KeyValuePair<Buttons, GPButtonTooltip> item in window.myGPControl.GPButtonTooltipsDictionary)
                    {
                        if (item.Value.State.StateId == TooltipStatesId.RecordedMacroPlayback)
                        {
                            UIHelper.ClearGPButtonTooltip(item.Value);
                        }
                    }
                }

                UIHelper.ClearGPButtonTooltip(tooltip);
            }
        }

        /// <summary>
        /// The handler runs only when LongText contains ".vkm" or the tooltip holds recorded
        /// playback, and LongText becomes the suggested file name. Recorded playback writes the
        /// encrypted RecordedVkmStream. Any other state reads the library macro at VkmOffset,
        /// rewrites the file name embedded in it, stores it back and writes it encrypted.
        /// </summary>
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            String fileName = "";
            GPButtonTooltip tooltip = Application.Current.Properties["HoveredTooltip"] as GPButtonTooltip;
            // String.Contains is case-sensitive here, so ".VKM" in LongText does not pass this
            // check.
            if (tooltip.State.LongText.Contains(".vkm") || tooltip.State.StateId == TooltipStatesId.RecordedMacroPlayback)
            {
                fileName = tooltip.State.LongText;

                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.FileName = fileName;
                // Set filter for file extension and default file extension 
                saveFileDialog.DefaultExt = ".vkm";
                saveFileDialog.Filter = "Valhalla Macros files (.vkm)|*.vkm";
                bool? result = saveFileDialog.ShowDialog();

                // ShowDialog returns a nullable bool; only an explicit true, meaning the user
                // confirmed, continues, and false or null ends the handler.
                if ((result == true) && (result != null))
                {
                    // Only the name part of the chosen path is kept for LongText and the embedded
                    // name. For example, C:\Macros\jump.vkm gives jump.vkm, while the full path is
                    // used for writing.
                    String vkmFilename = Path.GetFileName(saveFileDialog.FileName);

                    // Save the .VKM in the user's chosen location with the extracted name.
                    MainWindow window = Application.Current.MainWindow as MainWindow;
                    // Key size, padding and cipher mode come from application properties, and the
                    // key string is passed to each Encrypt or Decrypt call.
                    RijndaelWrapper AESWrapper = new RijndaelWrapper(
                        (Int32)Application.Current.Properties["AES_KEY_SIZE"],
                        (PaddingMode)Application.Current.Properties["AES_PADDING_MODE"],
                        (CipherMode)Application.Current.Properties["AES_CIPHER_MODE"]);
                    // Recorded playback with a null or empty stream falls through both branches,
                    // so nothing is written and the tooltip is unchanged.
                    if (tooltip.State.StateId == TooltipStatesId.RecordedMacroPlayback && (window.myGPControl.RecordedVkmStream != null && (window.myGPControl.RecordedVkmStream.Length > 0)))
                    {
                        VKMHelper.SaveVKM(saveFileDialog.FileName, AESWrapper.Encrypt(window.myGPControl.RecordedVkmStream, (String)Application.Current.Properties["AES_KEY"]));
                        // Only LongText changes; the tooltip stays in recorded playback and
                        // nothing is added to the library.
                        tooltip.State.LongText = vkmFilename;
                    }
                    else if (tooltip.State.StateId != TooltipStatesId.RecordedMacroPlayback)
                    {
                        // SetVkmFileName takes Data by ref, so the array itself can be replaced.
                        // SetVkm then stores the renamed info before those same bytes are
                        // encrypted, so the library entry and the file carry the same name.
                        VKMInfo vkmInfo = window.aVKS.GetVkm(tooltip.State.VkmOffset);
                        window.aVKS.SetVkmFileName(ref vkmInfo.Data, vkmFilename);
                        window.aVKS.SetVkm(vkmInfo);
                        VKMHelper.SaveVKM(saveFileDialog.FileName,
                        AESWrapper.Encrypt(vkmInfo.Data,
                        (String)Application.Current.Properties["AES_KEY"]));

                        // After a library save the tooltip becomes MacroAssigned, with the current
                        // hover color and the chosen file name.
                        if (tooltip != null)
                        {
                            tooltip.State.StateId = TooltipStatesId.MacroAssigned;
                            tooltip.State.Color = this.WheelMenuButtonColor;
                            tooltip.State.LongText = vkmFilename;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads an encrypted .vkm file into the library for the hovered button, step by step. The
        /// bytes are read, then decrypted, and any exception is reported as an invalid format. Next
        /// come a library space check, validation by the timeline editor and removal of any macro
        /// the button already holds. The new macro is then added under a new offset and the tooltip
        /// marked MacroAssigned. IsVKSChanged is set as soon as a file is chosen, even if a later
        /// step rejects it.
        /// </summary>
        private void OpenButton_Click(object sender, RoutedEventArgs e)
        {
            // Create OpenFileDialog.
            OpenFileDialog openFileDialog = new OpenFileDialog();

            // Defaulting to no file name.
            openFileDialog.FileName = "";

            // Set filter for file extension and default file extension 
            openFileDialog.DefaultExt = ".vkm";
            openFileDialog.Filter = "Valhalla Macros files (.vkm)|*.vkm";

            // Display OpenFileDialog by calling ShowDialog method 
            Nullable<bool> result = openFileDialog.ShowDialog();

            // Get the selected file name and load it.
            if ((result == true) && (result != null))
            {
                MainWindow window = Application.Current.MainWindow as MainWindow;
                window.IsVKSChanged = true;

                // Read file and convert back to byte[]
                byte[] vkm = VKMHelper.ReadVKM(openFileDialog.FileName);
                RijndaelWrapper AESWrapper = new RijndaelWrapper(
                    (Int32)Application.Current.Properties["AES_KEY_SIZE"],
                    (PaddingMode)Application.Current.Properties["AES_PADDING_MODE"],
                    (CipherMode)Application.Current.Properties["AES_CIPHER_MODE"]);

                // Starts as null and is set to null again on a failed decrypt, so the size check
                // and validation are skipped.
                Byte[] stream = null;
                try
                {
                    stream = AESWrapper.Decrypt(vkm, (String)Application.Current.Properties["AES_KEY"]);
                }
                catch (Exception)
                {
                    // In case file is not encrypted.
                    MessageBox.Show("Invalid file format.", "CalnoRel", MessageBoxButton.OK, MessageBoxImage.Error);
                    stream = null;
                }

                // The new total, summed in UInt64, must stay below VKS_MAX_SIZE. For example, a
                // MacrosSize of 900 plus a 100-byte stream against a maximum of 1000 gives 1000,
                // which is rejected because equality also fails.
                if (stream != null)
                {
                    // Validate size.
                    if (window.aVKS.MacrosSize + (UInt64)stream.Length >= VKS.VKS_MAX_SIZE)
                    {
                        // Display not enough space message.
                        window.ModalDialog.ShowHandlerDialog("There is not enough space in the Macro Library to store your macro.", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        // Returns before the old macro is removed, so the space a replaced macro
                        // would free is not counted in the check above.
                        return;
                    }

                    // ValidateVKM returns an Int32 compared with Errors.None; any other value is
                    // passed to UIHelper.ProcessVKMError and the library stays unchanged.
                    Int32 error = window.TimeLineEditorControl.ValidateVKM(stream);
                    if (error == (Int32)Errors.None)
                    {
                        // Get access to the HoveredTooltip.
                        GPButtonTooltip tooltip = Application.Current.Properties["HoveredTooltip"] as GPButtonTooltip;

                        // The replaced macro leaves the library; the tooltips that toggle this
                        // button keep pointing at it, since it still holds a macro.
                        if (tooltip.State.StateId == TooltipStatesId.MacroAssigned)
                        {
                            // Removal comes before CalculateNewOffset, so the new offset is worked
                            // out on the library without the old entry.
                            window.aVKS.RemoveByOffset(tooltip.State.VkmOffset);
                        }

                        // Add to VKS.
                        UInt32 offset = window.aVKS.CalculateNewOffset();
                        // The macro is tagged with the hovered button's id and the page currently
                        // selected in the page selector, cast to UInt16.
                        window.aVKS.AddVkm(offset, tooltip.ButtonId, stream, (UInt16)window.myPageSelector.SelectedPage);
                        tooltip.State.VkmOffset = offset;


                        tooltip.State.StateId = TooltipStatesId.MacroAssigned;
                        // LongText comes from the file name embedded in the decrypted data, not
                        // from the path picked in the dialog.
                        tooltip.State.LongText = window.aVKS.GetVkmFileName(stream);

                        // The state color is the hover color of the Open button, since that was
                        // the last wheel button entered.
                        tooltip.State.Color = this.WheelMenuButtonColor;
                    }
                    else
                    {
                        // Whoops.
                        UIHelper.ProcessVKMError((Errors)error);
                    }
                }
            }
        }

        /// <summary>
        /// Opens the timeline editor for the hovered tooltip and sets the tooltip color to the
        /// current hover color. Outside recorded playback it widens the buttons column, shows the
        /// save button and selects the timeline page. It then loads the library macro at VkmOffset,
        /// or starts an untitled empty macro when there is none. For recorded playback it loads
        /// RecordedVkmStream, or clears all markers when the stream is null or empty.
        /// </summary>
        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            GPButtonTooltip tooltip = Application.Current.Properties["HoveredTooltip"] as GPButtonTooltip;
            tooltip.State.Color = WheelMenuButtonColor;

            MainWindow window = Application.Current.MainWindow as MainWindow;
            window.IsVKSChanged = true;

            if (tooltip.State.StateId != TooltipStatesId.RecordedMacroPlayback)
            {
                window.ButtonsGrid.ColumnDefinitions[1].Width = new GridLength(310);
                window.ButtonsStackPanel.Width = 300;
                window.btnSaveVKM.Visibility = System.Windows.Visibility.Visible;
                window.timelinePage.IsSelected = true;

                // Set before processing, so the tooltip is in EditMacro state even if ProcessVKM
                // reports an error. Only a button that holds a macro or none is edited; any other
                // keeps its own state when the edit is dropped.
                if (tooltip.State.StateId == TooltipStatesId.Clear || tooltip.State.StateId == TooltipStatesId.MacroAssigned)
                {
                    tooltip.State.StateId = TooltipStatesId.EditMacro;
                }

                // UInt32.MaxValue in VkmOffset marks a button with no library macro. The library
                // path passes true as ProcessVKM's second argument, while the recorded path passes
                // false.
                if (tooltip.State.VkmOffset != UInt32.MaxValue)
                {
                    // Assigned.
                    Int32 error = window.TimeLineEditorControl.ProcessVKM(window.aVKS.GetVkm(tooltip.State.VkmOffset).Data, true);
                    if (error != (Int32)Errors.None)
                    {
                        // Whoops.
                        UIHelper.ProcessVKMError((Errors)error);
                    }
                }
                else
                {
                    // With no macro to load, the editor is flagged as opened from the library, the
                    // file label shows VKMHelper.UntitledVKM and the markers are cleared.
                    window.TimeLineEditorControl.IsOpenedFromLibrary = true;
                    window.lblVKSFileName.Text = VKMHelper.UntitledVKM;
                    window.TimeLineEditorControl.ClearAllMarkers();
                }
            }
            else
            {
                window.timelinePage.IsSelected = true;

                // Recorded playback.
                if (window.myGPControl.RecordedVkmStream != null && (window.myGPControl.RecordedVkmStream.Length > 0))
                {
                    Int32 error = window.TimeLineEditorControl.ProcessVKM(window.myGPControl.RecordedVkmStream, false);
                    if (error != (Int32)Errors.None)
                    {
                        // Whoops.
                        UIHelper.ProcessVKMError((Errors)error);
                    }
                }
                else
                {
                    window.TimeLineEditorControl.ClearAllMarkers();
                }
            }
        }

        /// <summary>
        /// Prepares and shows the toggle popup for the hovered tooltip. The popup's two combo boxes
        /// are preselected with the tooltip's target button and LED, falling back to a None entry
        /// when nothing ends up selected. Filters are then reapplied to both lists before the popup
        /// is made visible and focused.
        /// </summary>
        private void ToggleButton_Click(object sender, RoutedEventArgs e)
        {
            // Get access to the HoveredTooltip.
            GPButtonTooltip tooltip = Application.Current.Properties["HoveredTooltip"] as GPButtonTooltip;
            MainWindow window = Application.Current.MainWindow as MainWindow;
            window.IsVKSChanged = true;

            if (tooltip != null)
            {
                // Hide text.
                tooltip.WheelMenuElementInfoContainer.Opacity = 0;
                tooltip.WheelMenuElementInfoText.Text = "";

                // KeyValuePair is a struct compared by value, so this new pair picks the list
                // entry with the same key and text.
                window.togglePopupButtonSelectorComboBox.SelectedItem = new KeyValuePair<Buttons, String>(tooltip.State.ActionButtonId, UIHelper.ButtonsText[tooltip.State.ActionButtonId].Long);
                // None has no LED text lookup, so it shows "LED Indicator" and must
                // match the placeholder entry's text exactly.
                window.togglePopupledSelectorComboBox.SelectedItem = new KeyValuePair<Buttons, String>(tooltip.State.LedId, (tooltip.State.LedId == Buttons.None ? "LED Indicator" : UIHelper.ButtonsText[tooltip.State.LedId].Long));

                // Default buttons.
                if (window.togglePopupButtonSelectorComboBox.SelectedItem == null)
                {
                    // None.
                    window.togglePopupButtonSelectorComboBox.SelectedItem = new KeyValuePair<Buttons, String>(Buttons.None, UIHelper.ButtonsText[Buttons.None].Long);
                }
                if (window.togglePopupledSelectorComboBox.SelectedItem == null)
                {
                    window.togglePopupledSelectorComboBox.SelectedItem = new KeyValuePair<Buttons, String>(Buttons.None, "LED Indicator");
                }

                // Clearing Filter and then adding the predicate replaces any earlier filter.
                // Assigning a filter makes the view re-run it, so the list reflects the tooltip
                // states at the moment the popup opens.
                ICollectionView view = CollectionViewSource.GetDefaultView(window.togglePopupButtonSelectorComboBox.ItemsSource);
                view.Filter = null;
                view.Filter += ToggleFilterPredicate;

                // The LED filter is applied only after the LED selection is set, because
                // ToggleLedFilterPredicate reads that selection to keep the button's own LED
                // listed.
                ICollectionView ledView = CollectionViewSource.GetDefaultView(window.togglePopupledSelectorComboBox.ItemsSource);
                ledView.Filter = null;
                ledView.Filter += ToggleLedFilterPredicate;
            }

            // A synthetic MouseLeave, with timestamp 0, is raised on this control so that its
            // handlers for that event run before the popup appears.
            MouseEventArgs args = new MouseEventArgs(System.Windows.Input.Mouse.PrimaryDevice, 0);
            args.RoutedEvent = WheelMenuControl.MouseLeaveEvent;
            this.RaiseEvent(args);

            // The popup is shown and focused last, after its lists are filtered.
            window.togglePopup.Visibility = Visibility.Visible;
            window.togglePopup.Focus();
        }

        // Function that filters the items to be shown in the ComboBox.
        private bool ToggleFilterPredicate(object value)
        {
            // Null entries are never listed.
            if (value == null)
            {
                return false;
            }

            MainWindow window = Application.Current.MainWindow as MainWindow;

            // Items are KeyValuePair<Buttons, String> entries. A button is listed only when its
            // tooltip is MacroAssigned, for example a ButtonA holding a library macro is shown
            // while a clear ButtonB is not.
            var item = (KeyValuePair<Buttons, String>)value;
            // Only None skips the dictionary lookup; any other key in the list must
            // exist in GPButtonTooltipsDictionary, or the indexer throws.
            if (item.Key == Buttons.None || (window.myGPControl.GPButtonTooltipsDictionary[item.Key].State.StateId == TooltipStatesId.MacroAssigned))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Filters the LED list of the toggle popup by scanning every tooltip for the LedId it
        /// already uses.
        /// </summary>
        private bool ToggleLedFilterPredicate(object value)
        {
            if (value == null)
            {
                return false;
            }

            MainWindow window = Application.Current.MainWindow as MainWindow;

            var item = (KeyValuePair<Buttons, String>)value;
            // The loop casts SelectedItem without a null check. ToggleButton_Click sets a
            // selection before installing this filter, and by then the value is either the
            // tooltip's LED or the None entry. For example, if ButtonB uses LED X and ButtonA's
            // popup has None selected, X is hidden; in ButtonB's own popup X is selected and stays
            // listed.
            foreach (KeyValuePair<Buttons, GPButtonTooltip> kvp in window.myGPControl.GPButtonTooltipsDictionary)
            {
                // An LED already used by any button is hidden, unless it is the current selection,
                // so the button's own LED stays listed. None is never hidden.
                if (kvp.Value.State.LedId == item.Key && (item.Key != Buttons.None))
                {
                    // This led is taken.
                    if (((KeyValuePair<Buttons, String>)window.togglePopupledSelectorComboBox.SelectedItem).Key != item.Key)
                    {
                        return false;
                    }
                }
            }
            // An LED that no tooltip uses, or that is the current selection, stays listed.
            return true;
        }

        /// <summary>
        /// Follows the same pattern as ToggleButton_Click with one combo box. It preselects the
        /// tooltip's ActionButtonId or None, installs ReassignmentFilterPredicate, raises
        /// MouseLeave and shows the reassignment popup. Only the info container is hidden here; the
        /// label text is left as it is.
        /// </summary>
        private void ReassignButton_Click(object sender, RoutedEventArgs e)
        {
            // Get access to the HoveredTooltip.
            GPButtonTooltip tooltip = Application.Current.Properties["HoveredTooltip"] as GPButtonTooltip;
            MainWindow window = Application.Current.MainWindow as MainWindow;
            window.IsVKSChanged = true;
            if (tooltip != null)
            {
                tooltip.WheelMenuElementInfoContainer.Opacity = 0;

                window.btnReassignPopupButtonSelectorComboBox.SelectedItem = new KeyValuePair<Buttons, String>(tooltip.State.ActionButtonId, UIHelper.ButtonsText[tooltip.State.ActionButtonId].Long);

                // Default buttons.
                if (window.btnReassignPopupButtonSelectorComboBox.SelectedItem == null)
                {
                    // None.
                    window.btnReassignPopupButtonSelectorComboBox.SelectedItem = new KeyValuePair<Buttons, String>(Buttons.None, UIHelper.ButtonsText[Buttons.None].Long);
                }

                // Replaces any previous filter and re-runs it over the reassignment list.
                ICollectionView view = CollectionViewSource.GetDefaultView(window.btnReassignPopupButtonSelectorComboBox.ItemsSource);
                view.Filter = null;
                view.Filter += ReassignmentFilterPredicate;
            }

            MouseEventArgs args = new MouseEventArgs(System.Windows.Input.Mouse.PrimaryDevice, 0);
            args.RoutedEvent = WheelMenuControl.MouseLeaveEvent;
            this.RaiseEvent(args);

            window.btnReassignPopup.Visibility = Visibility.Visible;
            window.btnReassignPopup.Focus();
        }

        // button reassignment filter predicate - used to paint default value on reassignment popup
        private bool ReassignmentFilterPredicate(object value)
        {
            if (value == null)
            {
                return false;
            }

            MainWindow window = Application.Current.MainWindow as MainWindow;

            // A fixed list: None plus fourteen named buttons are shown and every other key is
            // hidden. Unlike the toggle and recording filters, tooltip state plays no part.
            var item = (KeyValuePair<Buttons, String>)value;
            if (item.Key == Buttons.None||
                item.Key == Buttons.ButtonA||
                item.Key == Buttons.ButtonB||
                item.Key == Buttons.ButtonX||
                item.Key == Buttons.ButtonY||
                item.Key == Buttons.StartButton|| 
                item.Key == Buttons.BackButton||
                item.Key == Buttons.LeftTrigger||
                item.Key == Buttons.RightTrigger||
                item.Key == Buttons.LeftBumper||
                item.Key == Buttons.LeftStick||
                item.Key == Buttons.RightBumper ||
                item.Key == Buttons.RightStick||
                item.Key == Buttons.SyncButton||
                item.Key == Buttons.DpadDOWN)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Follows the same pattern as ReassignButton_Click for the macro recording popup. It
        /// preselects the tooltip's ActionButtonId or None and installs RecordingFilterPredicate
        /// before the popup is shown and focused.
        /// </summary>
        private void RecordButton_Click(object sender, RoutedEventArgs e)
        {
            // Get access to the HoveredTooltip.
            GPButtonTooltip tooltip = Application.Current.Properties["HoveredTooltip"] as GPButtonTooltip;
            MainWindow window = Application.Current.MainWindow as MainWindow;
            window.IsVKSChanged = true;
            if (tooltip != null)
            {
                tooltip.WheelMenuElementInfoContainer.Opacity = 0;

                window.btnMacroRecordingPopupButtonSelectorComboBox.SelectedItem = new KeyValuePair<Buttons, String>(tooltip.State.ActionButtonId, UIHelper.ButtonsText[tooltip.State.ActionButtonId].Long);

                // Default buttons.
                if (window.btnMacroRecordingPopupButtonSelectorComboBox.SelectedItem == null)
                {
                    // None.
                    window.btnMacroRecordingPopupButtonSelectorComboBox.SelectedItem = new KeyValuePair<Buttons, String>(Buttons.None, UIHelper.ButtonsText[Buttons.None].Long);
                }

                // Replaces any previous filter and re-runs it over the recording list.
                ICollectionView view = CollectionViewSource.GetDefaultView(window.btnMacroRecordingPopupButtonSelectorComboBox.ItemsSource);
                view.Filter = null;
                view.Filter += RecordingFilterPredicate;
            }

            MouseEventArgs args = new MouseEventArgs(System.Windows.Input.Mouse.PrimaryDevice, 0);
            args.RoutedEvent = WheelMenuControl.MouseLeaveEvent;
            this.RaiseEvent(args);

            window.btnMacroRecordingPopup.Visibility = Visibility.Visible;
            window.btnMacroRecordingPopup.Focus();
        }

        // button recording filter predicate - used to paint list of available buttons
        private bool RecordingFilterPredicate(object value)
        {
            // Lists None and buttons whose tooltip is Clear or in recorded playback, but never the
            // hovered button itself. For example, while hovering ButtonA a clear ButtonB is
            // listed, a MacroAssigned ButtonC is not, and ButtonA is not listed even if clear.
            // With no hovered tooltip every item is hidden.
            GPButtonTooltip tooltip = Application.Current.Properties["HoveredTooltip"] as GPButtonTooltip;
            if (tooltip == null)
            {
                return false;
            }

            if (value == null)
            {
                return false;
            }

            MainWindow window = Application.Current.MainWindow as MainWindow;

            // The dictionary is indexed only for keys other than None, because the || test stops
            // once item.Key is None.
            var item = (KeyValuePair<Buttons, String>)value;
            if (item.Key == Buttons.None ||
                window.myGPControl.GPButtonTooltipsDictionary[item.Key].State.StateId == TooltipStatesId.Clear ||
                window.myGPControl.GPButtonTooltipsDictionary[item.Key].State.StateId == TooltipStatesId.RecordedMacroPlayback)
            {
                if (item.Key != tooltip.State.ButtonId)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Turns the hovered button into a page-left action with the state PageLeft, a fixed label
        /// and the hover color read through the tooltip's own WheelMenu. The color is also stored
        /// in TooltipColorSelected, so the next WheelButton_MouseLeave restores it instead of the
        /// color saved on hover. Nothing in the library changes.
        /// </summary>
        private void PageLeftButton_Click(object sender, RoutedEventArgs e)
        {
            // Get access to the HoveredTooltip.
            GPButtonTooltip tooltip = Application.Current.Properties["HoveredTooltip"] as GPButtonTooltip;
            MainWindow window = Application.Current.MainWindow as MainWindow;
            window.IsVKSChanged = true;
            if (tooltip != null)
            {
                tooltip.State.StateId = TooltipStatesId.PageLeft;
                tooltip.State.LongText = "Page Left";
                tooltip.State.Color = tooltip.WheelMenu.WheelMenuButtonColor;
                tooltip.TooltipColorSelected = tooltip.WheelMenu.WheelMenuButtonColor;
            }
        }

        /// <summary>
        /// Mirrors PageLeftButton_Click with the PageRight state and label; the library is likewise
        /// untouched.
        /// </summary>
        private void PageRightButton_Click(object sender, RoutedEventArgs e)
        {
            // Get access to the HoveredTooltip.
            GPButtonTooltip tooltip = Application.Current.Properties["HoveredTooltip"] as GPButtonTooltip;
            MainWindow window = Application.Current.MainWindow as MainWindow;
            window.IsVKSChanged = true;
            if (tooltip != null)
            {
                tooltip.State.StateId = TooltipStatesId.PageRight;
                tooltip.State.LongText = "Page Right";
                tooltip.State.Color = tooltip.WheelMenu.WheelMenuButtonColor;
                tooltip.TooltipColorSelected = tooltip.WheelMenu.WheelMenuButtonColor;
            }
        }

        #endregion // Event Handlers

    }
}
