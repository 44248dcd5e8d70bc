/*
 * A WPF user control that serves as a fading properties popup for a macro, holding its metadata in
 * plain properties rather than binding them. ShowPopup copies those properties into the edit
 * controls, makes the control visible, clears IsSaved and fades opacity from 0 to 1. Save copies
 * the edited values back, sets IsSaved and fades out. Cancel only fades out, so edits are
 * discarded. The control is collapsed once either fade finishes, and ResetPopup restores default
 * values between macros.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Resources;
using System.Globalization;
using System.Threading;

namespace TimelineEditor
{
    /// <summary>
    /// Interaction logic for VKMProperties.xaml
    /// </summary>

    public partial class VKMProperties : UserControl
    {
        /// <summary>
        /// The position of each string is the value stored in LoopSetting, so reordering these
        /// entries changes what every stored byte 0 to 5 means.
        /// </summary>
        String[] loopSettingsArray = new String[]{ "Loop until button is released, then finish playing out the macro one more time.",
                                                   "Loop until button is released, then terminate the macro immediately.",
                                                   "Loop forever.  When button is pressed again, macro will finish playing out one more time.",
                                                   "Loop forever.  When button is pressed again, macro will terminate immediately.",
                                                   "Play one time only, until button is released and pressed again.",
                                                   "Play one time only.  Macro will terminate immediately on button release."
                                                 };

        #region Public Members

        public VKMProperties()
        {
            InitializeComponent();

            // Binding the plain array makes SelectedIndex equal to the array position, which Save
            // and ShowPopup exchange with LoopSetting.
            LoopSettingsComboBox.ItemsSource = loopSettingsArray;
        }

        private float _SpeedMultiplier = 1.0f;
        public float SpeedMultiplier
        {
            get { return _SpeedMultiplier; }
            set { _SpeedMultiplier = value; }
        }

        private string _DeviceCaptureID = String.Empty;
        public string DeviceCaptureID
        {
            get { return _DeviceCaptureID; }
            set { _DeviceCaptureID = value; }
        }

        /// <summary>
        /// Defaults to construction time. ResetPopup refreshes it, and the popup only displays it.
        /// </summary>
        private DateTime _Created = DateTime.Now;
        public DateTime Created
        {
            get { return _Created; }
            set { _Created = value; }
        }

        private string _Author = String.Empty;
        public string Author
        {
            get { return _Author; }
            set { _Author = value; }
        }

        private string _FileName = VKMHelper.UntitledVKM;
        public string FileName
        {
            get { return _FileName; }
            set { _FileName = value; }
        }

        private string _Comments = String.Empty;
        public string Comments
        {
            get { return _Comments; }
            set { _Comments = value; }
        }

        private byte _LoopSetting;
        public byte LoopSetting
        {
            get { return _LoopSetting; }
            set { _LoopSetting = value; }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            ClosePopup();
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // DeviceCaptureID and Created are shown in the popup but not read back here, so Save
            // leaves them unchanged.
            SpeedMultiplier = SpeedMultiplierControl.Value;
            Author = AuthorControl.Text;
            FileName = FileNameControl.Text;
            Comments = CommentsControl.Text;

            // With no item selected, SelectedIndex is -1, and the default unchecked cast turns
            // that into 255.
            LoopSetting = (byte)LoopSettingsComboBox.SelectedIndex;

            // Set before the fade starts, so SavedChanged listeners already see the copied values
            // while the popup is still animating out.
            IsSaved = true;

            ClosePopup();
        }

        #endregion Public Members

        #region Business Logic

        public void ResetPopup()
        {
            SpeedMultiplier = 1.0f;
            Author = String.Empty;
            FileName = VKMHelper.UntitledVKM;
            Comments = String.Empty;
            LoopSetting = 0;
            Created = DateTime.Now;

            // The shared counter on VKMHelper is incremented on every reset, including resets made
            // without any save.
            VKMHelper.UntitledCounter++;
        }

        /// <summary>
        /// Fades opacity from 1 to 0 over 150 ms. The control stays Visible until the storyboard's
        /// Completed handler collapses it.
        /// </summary>
        private void ClosePopup()
        {
            // use storyboard to animate the popup out
            DoubleAnimation hideAnimation = new DoubleAnimation();

            hideAnimation.From = 1;
            hideAnimation.To = 0;
            hideAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(150));

            Storyboard.SetTarget(hideAnimation, this);
            Storyboard.SetTargetProperty(hideAnimation, new PropertyPath(UserControl.OpacityProperty));

            Storyboard hideStoryboard = new Storyboard();
            hideStoryboard.Children.Add(hideAnimation);

            // hide the popup after animation completes
            hideStoryboard.Completed += new EventHandler(hideStoryboard_Completed);

            // A new storyboard and handler are built on each close, so the handler never
            // accumulates on a reused object.
            hideStoryboard.Begin();
        }

        private void OpenPopup()
        {
            // use storyboard to animate the popup in
            DoubleAnimation showAnimation = new DoubleAnimation();

            showAnimation.From = 0;
            showAnimation.To = 1;
            showAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(150));

            Storyboard.SetTarget(showAnimation, this);
            Storyboard.SetTargetProperty(showAnimation, new PropertyPath(UserControl.OpacityProperty));

            Storyboard showStoryboard = new Storyboard();
            showStoryboard.Children.Add(showAnimation);

            // No Completed handler is needed here, because ShowPopup has already set Visible
            // before the fade begins.
            showStoryboard.Begin();
        }

        private void hideStoryboard_Completed(object sender, EventArgs e)
        {
            this.Visibility = Visibility.Collapsed;
        }

        public void ShowPopup()
        {
            // make the popup visible
            this.Visibility = Visibility.Visible;

            // Dependency property callbacks fire only on actual changes, so this raises
            // SavedChanged only if the previous session ended with Save.
            IsSaved = false;

            // make sure the speed multiplier is displayed with a period and not a comma
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");

            SpeedMultiplierControl.Value = SpeedMultiplier;
            DeviceCaptureIDControl.Text = DeviceCaptureID;
            // With 'hh' and 'tt', 14:05 on 3 March 2024 is shown as 03/03/2024 02:05 PM.
            CreatedControl.Text = Created.ToString("MM/dd/yyyy hh:mm tt");
            AuthorControl.Text = Author;
            FileNameControl.Text = FileName;
            CommentsControl.Text = Comments;

            // Reverses the byte cast made in Save, mapping LoopSetting back to a position in
            // loopSettingsArray.
            LoopSettingsComboBox.SelectedIndex = LoopSetting;

            OpenPopup();
        }

        #endregion Business Logic

        #region Properties

        public delegate void SavedHandler(object sender);
        public event SavedHandler SavedChanged;
        /// <summary>
        /// Registering IsSaved with a change callback routes every actual value change through
        /// SavedPropertyChanged, which raises SavedChanged.
        /// </summary>
        public static readonly DependencyProperty SavedProperty =
          DependencyProperty.Register("IsSaved",
                                      typeof(bool),
                                      typeof(VKMProperties),
                                      new PropertyMetadata(SavedPropertyChanged));
        private static void SavedPropertyChanged(DependencyObject d,
          DependencyPropertyChangedEventArgs e)
        {
            VKMProperties l = d as VKMProperties;
            // The event is raised only when the owner is a VKMProperties instance and at least one
            // handler is attached.
            if (l != null && l.SavedChanged != null)
                l.SavedChanged(l);
        }
        public bool IsSaved
        {
            get { return (bool)GetValue(SavedProperty); }
            set { SetValue(SavedProperty, value); }
        }

        #endregion Properties
    }
}
