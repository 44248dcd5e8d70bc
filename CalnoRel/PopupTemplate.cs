/*
 * Gives a UserControl the shared PopupsTemplate style, with a close button that hides the
 * PopupMask holding it.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace CalnoRel
{
    public class PopupTemplate : UserControl
    {
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // A resource reference, unlike a direct assignment, follows any later change to the
            // PopupsTemplate resource.
            SetResourceReference(Control.TemplateProperty, "PopupsTemplate");
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // ShowCloseBtn is read only here, so it has to be set before the template is applied
            // to take effect.
            if (!_ShowCloseBtn)
            {
                (Template.FindName("CloseBtn", this) as Button).Visibility = Visibility.Hidden;
            }
            (Template.FindName("CloseBtn", this) as Button).Click += new System.Windows.RoutedEventHandler(PopupTemplate_Click);
        }

        private bool _ShowCloseBtn = true;
        public bool ShowCloseBtn
        {
            get { return _ShowCloseBtn; }
            set { _ShowCloseBtn = value; }
        }

        /// <summary>
        /// The control's direct parent has to be a PopupMask; Hidden keeps the space that the mask
        /// takes up in the layout.
        /// </summary>
        void PopupTemplate_Click(object sender, RoutedEventArgs e)
        {
            (Parent as PopupMask).Visibility = Visibility.Hidden;
        }
    }
}
