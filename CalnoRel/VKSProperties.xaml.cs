/*
 * Edits the library header fields in a popup. The owner fills the CLR properties, and ShowPopup
 * copies them into the text boxes and shows the popup. Cancel only hides it, while Save copies the
 * author, file name and comments back before setting IsSaved. Created is shown as MM/dd/yyyy text
 * and is never copied back.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace CalnoRel
{
    /// <summary>
    /// Properties popup of the macro library (.vks header), the counterpart of TimelineEditor's
    /// VKMProperties: Save copies the edits back and raises SavedChanged with IsSaved true.
    /// </summary>
    public partial class VKSProperties : UserControl
    {
        public VKSProperties()
        {
            InitializeComponent();
        }

        public DateTime Created { get; set; }
        public string Author { get; set; }
        public string FileName { get; set; }
        public string Comments { get; set; }

        public void ShowPopup()
        {
            // Cleared here so that each save is a false-to-true change that raises SavedChanged.
            IsSaved = false;
            // The pattern is fixed, but the separator still follows the current culture, because /
            // in a custom format stands for the date separator.
            CreatedControl.Text = Created.ToString("MM/dd/yyyy");
            AuthorControl.Text = Author;
            FileNameControl.Text = FileName;
            CommentsControl.Text = Comments;
            Visibility = Visibility.Visible;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Collapsed;
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            Author = AuthorControl.Text;
            FileName = FileNameControl.Text;
            Comments = CommentsControl.Text;
            // Set before hiding, so SavedChanged handlers run while the popup is still visible and
            // already see the new values.
            IsSaved = true;
            Visibility = Visibility.Collapsed;
        }

        public delegate void SavedHandler(object sender);
        public event SavedHandler SavedChanged;

        public static readonly DependencyProperty SavedProperty = DependencyProperty.Register("IsSaved",
            typeof(bool), typeof(VKSProperties), new PropertyMetadata(SavedPropertyChanged));

        /// <summary>
        /// Fires on every change of IsSaved, including the reset to false in ShowPopup. Handlers
        /// see both changes, and only the change to true follows a save.
        /// </summary>
        private static void SavedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            VKSProperties popup = d as VKSProperties;
            if (popup != null && popup.SavedChanged != null)
                popup.SavedChanged(popup);
        }

        public bool IsSaved
        {
            get { return (bool)GetValue(SavedProperty); }
            set { SetValue(SavedProperty, value); }
        }
    }
}
