/*
 * Runs the main window of a controller macro editor. It keeps the macro library being edited in
 * aVKS, fills the button and LED choices for the assignment popups, polls every five seconds for a
 * HID controller, and moves whole library images between files, the device and the on-screen
 * pages. Import runs on a worker thread: it reads the header sector, then the full image, then the
 * recorded-macro area after it, and posts the bytes to UpdateSyncPopup, which rebuilds the UI
 * through ParseVKSStream on the UI thread. Export builds the image with GetVKSStream on the UI
 * thread and writes it on a worker thread. The timeline tab edits single encrypted macro files
 * instead. Unsaved work is tracked by IsVKSChanged and the timeline control's IsSomethingChanged,
 * which the New, Open, tab-change and closing handlers check through the two save-prompt helpers.
 */
using System;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Threading;
using System.Reflection;
using System.Diagnostics;
using System.Globalization;
using TimelineEditor;
using System.ComponentModel;

namespace CalnoRel
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// The library being edited. btnNew_Click replaces the whole object, so other code should
        /// read this field each time rather than keep a reference to an earlier instance.
        /// </summary>
        public VKS aVKS = new VKS();
        public Updater aUpdater;
        /// <summary>
        /// Choices for the toggle popup's button combo box. The constructor points this field, the
        /// reassign field and the macro-recording field at one dictionary instance, so a change
        /// through any of them shows in all three combo boxes.
        /// </summary>
        public Dictionary<Buttons, string> togglePopupButtonsDictionary;
        /// <summary>
        /// LED choices for the toggle popup. Buttons.None is the "no LED" entry and is listed
        /// first.
        /// </summary>
        public Dictionary<Buttons, string> togglePopupLedsDictionary;
        public Dictionary<Buttons, string> reassignPopupButtonsDictionary;
        public Dictionary<Buttons, string> macroRecordingPopupButtonsDictionary;
        /// <summary>
        /// When true, ShowSaveChangesVKSDialog asks before the library is discarded. This window
        /// only ever clears it: on parse, save, New and the start of an import.
        /// </summary>
        public bool IsVKSChanged;
        /// <summary>
        /// Set by the constructor when the start-up item's path contains ".vkm"; Window_Loaded then
        /// opens that file in the timeline editor instead of as a library.
        /// </summary>
        public bool blnShowTimeline;
        /// <summary>
        /// Path handed to the application at start-up. The empty string means Window_Loaded opens
        /// nothing.
        /// </summary>
        public string strActionStartItem = "";
        /// <summary>
        /// Device ID helpers
        /// </summary>
        private bool gotHardwareId;
        /// <summary>
        /// Maps the ID string returned by GetHardWareID to a display name and a controller image
        /// path. An ID missing from this table leaves the current image unchanged. The "1111" entry
        /// also supplies the image shown before any device is found.
        /// </summary>
        public static Dictionary<string, HardwareDescription> HardwareIDs = new Dictionary<string, HardwareDescription>
        {
            {"1111", new HardwareDescription {Name = "BlackPlain", Path = @"Resources\Images\controller-black.png"}},
            {"2222", new HardwareDescription {Name = "BlackSerpent", Path = @"Resources\Images\controller-serpentblack.png"}},
            {"3333", new HardwareDescription {Name = "DigitalCamo", Path = @"Resources\Images\controller-nationalguard.png"}},
            {"4444", new HardwareDescription {Name = "BlackFlames", Path = @"Resources\Images\controller-blackflame.png"}},
            {"5555", new HardwareDescription {Name = "SilverPlain", Path = @"Resources\Images\controller-silver.png"}},
            {"6666", new HardwareDescription {Name = "HaloReach", Path = @"Resources\Images\controller-haloreach.png"}},
            {"7777", new HardwareDescription {Name = "Fable", Path = @"Resources\Images\controller-fable3.png"}},
            {"8888", new HardwareDescription {Name = "RedSkull", Path = @"Resources\Images\controller-redskulls.png"}},
            {"9999", new HardwareDescription {Name = "WhitePlain", Path = @"Resources\Images\controller-white.png"}}
        };

        /// <summary>
        /// Backing field for IsConnected. The setter also pushes the value to both indicator
        /// controls.
        /// </summary>
        private bool _IsConnected;
        public MainWindow()
        {
			InitializeComponent();

            // Picks a layout scale from the primary screen height converted to physical pixels
            // (logical height × dpiY / 96). For example, 768 logical units at 120 dpi gives 960,
            // which is not below 960, so no scale is applied. 720 at 96 dpi gives 720 and a scale
            // of 0.8. Anything up to 600 gets 0.65.
            double dpix = DeviceResolution.LogPixelsX;
            double dpiy = DeviceResolution.LogPixelsY;
            double screenWidth = System.Windows.SystemParameters.PrimaryScreenWidth;
            double dpiScaleX = dpix/96.0;
            
            double screenheight = System.Windows.SystemParameters.PrimaryScreenHeight*(dpiy/96.0);

            if (screenheight <= 600)
            {
                System.Windows.Media.ScaleTransform scaleTransform = new System.Windows.Media.ScaleTransform(0.65, 0.65);
                LayoutRoot.LayoutTransform = scaleTransform;
            }
            else if (screenheight < 960)
            {
                System.Windows.Media.ScaleTransform scaleTransform = new System.Windows.Media.ScaleTransform(0.8, 0.8);
                LayoutRoot.LayoutTransform = scaleTransform;
            }

            // Starts with an empty library size, and takes the displayed file name from the
            // default header of the freshly created VKS.
            aVKS.VKMLibrarySize = 0;
            MacrosFileName = aVKS._header.file_name;
            
            // Hands the gamepad control to the GPData ObjectDataProvider resource, so bindings
            // declared against that resource resolve to this control instance.
            GamepadControl gp = LayoutRoot.FindName("myGPControl") as GamepadControl;
            var gpObj = FindResource("GPData") as System.Windows.Data.ObjectDataProvider;
            gpObj.ObjectInstance = gp;

            gp.gamepadImageName = HardwareIDs["1111"].Path;

            // Builds the button list offered by the popups by removing the guide button, three
            // D-pad entries, the four LEDs and the four stick axes from the full enum dictionary.
            var allButtonsDictionary = Utils.ButtonsEnumToDictionary<Buttons, string>();
            allButtonsDictionary.Remove(Buttons.GuideButton);
            allButtonsDictionary.Remove(Buttons.DpadLEFT);
            allButtonsDictionary.Remove(Buttons.DpadRIGHT);
            allButtonsDictionary.Remove(Buttons.DpadUP);
            allButtonsDictionary.Remove(Buttons.LED1);
            allButtonsDictionary.Remove(Buttons.LED2);
            allButtonsDictionary.Remove(Buttons.LED3);
            allButtonsDictionary.Remove(Buttons.LED4);
            allButtonsDictionary.Remove(Buttons.LeftStickXaxis);
            allButtonsDictionary.Remove(Buttons.LeftStickYaxis);
            allButtonsDictionary.Remove(Buttons.RightStickXaxis);
            allButtonsDictionary.Remove(Buttons.RightStickYaxis);
            this.togglePopupButtonsDictionary = allButtonsDictionary;

            this.togglePopupButtonSelectorComboBox.DataContext = this.togglePopupButtonsDictionary;

            this.reassignPopupButtonsDictionary = allButtonsDictionary;
            this.btnReassignPopupButtonSelectorComboBox.DataContext = this.reassignPopupButtonsDictionary;

            this.macroRecordingPopupButtonsDictionary = allButtonsDictionary;
            this.btnMacroRecordingPopupButtonSelectorComboBox.DataContext = this.macroRecordingPopupButtonsDictionary;

            // The None entry carries the placeholder "LED Indicator" text.
            // togglePopupledSelectorComboBox_SelectionChanged treats it as "no LED highlighted".
            this.togglePopupLedsDictionary = new Dictionary<Buttons, string>();
            this.togglePopupLedsDictionary.Add(Buttons.None, "LED Indicator");
            this.togglePopupLedsDictionary.Add(Buttons.LED1, UIHelper.ButtonsText[Buttons.LED1].Long);
            this.togglePopupLedsDictionary.Add(Buttons.LED2, UIHelper.ButtonsText[Buttons.LED2].Long);
            this.togglePopupLedsDictionary.Add(Buttons.LED3, UIHelper.ButtonsText[Buttons.LED3].Long);
            this.togglePopupLedsDictionary.Add(Buttons.LED4, UIHelper.ButtonsText[Buttons.LED4].Long);
            this.togglePopupledSelectorComboBox.DataContext = this.togglePopupLedsDictionary;

            // Import/Export/About
            ImportExportControl.ImportButton.Click += ImportButton_Click;
            ImportExportControl.ExportButton.Click += ExportButton_Click;




            // Shows "disconnected" on both indicators until the first timer tick, which comes only
            // after the five-second interval.
            IsConnected = false;
            // DispatcherTimer ticks on the UI thread, so dispatcherTimer_Tick can touch controls
            // directly.
            DispatcherTimer dTimer = new DispatcherTimer();
            dTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            dTimer.Interval = new TimeSpan(0, 0, 5);
            dTimer.Start();

            // The updater gets an update endpoint, a site address and the path of updater.exe in
            // the folder of the running assembly. btnCheckForUpdates_Click later delegates to it.
            aUpdater = new Updater(@"http://updates.example/downloads/app/updater.php?version", "http://updates.example", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\updater.exe", 5000);

            // Modal dialogs are parented to the tab panel. OnClosing relies on
            // ModalDialog.IsShowed to avoid opening a second prompt.
            ModalDialog.SetParent(this.myTabPanel);

            if (Application.Current.Properties["ActionStartItem"] != null)
            {
                // The check looks for ".vkm" anywhere in the path string, not only as its
                // extension. Any other start-up path is later opened as a library.
                if (((string)Application.Current.Properties["ActionStartItem"]).Contains(".vkm") == true) blnShowTimeline = true;
                strActionStartItem = (string)Application.Current.Properties["ActionStartItem"];
            }
        }

        #region ImportExport Implementation
        /// <summary>
        /// Save VKM to file
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSaveVkmTimeLineEditorControl_Click(object sender, RoutedEventArgs e)
        {
            // The timeline's macro bytes must fit in the library. The check uses >=, so a macro
            // that would fill it exactly to VKS_MAX_SIZE is also rejected, and the editor stays
            // open with its changes intact.
            var encryptedVkm = TimeLineEditorControl.GetVKM();
            if (aVKS.MacrosSize + (uint)encryptedVkm.Length >= VKS.VKS_MAX_SIZE)
            {
                ModalDialog.ShowHandlerDialog("There is not enough space in " +
                                              "the Macro Library to store your macro. Please save your macro to .vkm file. Then try to release some Macro Library space on the home page.",
                                              MessageBoxButton.OK,
                                              MessageBoxImage.Exclamation);
                return;
            }

            // These run before validation. If ValidateVKM then fails, the user is already back on
            // the main page with the editor marked unchanged, and the library is not modified.
            TimeLineEditorControl.IsSomethingChanged = false;
            mainPage.IsSelected = true;

            var vkmState = TimeLineEditorControl.ValidateVKM(encryptedVkm);
            if (vkmState != (int)Errors.None)
            {
                UIHelper.ProcessVKMError((Errors)vkmState);
                return;
            }

            // The target button is the tooltip stored in the application property HoveredTooltip
            // when the edit began.
            var hoveredTooltip = Application.Current.Properties["HoveredTooltip"] as GPButtonTooltip;
            uint newOffset;
            // An offset of uint.MaxValue means the button has no macro yet, so the bytes are
            // appended at a new offset on the current page. Otherwise the existing slot is
            // overwritten in place.
            if (hoveredTooltip.State.VkmOffset == uint.MaxValue)
            {
                newOffset = aVKS.CalculateNewOffset();
                aVKS.AddVkm(newOffset, hoveredTooltip.ButtonId, encryptedVkm, (ushort)myPageSelector.SelectedPage);
                hoveredTooltip.State.VkmOffset = newOffset;
            }
            else
            {
                aVKS.SetVkm(hoveredTooltip.State.VkmOffset, hoveredTooltip.ButtonId, encryptedVkm);
            }
            
            // Marks the button as having a macro, labels it with the file name embedded in the
            // macro bytes, and paints it the same green (95, 136, 15) that
            // btnMacroRecordingPopupButtonOk_Click uses for playback buttons.
            hoveredTooltip.State.StateId = TooltipStatesId.MacroAssigned;
            hoveredTooltip.State.LongText = aVKS.GetVkmFileName(encryptedVkm);
            var brushConverter = new BrushConverter();
            hoveredTooltip.State.Color = (Brush)brushConverter.ConvertFromString("#ff5f880f");
        }

        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // GetHIDDevice writes the device path into this 256-character buffer. Only the
            // true/false result is used here.
            var pathBuilder = new StringBuilder(256);

            var bRes = HIDInterfaceWrapper.GetHIDDevice(pathBuilder);

            // Updated on every tick, so the indicators follow plugging and unplugging within about
            // five seconds.
            IsConnected = bRes;

            if (bRes && !gotHardwareId)
            {
                gotHardwareId = true;

                // Unlocks the device with a fixed constant before its hardware ID is requested.
                HIDInterfaceWrapper.UnLock(0x0CA93586);

                HardwareDescription hardwareDescription = new HardwareDescription();
                var sbHardwareId = new StringBuilder(256);
                bRes = HIDInterfaceWrapper.GetHardWareID(sbHardwareId);
                // The ID is matched as an exact string against the keys of HardwareIDs.
                if (HardwareIDs.TryGetValue(sbHardwareId.ToString(), out hardwareDescription))
                {
                    GamepadControl gp = LayoutRoot.FindName("myGPControl") as GamepadControl;
                    if (gp != null)
                    {
                        gp.gamepadImageName = hardwareDescription.Path;
                    }
                }
            }
        }

        /// <summary>
        /// Export all macros to controller
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            // The stream is built here on the UI thread because GetVKSStream reads page controls.
            // Only the device write moves to the worker thread. UpdateSyncPopup hides the popup
            // when the write finishes.
            SyncPopup.Text = "Transferring macros to your controller, please wait";
            SyncPopup.Visibility = Visibility.Visible;

            byte[] cMacroWrite = GetVKSStream();
            Thread setMacroThread = new Thread(SetMacros);
            setMacroThread.Start(cMacroWrite);
        }

        /// <summary>
        /// Signature used to post an import or export result back to the UI thread through
        /// Dispatcher.BeginInvoke.
        /// </summary>
        private delegate void ImportExportDelegate(bool isExport, bool res, byte[] cMacroWrite);

        /// <summary>
        /// Import all macros from controller
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImportButton_Click(object sender, RoutedEventArgs e)
        {
            // A true result from the save prompt abandons the import. Without pending changes
            // there is no prompt and the import goes ahead.
            if (!ShowSaveChangesVKSDialog())
            {
                // The flag is cleared before the device is read, so it stays cleared even if the
                // import later fails.
                IsVKSChanged = false;
                
                SyncPopup.Text = "Retrieving the macros from your controller, please wait";
                SyncPopup.Visibility = Visibility.Visible;
                Thread getMacroThread = new Thread(GetMacros);
                getMacroThread.Start();
            }
        }

        /// <summary>
        /// Runs on a worker thread. It writes the whole image starting at device address 0, passing
        /// size and address by reference to the HID wrapper.
        /// </summary>
        private void SetMacros(object data)
        {
            byte[] cMacroWrite = data as byte[];

            int cUlSize = cMacroWrite.Length;
            uint ulAddress = 0;

            bool res = HIDInterfaceWrapper.SetMacro(ref cUlSize, cMacroWrite, ref ulAddress);

            // The result is posted to the UI thread without waiting. The error box below is shown
            // from this worker thread.
            Dispatcher.BeginInvoke(new ImportExportDelegate(UpdateSyncPopup), new object[] { true, res, cMacroWrite });

            if (!res)
            {
                MessageBox.Show("Export macros error.", "CalnoRel", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Runs on a worker thread in three reads: the header sector, then the full image sized
        /// from that header, then the recorded macros that follow the image. Each failure posts a
        /// false result so the popup is hidden and an error is shown.
        /// </summary>
        private void GetMacros()
        {
            uint ulAddress = 0;
            // The first read covers only the header, which holds the image length needed for the
            // second read.
            uint ulSize = VKSHeader.VKS_HEADER_SIZE;
            uint pulSizeRead = 0;
            byte[] cMacroRead = new byte[VKSHeader.VKS_HEADER_SIZE];

            // Read 4K sector
            bool bRes = HIDInterfaceWrapper.GetMacro(
                ref ulAddress,
                ref ulSize,
                cMacroRead,
                ref pulSizeRead);
            if (!bRes)
            {
                Dispatcher.BeginInvoke(new ImportExportDelegate(UpdateSyncPopup), new object[] { false, bRes, cMacroRead });
                return;
            }

            // The device's header tells the image size; the library's own header is replaced only
            // once the image has passed validation (ParseVKSStream).
            var deviceHeader = new VKSHeader();
            deviceHeader.Deserialize(cMacroRead);
            // Empty memory reads 0xFF: a header VKS.Validate could not accept ends the import as
            // a failed read.
            if (deviceHeader.version != VKS.VKS_VERSION || deviceHeader.address_free_space > VKS.VKS_MAX_SIZE)
            {
                Dispatcher.BeginInvoke(new ImportExportDelegate(UpdateSyncPopup), new object[] { false, false, cMacroRead });
                return;
            }

            // Read rest macros
            cMacroRead = new byte[deviceHeader.address_free_space];
            // The second read restarts at address 0 and fetches address_free_space bytes, so the
            // buffer holds the header, the pages and the library together, as ParseVKSStream
            // expects.
            ulSize = deviceHeader.address_free_space;
            // Both values are passed by reference to GetMacro, so they are reset before the next
            // call.
            pulSizeRead = ulAddress = 0;
            bRes = HIDInterfaceWrapper.GetMacro(ref ulAddress, ref ulSize, cMacroRead, ref pulSizeRead);
            if (!bRes)
            {
                this.Dispatcher.BeginInvoke(new ImportExportDelegate(UpdateSyncPopup), new object[] { false, bRes, cMacroRead });
                return;
            }

            // The recorded-macro area begins where the library image ends. Its result goes
            // straight to myGPControl.RecordedVkmStream and does not affect the import result
            // posted below.
            GetRecorderMacros(deviceHeader.address_free_space);

            // Initialize structures
            Dispatcher.BeginInvoke(new ImportExportDelegate(UpdateSyncPopup), new object[] { false, bRes, cMacroRead });
        }

        /// <summary>
        /// Reads the device's recorded-macro area, which starts at address_free_space, in 4096-byte
        /// blocks until the validator reports LastVKM (an empty body). Each complete macro found
        /// replaces the previous one, so only the last valid macro survives. It is wrapped in a
        /// VKMHeader named "recorded.vkm" and handed to myGPControl. A failed read leaves
        /// RecordedVkmStream null.
        /// </summary>
        void GetRecorderMacros(uint ulAddress)
        {
            // Block size for each device read. ulAddress advances by this amount after each block
            // that does not yield a complete macro.
            uint ulSize = 4096;
            // Any starting value other than LastVKM would do; this one only makes the
            // loop body run at least once.
            int vkmState = (int) Errors.EndOfNotFound;
            // Set by ValidateVKMBody to the byte length of the macro found at the start of the
            // buffer.
            long rest = 0;
            uint size = ulSize;
            uint pulSizeRead = 0;
            byte[] cMacroRead = new byte[ulSize];

            var list = new List<byte>();
            var recordedVkm = new byte[0];

            bool bRes = true;
            // True when bytes left over after a macro must be validated again without reading
            // another block.
            bool isInnerLoop = false;

            myGPControl.RecordedVkmStream = null;

            while ((Errors) vkmState != Errors.LastVKM)
            {
                cMacroRead = new byte[ulSize];
                size = ulSize;
                pulSizeRead = 0;
                if (isInnerLoop == false)
                {
                    bRes = HIDInterfaceWrapper.GetMacro(ref ulAddress, ref size, cMacroRead, ref pulSizeRead);
                    if (!bRes)
                    {
                        MessageBox.Show("Import recorded macros error.", "Valhalla Macro Editor", MessageBoxButton.OK, MessageBoxImage.Error);
                        recordedVkm = null;
                        break;
                    }
                    // Blocks accumulate in list, so a macro that crosses a 4096-byte boundary is
                    // validated over the joined bytes.
                    list.AddRange(cMacroRead);
                }
                vkmState = VKMHelper.ValidateVKMBody(list.ToArray(), ref rest);
                if ((Errors)vkmState == Errors.None)
                {
                    // Save 1st macro
                    recordedVkm = list.Take((int)rest).ToArray();
                    // Prepare list to a next loop
                    list = list.Skip((int)rest).Take(list.Count - (int)rest).ToList();
                    // If the list is not empty, we can check rest bytes in a inner loop
                    if (list.Count > 0)
                    {
                        isInnerLoop = true;
                    }
                    else
                    {
                        ulAddress += ulSize;
                        isInnerLoop = false;
                    }
                }
                else
                {
                    // Any state other than None or LastVKM means the macro is incomplete: the next
                    // block is read and appended to whatever is still in list.
                    ulAddress += ulSize;
                    isInnerLoop = false;
                }
            }

            // recordedVkm is null after a failed read and empty when no macro was found. In both
            // cases RecordedVkmStream stays null.
            if (recordedVkm != null && recordedVkm.Length > 0)
            {
                var vkmStream = new List<byte>();
                var recordedHeader = new VKMHeader();
                // The bare macro body is given a header with its size and a fixed file name, so
                // the stream has the same form as a macro file.
                recordedHeader.MacroDataSize = (uint)recordedVkm.Length;
                recordedHeader.FileName = "recorded.vkm";
                vkmStream.AddRange(recordedHeader.Serialize());
                vkmStream.AddRange(recordedVkm);

                myGPControl.RecordedVkmStream = vkmStream.ToArray();
            }
        }

        /// <summary>
        /// UI update method
        /// </summary>
        /// <param name="isExport"></param>
        /// <param name="res"></param>
        /// <param name="cMacro"></param>
        private void UpdateSyncPopup(bool isExport, bool res, byte[] cMacro)
        {
            // Runs on the UI thread. For an import it parses the bytes. NoError adopts the new
            // header's file name, FreeSpace loads nothing and shows no message, and any other code
            // is reported through ProcessError.
            if (!isExport)
            {
                if (res)
                {
                    var vkmState = ParseVKSStream(cMacro);
                    if (vkmState == (sbyte)VKMVKSErrors.NoError)
                    {
                        MacrosFileName = aVKS._header.file_name;
                    }
                    else if (vkmState != (sbyte)VKMVKSErrors.FreeSpace)
                    {
                        aVKS.ProcessError(vkmState);
                    }
                }
                else
                {
                    MessageBox.Show("Import macros error.", "CalnoRel", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }

            // Hidden in every case, including export and failed reads.
            SyncPopup.Visibility = Visibility.Hidden;
        }
        #endregion

        public bool IsConnected
        {
            get
            {
                return _IsConnected;
            }
            set
            {
                // Both controls get the same value. No change notification is raised for this
                // property.
                ImportExportControl.IsConnected = IsConnectedIndicateControl.IsConnected = _IsConnected = value;
            }
        }

        /// <summary>
        /// The dependency property behind MacrosFileName, which the XAML can bind to.
        /// </summary>
        public static DependencyProperty MacrosFileNameProperty = DependencyProperty.Register("MacrosFileName", typeof(string), typeof(MainWindow));
        public string MacrosFileName
        {
            get
            {
                try
                {
                    // Reads through the dispatcher at Background priority, so worker threads can
                    // call the getter. Any exception returns the property's default value instead.
                    return (string)Dispatcher.Invoke(DispatcherPriority.Background, (DispatcherOperationCallback) delegate { return GetValue(MacrosFileNameProperty); }, MacrosFileNameProperty);
                }
                catch
                {
                    return (string)MacrosFileNameProperty.DefaultMetadata.DefaultValue;
                }
            }
            set
            {
                // The setter only queues the change, so the value is applied later on the UI
                // thread, not when the setter returns.
                Dispatcher.BeginInvoke(DispatcherPriority.Background, (SendOrPostCallback)(delegate { SetValue(MacrosFileNameProperty, value); }), value);
            }
        }

        /// <summary>
        /// True while ParseVKSStream deserializes every page after the first, and false otherwise.
        /// </summary>
        public bool UpdateGUIOnlyForFirstPage = false;

        #region Button Click
        private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
            // A true result from either save prompt cancels the open. Only the prompt for the
            // selected tab is shown.
            if ((timelinePage.IsSelected) && (ShowSaveChangesTimelineEditorDialog()))
            {
                return;
            }
            if ((mainPage.IsSelected) && (ShowSaveChangesVKSDialog()))
            {
                return;
            }            
            // Create OpenFileDialog
            var dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.FileName = ""; // Default file name
            dlg.DefaultExt = ".vks"; // Default file extension
            dlg.Filter = "Valhalla Macros files (.vks)|*.vks"; // Filter files by extension


            // The open dialog offers library files on most tabs and single macro files when the
            // timeline editor's tab is selected.
            if (this.myTabPanel.SelectedContent.GetType().Name == this.TimeLineEditorControl.GetType().Name)
            {
                dlg.DefaultExt = ".vkm"; // Default file extension
                dlg.Filter = "Valhalla Macros files (.vkm)|*.vkm"; // Filter files by extension
            }

            // Show open file dialog box
            var result = dlg.ShowDialog();

            // Process open file dialog box results
            if (result == true)
            {
                // Set before the file is read, so the name changes even if decryption or parsing
                // fails afterwards.
                MacrosFileName = dlg.FileName;

                if (timelinePage.IsSelected)
                {
                    this.lblVKSFileName.Text = dlg.FileName;

                    var vkm = VKMHelper.ReadVKM(dlg.FileName);

                    // Key size, padding, cipher mode and key come from application properties.
                    // btnSave_Click and Window_Loaded build the same wrapper, so files saved here
                    // can be read back.
                    var rijndaelWrapper = new AESEncryption.RijndaelWrapper((int)Application.Current.Properties["AES_KEY_SIZE"], (System.Security.Cryptography.PaddingMode)Application.Current.Properties["AES_PADDING_MODE"], (System.Security.Cryptography.CipherMode)Application.Current.Properties["AES_CIPHER_MODE"]);

                    byte[] decryptedVkm = null;
                    try
                    {
                        // A wrong key or a damaged file makes Decrypt throw. That is reported as
                        // an invalid format and the editor is left as it was.
                        decryptedVkm = rijndaelWrapper.Decrypt(vkm, (string)Application.Current.Properties["AES_KEY"]);
                    }
                    catch (Exception)
                    {
                        MessageBox.Show("Invalid file format.", "CalnoRel", MessageBoxButton.OK, MessageBoxImage.Error);
                        decryptedVkm = null;
                    }

                    if (decryptedVkm != null)
                    {
                        // Process Stream, show result
                        var vkmState = this.TimeLineEditorControl.ProcessVKM(decryptedVkm, false);
                        // A non-zero result from ProcessVKM is an Errors value and is shown
                        // through UIHelper.
                        if (vkmState != 0)
                        {
                            UIHelper.ProcessVKMError((Errors)vkmState);
                            return;
                        }
                    }

                }
                else
                {
                    if (aVKS != null)
                    {
                        var cMacroRead = aVKS.ReadVKS(dlg.FileName);
                        if (cMacroRead != null)
                        {
                            // FreeSpace, like NoError, produces no message. ParseVKSStream loads
                            // the file only on NoError, though.
                            var vkmState = ParseVKSStream(cMacroRead);
                            if (vkmState != (sbyte)VKMVKSErrors.NoError && vkmState != (sbyte)VKMVKSErrors.FreeSpace)
                            {
                                aVKS.ProcessError(vkmState);
                            }
                        }
                    }
                }
            }
        }

        private sbyte ParseVKSStream(byte[] stream)
        {
            IsVKSChanged = false;
            sbyte vkmState = (sbyte)VKMVKSErrors.NoError;
            // Validate takes the stream by ref and may replace it; all later reads use the
            // returned array. The library, pages and tooltips are left untouched when validation
            // fails, but IsVKSChanged has already been cleared.
            vkmState = aVKS.Validate(ref stream);
            if (vkmState == (sbyte)VKMVKSErrors.NoError)
            {
                // Loading starts from an empty library and the first page selected, so nothing
                // from the previous library carries over.
                aVKS.VkmLibrary.Clear();
                myPageSelector.SelectedPage = 0;
                myPageSelector.RadioButtonsList[0].IsChecked = true;

                myPageSelector.UpdateUI();

                // The header is read from the start of the validated stream. Its page count and
                // macro count drive the steps below.
                aVKS._header.Deserialize(stream);
                // Set after the header, so the memory bar counts the new library's pages.
                aVKS.VKMLibrarySize = 0;
                if (myGPControl.GPPageList.Count > 0)
                {
                    myGPControl.GPPageList.Clear();
                }
                // The page list is rebuilt with exactly the number of pages the new header
                // enables.
                myGPControl.InitializePageList(aVKS._header.num_pages_enabled);
                myGPControl.InitializeTooltipsState();

                if (aVKS._header.num_macros_loaded > 0)
                {
                    // Library entries are parsed only when the header reports at least one macro.
                    aVKS.ParseLibrary(ref stream);
                }

                // The header takes the first VKS_PAGE_SIZE bytes, so page i starts at (i + 1) ×
                // VKS_PAGE_SIZE. For example, page 0 starts at VKS_PAGE_SIZE and page 2 at 3 ×
                // VKS_PAGE_SIZE. A stream shorter than that makes Array.Copy throw.
                for (int i = 0; i < myGPControl.GPPageList.Count; i++)
                {
                    if (i > 0)
                    {
                        UpdateGUIOnlyForFirstPage = true;
                    }
                    byte[] cMacroRead = new byte[VKS.VKS_PAGE_SIZE];
                    Array.Copy(stream, (i + 1) * VKS.VKS_PAGE_SIZE, cMacroRead, 0, VKS.VKS_PAGE_SIZE);
                    GPPage gpPage = myGPControl.GPPageList[i];
                    aVKS.DeserializePage(ref gpPage, ref cMacroRead, ref myGPControl.GPButtonTooltipsDictionary, (ushort)i);
                }
                // Cleared and the first page reselected once all pages are loaded, then the
                // selector colours and the tooltips are refreshed from the new data.
                UpdateGUIOnlyForFirstPage = false;
                myPageSelector.SelectedPage = 0;
                myPageSelector.InitializeRadioButtonsColors();
                myPageSelector.UpdateUI();
                myGPControl.InitializeTooltipsState();

            }
            // Returns a VKMVKSErrors value. Callers treat NoError and FreeSpace as needing no
            // message.
            return vkmState;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Create SaveFileDialog
            var dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.FileName = ""; // Default file name
            dlg.DefaultExt = ".vks"; // Default file extension
            dlg.Filter = "Valhalla Macros files (.vks)|*.vks"; // Filter files by extension
            if (this.myTabPanel.SelectedContent.GetType().Name == this.TimeLineEditorControl.GetType().Name)
            {
                // For a macro, the dialog proposes the file name shown in the label, without its
                // folder.
                dlg.FileName = Path.GetFileName(this.lblVKSFileName.Text);
                dlg.DefaultExt = ".vkm"; // Default file extension
                dlg.Filter = "Valhalla Macros files (.vkm)|*.vkm"; // Filter files by extension
            }

            // Show save file dialog box
            var result = dlg.ShowDialog();

            // Process save file dialog box results
            if (result == true)
            {
                MacrosFileName = dlg.FileName;

                if (this.myTabPanel.SelectedContent.GetType().Name == this.TimeLineEditorControl.GetType().Name)
                {
                    var rijndael = new AESEncryption.RijndaelWrapper((int)Application.Current.Properties["AES_KEY_SIZE"], (System.Security.Cryptography.PaddingMode)Application.Current.Properties["AES_PADDING_MODE"], (System.Security.Cryptography.CipherMode)Application.Current.Properties["AES_CIPHER_MODE"]);
                    // GetVKM's bytes are encrypted with the same application AES settings that
                    // btnOpen_Click uses to decrypt. After a successful save the editor is marked
                    // unchanged.
                    VKMHelper.SaveVKM(dlg.FileName, rijndael.Encrypt(this.TimeLineEditorControl.GetVKM(), (string)Application.Current.Properties["AES_KEY"]));
                    this.TimeLineEditorControl.IsSomethingChanged = false;
                }
                else
                {
                    if (aVKS != null)
                    {
                        // The image is the same one Export sends to the device.
                        aVKS.SaveVKS(dlg.FileName, GetVKSStream());
                        IsVKSChanged = false;
                    }
                }
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Tooltips and page radio buttons are collected from the visual tree only if the lists
            // are still empty. Tooltips are keyed by ButtonId, so two tooltips with the same
            // ButtonId make Add throw.
            if (myGPControl.GPButtonTooltipsDictionary.Count == 0)
            {
                var allTooltips = UIHelper.FindVisualChildrenByType<GPButtonTooltip>(myGPControl);
                foreach (GPButtonTooltip item in allTooltips)
                {
                    myGPControl.GPButtonTooltipsDictionary.Add(item.ButtonId, item);
                }
            }

            if (myPageSelector.RadioButtonsList.Count == 0)
            {
                var allRadioButtons = UIHelper.FindVisualChildrenByType<RadioButton>(myPageSelector);
                foreach (RadioButton item in allRadioButtons)
                {
                    myPageSelector.RadioButtonsList.Add(item);
                }
            }

            myPageSelector.RadioButtonsList[0].IsChecked = true;
            // Defaults to one enabled page when the NUM_PAGES_ENABLED application property is not
            // set.
            int numPagesEnabled = 1;
            if (Application.Current.Properties["NUM_PAGES_ENABLED"] != null)
            {
                numPagesEnabled = (int)Application.Current.Properties["NUM_PAGES_ENABLED"];
            }
            myGPControl.InitializePageList(numPagesEnabled);

            myPageSelector.InitializeRadioButtonsColors();
            // Dims the radio buttons for disabled pages, counting down from the last one. For
            // example, with four buttons and two pages enabled, the buttons at indexes 3 and 2 get
            // opacity 0.2.
            for (int i = myPageSelector.RadioButtonsList.Count - 1; i >= numPagesEnabled; i--)
            {
                myPageSelector.RadioButtonsList[i].Opacity = 0.2;
            }

            myGPControl.InitializeTooltipsState();

            myPageSelector.SelectedPage = 0;

            // Opens the start-up file the same way btnOpen_Click does. The timeline path sets
            // neither MacrosFileName nor the file-name label.
            if (strActionStartItem != "")
            {
                if (blnShowTimeline)
                {
                    timelinePage.IsSelected = true;

                    var vkm = VKMHelper.ReadVKM(strActionStartItem);

                    var rijndaelWrapper = new AESEncryption.RijndaelWrapper((int)Application.Current.Properties["AES_KEY_SIZE"], (System.Security.Cryptography.PaddingMode)Application.Current.Properties["AES_PADDING_MODE"], (System.Security.Cryptography.CipherMode)Application.Current.Properties["AES_CIPHER_MODE"]);

                    byte[] decryptedVkm = null;
                    try
                    {
                        decryptedVkm = rijndaelWrapper.Decrypt(vkm, (string)Application.Current.Properties["AES_KEY"]);
                    }
                    catch (Exception)
                    {
                        MessageBox.Show("Invalid file format.", "CalnoRel", MessageBoxButton.OK, MessageBoxImage.Error);
                        decryptedVkm = null;
                    }

                    if (decryptedVkm != null)
                    {
                        // Process Stream, show result
                        var vkmState = this.TimeLineEditorControl.ProcessVKM(decryptedVkm, false);
                        if (vkmState != 0)
                        {
                            UIHelper.ProcessVKMError((Errors)vkmState);
                            return;
                        }
                    }
                }
                else
                {
                    MacrosFileName = strActionStartItem;
                    if (aVKS != null)
                    {
                        var cMacroRead = aVKS.ReadVKS(strActionStartItem);
                        if (cMacroRead != null)
                        {
                            var vkmState = ParseVKSStream(cMacroRead);
                            if (vkmState != (sbyte)VKMVKSErrors.NoError && vkmState != (sbyte)VKMVKSErrors.FreeSpace)
                            {
                                aVKS.ProcessError(vkmState);
                            }
                        }
                    }
                }
            }
        }

        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            if (timelinePage.IsSelected)
            {
                if (!ShowSaveChangesTimelineEditorDialog())
                {
                    TimeLineEditorControl.IsSomethingChanged = false;
                    TimeLineEditorControl.ClearAllMarkers();
                }
            }
            else if (mainPage.IsSelected)
            {
                if (!ShowSaveChangesVKSDialog())
                {
                    IsVKSChanged = false;
                    // A fresh VKS replaces the old library object. The page list, tooltips and
                    // page selector are then rebuilt from its default header.
                    aVKS = new VKS();
                    MacrosFileName = aVKS._header.file_name = "untitled.vks";

                    if (myGPControl.GPPageList.Count > 0)
                    {
                        myGPControl.GPPageList.Clear();
                    }
                    myGPControl.InitializePageList(aVKS._header.num_pages_enabled);
                    myGPControl.InitializeTooltipsState();

                    // Clears the library list of the new object if it is not empty.
                    if (aVKS.VkmLibrary.Count > 0)
                    {
                        aVKS.VkmLibrary.Clear();
                    }

                    myPageSelector.InitializeRadioButtonsColors();
                    myPageSelector.SelectedPage = 0;
                    myPageSelector.RadioButtonsList[0].IsChecked = true;
                    myPageSelector.UpdateUI();
                }
            }
        }
        #endregion

        private void togglePopupledSelectorComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Exactly one LED rectangle gets the blue fill and black border. The other three go
            // back to the LEDRectangleBackground resource with no border.
            ComboBox comboBox = sender as ComboBox;
            var brushConverter = new BrushConverter();
            Brush LEDRectangleSelectedBackground = (Brush)brushConverter.ConvertFromString("#FF009CFF");
            Brush LEDRectangleSelectedBorderBrush = (Brush)brushConverter.ConvertFromString("Black");
            Brush LEDRectangleBackground = (Brush)this.FindResource("LEDRectangleBackground");
            var selectedItem = (KeyValuePair<Buttons, string>)comboBox.SelectedItem;
            // None means no specific LED: all four rectangles return to the default
            // fill with no border.
            if (selectedItem.Key == Buttons.None)
            {
                this.LED1SelectedRectangle.Fill = LEDRectangleBackground;
                this.LED1SelectedRectangle.Stroke = null;
                this.LED2SelectedRectangle.Fill = LEDRectangleBackground;
                this.LED2SelectedRectangle.Stroke = null;
                this.LED3SelectedRectangle.Fill = LEDRectangleBackground;
                this.LED3SelectedRectangle.Stroke = null;
                this.LED4SelectedRectangle.Fill = LEDRectangleBackground;
                this.LED4SelectedRectangle.Stroke = null;
            }
            else if (selectedItem.Key == Buttons.LED1)
            {
                this.LED1SelectedRectangle.Fill = LEDRectangleSelectedBackground;
                this.LED1SelectedRectangle.Stroke = LEDRectangleSelectedBorderBrush;
                this.LED2SelectedRectangle.Fill = LEDRectangleBackground;
                this.LED2SelectedRectangle.Stroke = null;
                this.LED3SelectedRectangle.Fill = LEDRectangleBackground;
                this.LED3SelectedRectangle.Stroke = null;
                this.LED4SelectedRectangle.Fill = LEDRectangleBackground;
                this.LED4SelectedRectangle.Stroke = null;
            }
            else if (selectedItem.Key == Buttons.LED2)
            {
                this.LED1SelectedRectangle.Fill = LEDRectangleBackground;
                this.LED1SelectedRectangle.Stroke = null;
                this.LED2SelectedRectangle.Fill = LEDRectangleSelectedBackground;
                this.LED2SelectedRectangle.Stroke = LEDRectangleSelectedBorderBrush;
                this.LED3SelectedRectangle.Fill = LEDRectangleBackground;
                this.LED3SelectedRectangle.Stroke = null;
                this.LED4SelectedRectangle.Fill = LEDRectangleBackground;
                this.LED4SelectedRectangle.Stroke = null;
            }
            else if (selectedItem.Key == Buttons.LED3)
            {
                this.LED1SelectedRectangle.Fill = LEDRectangleBackground;
                this.LED1SelectedRectangle.Stroke = null;
                this.LED2SelectedRectangle.Fill = LEDRectangleBackground;
                this.LED2SelectedRectangle.Stroke = null;
                this.LED3SelectedRectangle.Fill = LEDRectangleSelectedBackground;
                this.LED3SelectedRectangle.Stroke = LEDRectangleSelectedBorderBrush;
                this.LED4SelectedRectangle.Fill = LEDRectangleBackground;
                this.LED4SelectedRectangle.Stroke = null;
            }
            else if (selectedItem.Key == Buttons.LED4)
            {
                this.LED1SelectedRectangle.Fill = LEDRectangleBackground;
                this.LED1SelectedRectangle.Stroke = null;
                this.LED2SelectedRectangle.Fill = LEDRectangleBackground;
                this.LED2SelectedRectangle.Stroke = null;
                this.LED3SelectedRectangle.Fill = LEDRectangleBackground;
                this.LED3SelectedRectangle.Stroke = null;
                this.LED4SelectedRectangle.Fill = LEDRectangleSelectedBackground;
                this.LED4SelectedRectangle.Stroke = LEDRectangleSelectedBorderBrush;
            }
         }
        private void togglePopupButtonOk_Click(object sender, RoutedEventArgs e)
        {
            // The tooltip being edited is the one stored in the application property
            // HoveredTooltip.
            var hoveredTooltip = Application.Current.Properties["HoveredTooltip"] as GPButtonTooltip;
            if (((KeyValuePair<Buttons, string>)this.togglePopupButtonSelectorComboBox.SelectedItem).Key == Buttons.None)
            {
                return; // You can't bind Led to Led
            }

            // Validate Button ComboBox
            KeyValuePair<Buttons, string> selectedButton;
            if (this.togglePopupButtonSelectorComboBox.SelectedIndex != -1)
            {
                // The button becomes a toggle. Its text reads "<toggle button caption> for <short
                // button name>", and the wheel menu's colour replaces any colour chosen earlier.
                hoveredTooltip.State.StateId = TooltipStatesId.ToggleMacro;
                hoveredTooltip.State.Color = hoveredTooltip.WheelMenu.WheelMenuButtonColor;
                hoveredTooltip.TooltipColorSelected = null;

                hoveredTooltip.State.LongText = string.Format("{0} for {1}", hoveredTooltip.WheelMenu.ToggleButton.Content, UIHelper.ButtonsText[(Buttons)this.togglePopupButtonSelectorComboBox.SelectedValue].Short);
                selectedButton = (KeyValuePair<Buttons, string>)this.togglePopupButtonSelectorComboBox.SelectedItem;
                hoveredTooltip.State.ActionButtonId = selectedButton.Key;
            }

            // Validate Leds ComboBox
            KeyValuePair<Buttons, string> selectedLed;
            // The LED choice is stored whether or not a button was chosen. None is stored as the
            // LED id as-is.
            if (this.togglePopupledSelectorComboBox.SelectedIndex != -1)
            {
                selectedLed = (KeyValuePair<Buttons, string>)this.togglePopupledSelectorComboBox.SelectedItem;
                hoveredTooltip.State.LedId = selectedLed.Key;
            }

            // The popup closes only when a real button was chosen, because the None check returns
            // early.
            this.togglePopup.Visibility = Visibility.Collapsed;
        }

        private void btnReassignPopupButtonOk_Click(object sender, RoutedEventArgs e)
        {
            if (((KeyValuePair<Buttons, string>)this.btnReassignPopupButtonSelectorComboBox.SelectedItem).Key == Buttons.None)
            {
                return; // You can't bind Led to Led
            }

            // Validate Button ComboBox
            KeyValuePair<Buttons, string> selectedButton;
            if (this.btnReassignPopupButtonSelectorComboBox.SelectedIndex != -1)
            {                
                var hoveredTooltip = Application.Current.Properties["HoveredTooltip"] as GPButtonTooltip;
                // Same pattern as the toggle popup, but the state is ButtonReassignment and the
                // text uses the wheel menu's reassign caption.
                hoveredTooltip.State.StateId = TooltipStatesId.ButtonReassignment;
                hoveredTooltip.State.Color = hoveredTooltip.WheelMenu.WheelMenuButtonColor;
                hoveredTooltip.TooltipColorSelected = null;

                hoveredTooltip.State.LongText = string.Format("{0} for {1}",
                    hoveredTooltip.WheelMenu.ReassignButton.Content,
                    UIHelper.ButtonsText[(Buttons)this.btnReassignPopupButtonSelectorComboBox.SelectedValue].Short);
                selectedButton = (KeyValuePair<Buttons, string>)this.btnReassignPopupButtonSelectorComboBox.SelectedItem;
                hoveredTooltip.State.ActionButtonId = selectedButton.Key;
            }

            this.btnReassignPopup.Visibility = Visibility.Collapsed;
        }

        private void btnMacroRecordingPopupButtonOk_Click(object sender, RoutedEventArgs e)
        {
            if (((KeyValuePair<Buttons, string>)this.btnMacroRecordingPopupButtonSelectorComboBox.SelectedItem).Key == Buttons.None)
            {
                return; // You can't bind Led to Led
            }

            // Validate Button ComboBox
            KeyValuePair<Buttons, string> selectedButton;
            if (this.btnMacroRecordingPopupButtonSelectorComboBox.SelectedIndex != -1)
            {
                // Clears any button already set for recorded-macro playback, so only one button
                // holds that role at a time.
                foreach (var button in this.myGPControl.GPButtonTooltipsDictionary)
                {
                    if (button.Value.State.StateId == TooltipStatesId.RecordedMacroPlayback)
                    {
                        UIHelper.ClearGPButtonTooltip(button.Value);
                    }
                }

                var hoveredTooltip = Application.Current.Properties["HoveredTooltip"] as GPButtonTooltip;
                // The hovered button starts and stops recording, and the chosen button plays the
                // recording back.
                hoveredTooltip.State.StateId = TooltipStatesId.MacroRecording;
                hoveredTooltip.State.Color = hoveredTooltip.WheelMenu.WheelMenuButtonColor;
                hoveredTooltip.TooltipColorSelected = null;

                hoveredTooltip.State.LongText = "Start/Stop Record Macro";
                selectedButton = (KeyValuePair<Buttons, string>)this.btnMacroRecordingPopupButtonSelectorComboBox.SelectedItem;
                hoveredTooltip.State.ActionButtonId = selectedButton.Key;

                // The playback button is marked only if it has a tooltip on the pad, and it is
                // painted the same green used for assigned macros.
                if (myGPControl.GPButtonTooltipsDictionary.Keys.Contains(selectedButton.Key))
                {
                    var brush = new SolidColorBrush();
                    brush.Color = Color.FromArgb(255, 95, 136, 15);
                    this.myGPControl.GPButtonTooltipsDictionary[selectedButton.Key].State.Color = brush;
                    this.myGPControl.GPButtonTooltipsDictionary[selectedButton.Key].State.StateId = TooltipStatesId.RecordedMacroPlayback;
                    this.myGPControl.GPButtonTooltipsDictionary[selectedButton.Key].TooltipColorSelected = null;
                }
            }

            this.btnMacroRecordingPopup.Visibility = Visibility.Collapsed;
        }

        #region Helpers
        /// <summary>
        /// Serializes the library as header, then one block per enabled page, then each library
        /// entry's Data in list order. A null aVKS gives an empty array.
        /// </summary>
        public byte[] GetVKSStream()
        {
            List<byte> vksStream = new List<byte>();
            if (aVKS != null)
            {
                if (aVKS.VkmLibrary.Count > 0)
                {
                    // The image length is the header page, plus the enabled pages, plus the end of
                    // the last library entry. For example, with two pages and a last entry at
                    // offset 100 of size 50, it is 3 × VKS_PAGE_SIZE + 150. The last entry in the
                    // list is taken as the end of the macro area.
                    aVKS._header.address_free_space = (uint)(VKS.VKS_PAGE_SIZE + aVKS._header.num_pages_enabled * VKS.VKS_PAGE_SIZE + aVKS.VkmLibrary[aVKS.VkmLibrary.Count - 1].Offset + aVKS.VkmLibrary[aVKS.VkmLibrary.Count - 1].Size);
                }
                else
                {
                    aVKS._header.address_free_space = (uint)(VKS.VKS_PAGE_SIZE + aVKS._header.num_pages_enabled * VKS.VKS_PAGE_SIZE);
                }
                // The header stores only the file part of MacrosFileName.
                aVKS._header.file_name = Path.GetFileName(MacrosFileName);
                var tmpBuf = aVKS._header.Serialize();
                vksStream.AddRange(tmpBuf);
                // GPPageList must hold at least num_pages_enabled pages, or the indexer throws.
                for (int _i = 0; _i < aVKS._header.num_pages_enabled; _i++)
                {
                    tmpBuf = aVKS.SerializePage(myGPControl.GPPageList[_i]);
                    vksStream.AddRange(tmpBuf);
                }
                foreach (var item in aVKS.VkmLibrary)
                {
                    vksStream.AddRange(item.Data);
                }
            }
            return vksStream.ToArray();
        }

        

        #endregion

        private void myTabPanel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles up from the combo boxes inside the tabs (the macro
            // properties' loop setting); only a change of tab is handled here.
            if (e.OriginalSource != myTabPanel)
            {
                return;
            }
            // Runs on any change to a tab other than the timeline. If the timeline has unsaved
            // changes, a true answer from the prompt reselects the timeline tab, which raises this
            // handler again.
            bool bShowSaveTimelineChangesDialog = false;

            if (!timelinePage.IsSelected)
            {
                if (this.TimeLineEditorControl.IsSomethingChanged)
                {
                    bShowSaveTimelineChangesDialog = this.ModalDialog.ShowHandlerDialog("Do you want to save changes before leave Timeline Editor?", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                }
                if (bShowSaveTimelineChangesDialog)
                {
                    timelinePage.IsSelected = true;
                }
                else
                {
                    // Otherwise the timeline edits are dropped. A button left in EditMacro is set
                    // back to MacroAssigned if it has a library offset, or to Clear if it has
                    // none.
                    this.TimeLineEditorControl.IsSomethingChanged = false;
                    // A button left in EditMacro gets its macro back, or none if it had none.
                    foreach (GPButtonTooltip tooltip in myGPControl.GPButtonTooltipsDictionary.Values)
                    {
                        if (tooltip.State.StateId == TooltipStatesId.EditMacro)
                            tooltip.State.StateId = tooltip.State.VkmOffset == uint.MaxValue ? TooltipStatesId.Clear : TooltipStatesId.MacroAssigned;
                    }
                }
            }

            // The help and settings tabs hide the side button panel and collapse its grid column
            // to zero width.
            if (helpPage.IsSelected || settingsPage.IsSelected)
            {
                ButtonsStackPanel.Visibility = Visibility.Hidden;
                ButtonsGrid.ColumnDefinitions[1].Width = new GridLength(0);

                this.btnSaveVKM.Visibility = Visibility.Hidden;

				lblVKSFileName.Visibility = Visibility.Hidden;
			}
            else if(!timelinePage.IsSelected)
            {
                // The main page shows the panel at its fixed width and the library file name from
                // the header.
                this.btnSaveVKM.Visibility = Visibility.Hidden;

                ButtonsStackPanel.Visibility = Visibility.Visible;
                ButtonsGrid.ColumnDefinitions[1].Width = new GridLength(252);
                ButtonsStackPanel.Width = 242;

                lblVKSFileName.Visibility = Visibility.Visible;
                lblVKSFileName.Text = aVKS._header.file_name;
            }
            else if (this.btnSaveVKM.Visibility != Visibility.Visible)
            {
                // Entering the timeline with no pending changes resets it to an untitled, empty
                // macro. Pending changes are left in place.
                ButtonsStackPanel.Visibility = Visibility.Visible;
                ButtonsGrid.ColumnDefinitions[1].Width = new GridLength(252);
                ButtonsStackPanel.Width = 242;
                if (!TimeLineEditorControl.IsSomethingChanged)
                {
                    lblVKSFileName.Visibility = Visibility.Visible;
                    lblVKSFileName.Text = VKMHelper.UntitledVKM;
                    TimeLineEditorControl.ClearAllMarkers();
                }
            }

            if (timelinePage.IsSelected)
            {
                this.WindowTitle.Content = "Macro Timeline Editor";
            }
            else if (mainPage.IsSelected)
            {
                this.WindowTitle.Content = "Macro Assigment";
            }
            else if (helpPage.IsSelected)
            {
                this.WindowTitle.Content = "About / Help";
            }
            else
            {
                this.WindowTitle.Content = "Settings";
            }

        }

        private void btnVKMVKSSettings_Click(object sender, RoutedEventArgs e)
        {
            if (timelinePage.IsSelected)
            {
                this.TimeLineEditorControl.ShowVKMSettingsPopup();
            }
            else if (mainPage.IsSelected)
            {
                // The header date is parsed as en-US. VKSPropertiesPopup_SavedChanged writes it
                // back as MM/dd/yyyy in the same culture, so the two round-trip. A header date
                // that en-US parsing rejects makes Parse throw.
                this.VKSPropertiesPopup.Created = DateTime.Parse(this.aVKS._header.date, new CultureInfo("en-US"));
                this.VKSPropertiesPopup.Author = this.aVKS._header.author;
                this.VKSPropertiesPopup.FileName = this.aVKS._header.file_name;
                this.VKSPropertiesPopup.Comments = this.aVKS._header.comments;
                this.VKSPropertiesPopup.ShowPopup();
            }
        }

        private void VKSPropertiesPopup_SavedChanged(object sender)
        {
            VKSProperties popup = (VKSProperties)sender;
            // The header is updated only when the popup reports it was saved.
            if (popup.IsSaved)
            {
                this.aVKS._header.date = this.VKSPropertiesPopup.Created.ToString("MM/dd/yyyy",new CultureInfo("en-US"));
                this.aVKS._header.author = this.VKSPropertiesPopup.Author;
                this.aVKS._header.file_name = this.VKSPropertiesPopup.FileName;
                this.aVKS._header.comments = this.VKSPropertiesPopup.Comments;
            }
        }

        public void btnCheckForUpdates_Click(object sender, RoutedEventArgs e)
        {
            this.aUpdater.CheckForUpdates_Click();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // On the timeline and main tabs the close is cancelled first. It goes ahead only if no
            // modal dialog is already open and the save prompt does not return true. On other tabs
            // the window closes without asking.
            if (this.timelinePage.IsSelected)
            {
                e.Cancel = true;
                if (!this.ModalDialog.IsShowed && !ShowSaveChangesTimelineEditorDialog())
                {
                    e.Cancel = false;
                }
            }
            else if (this.mainPage.IsSelected)
            {
                e.Cancel = true;
                if (!this.ModalDialog.IsShowed && !ShowSaveChangesVKSDialog())
                {
                    e.Cancel = false;
                }
            }
        }

        /// <summary>
        /// Returns true only when the timeline has unsaved changes and the prompt returns true.
        /// Callers treat true as "stop what you were doing". The question depends on whether the
        /// macro was opened from the library or from a file.
        /// </summary>
        private bool ShowSaveChangesTimelineEditorDialog()
        {
            bool bShowSaveChangesDialog = false;
            if (this.TimeLineEditorControl.IsSomethingChanged)
            {
                bShowSaveChangesDialog = this.ModalDialog.ShowHandlerDialog((this.TimeLineEditorControl.IsOpenedFromLibrary)
                        ? "Do you want to save current macro to the Library?"
                        : "Do you want to save changes to current file?", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
            }
            return bShowSaveChangesDialog;
        }

        /// <summary>
        /// Returns true only when IsVKSChanged is set and the prompt returns true, and callers then
        /// cancel the pending action.
        /// </summary>
        private bool ShowSaveChangesVKSDialog()
        {
            bool bShowSaveVKSChangesDialog = false;
            if (IsVKSChanged)
            {
                bShowSaveVKSChangesDialog = this.ModalDialog.ShowHandlerDialog("Do you want to save current VKS file?", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
            }
            return bShowSaveVKSChangesDialog;
        }

        private void mainPage_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A left click on the main page closes the page selector's colour picker if it is
            // open.
            if (myPageSelector.IsColorPickerOpened)
            {
                myPageSelector.CloseColorPicker();
            }
        }
    }
}
