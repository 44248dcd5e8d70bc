using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Collections.Generic;
using TimelineEditor;

namespace CalnoRel
{
    public partial class PageSelector
    {
        public class SelectedPageEventArgs : EventArgs
        {
            public readonly int selectedPage;
            public SelectedPageEventArgs(int SelectedPage)
            {
                this.selectedPage = SelectedPage;
            }
        }
        public delegate void SelectedPageChangedHandler(Object sender, SelectedPageEventArgs e);
        public static RoutedCommand DeleteRoutedCommand = new RoutedCommand();
        /// <summary>
        /// Sixteen ARGB strings, one per page button in the same order.
        /// InitializeRadioButtonsColors matches them as text against Brush.ToString(), which gives
        /// the same "#AARRGGBB" form, so keep them in that exact uppercase style.
        /// </summary>
        private string[] _pageColors = new string[] {"#FFFF0000", "#FF33FF00", "#FF0033FF", "#FFFFFF00", "#FFCC00FF", "#FF00CCFF",
                                                     "#FFFF0066", "#FFFFCC00", "#FF6600FF", "#FF00FF66", "#FFFF00CC", "#FF99FF00",
                                                     "#FF9900FF", "#FFFF9900", "#FF00FFCC", "#FFFF6600"};
        public bool IsColorPickerOpened;
        /// <summary>
        /// Must hold the page buttons in CommandParameter order, because every index used here is
        /// also a page number in GPPageList.
        /// </summary>
        public List<RadioButton> RadioButtonsList = new List<RadioButton>();
       
        public PageSelector()
        {
            InitializeComponent();
            SelectedPageChanged += PageSelector_SelectedPageChanged;
            DeleteRoutedCommand.InputGestures.Add(new KeyGesture(Key.Delete));
            // Hacking a margin so that the adorner does not go off screen initially
            // Moving this to the xaml with <AdornedControl.AdornerContent> causes many many
            // unnecessary measures and renders on startup so I prefer this hack.
            ColorPickerAdorner.Margin = new Thickness(0, 0, 0, 0);
            aColorPicker.SelectedColorChanged += new ColorPicker.SelectedColorChangedHandler(colorPicker_SelectedColorChanged);

            // Hide all adorners
            ColorPickerAdorner.IsAdornerVisible = false;
        }
        public string[] PageColors
        {
            get { return _pageColors; }
        }


        /// <summary>
        /// Default is 0. Each accepted change raises SelectedPageChanged, which the constructor
        /// wires to UpdateUI.
        /// </summary>
        public static DependencyProperty SelectedPageProperty =
            DependencyProperty.Register("SelectedPage", typeof(int), typeof(PageSelector),
                new PropertyMetadata(SelectedPagePropertyChanged));

        /// <summary>
        /// WPF calls this only when the stored value actually changes, so setting the current page
        /// again fires no event.
        /// </summary>
        static void SelectedPagePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PageSelector item = d as PageSelector;
            if (item != null && item.SelectedPageChanged != null)
            {
                SelectedPageEventArgs args = new SelectedPageEventArgs((int)e.NewValue);  // Get the int value
                item.SelectedPageChanged(
                item, args);
            }
        }
        public event SelectedPageChangedHandler SelectedPageChanged;
        
        public int SelectedPage
        {
            get
            {
                try
                {
                    // Reads through the dispatcher at Background priority. If that call throws,
                    // the registered default, 0, is returned.
                    return (int)this.Dispatcher.Invoke(DispatcherPriority.Background, new DispatcherOperationCallback(delegate { return GetValue(SelectedPageProperty); }), SelectedPageProperty);
                }
                catch
                {
                    return (int)SelectedPageProperty.DefaultMetadata.DefaultValue;
                }
            }
            set
            {
                // The write is only queued at Background priority. SetValue and the UpdateUI it
                // triggers run later on the dispatcher, not inside the caller.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                    new System.Threading.SendOrPostCallback(delegate(object state)
                    {
                        SetValue(SelectedPageProperty, value);
                    }), value);
            }
        }
        
        private void colorPicker_SelectedColorChanged(Object sender, ColorPicker.SelectedColorEventArgs e)
        {
            // The colour goes to whatever page SelectedPage points at when the picker reports. The
            // button and its GPPage then share one brush instance.
            RadioButtonsList[SelectedPage].Background = new SolidColorBrush(e.SelectedColor);
            MainWindow main = Application.Current.MainWindow as MainWindow;
            main.myGPControl.GPPageList[SelectedPage].PageColor = RadioButtonsList[SelectedPage].Background;
        }

        void PageSelector_SelectedPageChanged(Object sender, SelectedPageEventArgs e)
        {
            UpdateUI();
        }

        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            if (IsColorPickerOpened)
            {
                CloseColorPicker();
            }

            // CommandParameter comes from XAML as the strings "0" to "15", so it is parsed rather
            // than cast.
            int index = int.Parse((string)((RadioButton)sender).CommandParameter);
            MainWindow main = Application.Current.MainWindow as MainWindow;

		    if(index > main.myGPControl.GPPageList.Count - 1)
		    {
                // True only when index equals Count, the first free slot. With 4 pages, button 4
                // adds a page, while button 6 takes the else branch.
                if (index - (main.myGPControl.GPPageList.Count - 1) == 1)
                {
                    // The new page takes the colour its button already shows.
                    main.myGPControl.GPPageList.Add(new GPPage(main.myPageSelector.RadioButtonsList[index].Background));
                    main.myGPControl.SetTooltipsState(index);
                    SelectedPage = index;

                    // This function can't go to undo or redo stack since we can't know from which function it was called
                    // (AddPage() function that calls is found in PageSelector.xaml.cs but it is also used in the GPPage.cs class
                    // when loading all ButtonStates
                    main.aVKS._header.num_pages_enabled++;
                    // Worked example: with 3 pages enabled, 0x1000 + 3 * 0x1000 = 0x4000.
                    main.aVKS._header.address_library = (uint)(VKS.VKS_PAGE_SIZE + main.aVKS._header.num_pages_enabled * VKS.VKS_PAGE_SIZE);

                    // Library size is the end of the last entry, Offset + Size, and 0 when the
                    // library is empty.
                    if (main.aVKS.VkmLibrary.Count > 0)
                        main.aVKS.VKMLibrarySize = main.aVKS.VkmLibrary[main.aVKS.VkmLibrary.Count - 1].Offset +
                            main.aVKS.VkmLibrary[main.aVKS.VkmLibrary.Count - 1].Size;
                    else
                        main.aVKS.VKMLibrarySize = 0;
                }
                else
                {
                    // Buttons past the first free slot add nothing. The check moves back to the
                    // last existing page, and SelectedPage is left unchanged.
                    RadioButton currentRadioButton = sender as RadioButton;
                    currentRadioButton.IsChecked = false;
                    RadioButtonsList[(main.myGPControl.GPPageList.Count - 1)].IsChecked = true;
                }
		    }
		    else
		    {
                main.myGPControl.SetTooltipsState(index);            
                SelectedPage = index;
		    }
        }
        
        private void DeleteRoutedCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Page 0 can never be deleted, so at least one page always remains.
            if (SelectedPage > 0)
            {
                MainWindow main = Application.Current.MainWindow as MainWindow;

                bool res = main.ModalDialog.ShowHandlerDialog("Are you sure you want to delete current page?", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
                if (res)
                {
                    main.IsVKSChanged = true;   // Signal window that something has changed

                    // Free memory for whole page
                    foreach(KeyValuePair<Buttons, TooltipState> aTooltipState in main.myGPControl.GPPageList[SelectedPage].PageStates)
                    {
                        // If vkm file is not empty and allocated, free memory for this union vkm
                        if (aTooltipState.Value.StateId == TooltipStatesId.MacroAssigned)
                            main.aVKS.RemoveByOffset(aTooltipState.Value.VkmOffset);
                    }

                    // Store page color so that it can be restored in case undo is called
                    string tempPageColor = RadioButtonsList[SelectedPage].Background.ToString();

                    // The macros of the later pages move down one page with them.
                    int deletedPage = SelectedPage;
                    for (int i = 0; i < main.aVKS.VkmLibrary.Count; i++)
                    {
                        VKMInfo vkm = main.aVKS.VkmLibrary[i];
                        if (vkm.PageNumber > deletedPage)
                        {
                            vkm.PageNumber--;
                            main.aVKS.VkmLibrary[i] = vkm;
                        }
                    }

                    // First remove page, update layout and then change radio buttons backgrounds
                    main.myGPControl.GPPageList.RemoveAt(SelectedPage);

                    // Deleting the last page moves the selection to the new last page. Otherwise
                    // the selection stays on the index that the next page has slid into.
                    if (SelectedPage > (main.myGPControl.GPPageList.Count - 1))
                    {
                        SelectedPage = main.myGPControl.GPPageList.Count - 1;
                        // Example with pages 0 to 3, deleting 3: selection becomes 2, and buttons
                        // 3 to 14 take the colour of the button to their right.
                        for (int i = SelectedPage + 1; i <= RadioButtonsList.Count - 2; i++)
                        {
                            RadioButtonsList[i].Background = RadioButtonsList[i + 1].Background;
                        }
                    }
                    else
                    {
                        // Example with pages 0 to 3, deleting 1: buttons 1 to 14 take the colour
                        // of the button to their right, which drops the deleted page's colour.
                        for (int i = SelectedPage; i <= RadioButtonsList.Count - 2; i++)
                        {
                            RadioButtonsList[i].Background = RadioButtonsList[i + 1].Background;
                        }
                    }
                    BrushConverter converter = new BrushConverter();
                    // This is the deleted page's own colour, so no colour is lost or doubled.
                    Brush brush = (Brush)converter.ConvertFromString(tempPageColor);
                    // After the shift, the last button receives that colour.
                    RadioButtonsList[RadioButtonsList.Count - 1].Background = brush;
                    

                    RadioButtonsList[SelectedPage].IsChecked = true;

                    UpdateUI();
                    main.myGPControl.SetTooltipsState(SelectedPage);

                    main.aVKS._header.num_pages_enabled--;
                    // Mirrors the add: 4 pages becoming 3 gives 0x1000 + 3 * 0x1000 = 0x4000.
                    main.aVKS._header.address_library = (uint)(VKS.VKS_PAGE_SIZE + main.aVKS._header.num_pages_enabled * VKS.VKS_PAGE_SIZE);

                    // Change for new vkm size
                    // aVKS.VKMLibrarySize have to be corrected here, bcs. due to undo function
                    // it can happen that page is deleted before doing region allocation
                    if (main.aVKS.VkmLibrary.Count > 0)
                        main.aVKS.VKMLibrarySize = main.aVKS.VkmLibrary[main.aVKS.VkmLibrary.Count - 1].Offset +
                            main.aVKS.VkmLibrary[main.aVKS.VkmLibrary.Count - 1].Size;
                    else
                        main.aVKS.VKMLibrarySize = 0;

                    // Close color picker
                    if (IsColorPickerOpened)
                    {
                        CloseColorPicker();
                    }
                }
               
            }
        }

        /// <summary>
        /// Buttons for existing pages are shown at full opacity. The rest are dimmed to 0.2, but
        /// only while SelectedPage is a valid page index.
        /// </summary>
        public void UpdateUI()
        {
            MainWindow main = Application.Current.MainWindow as MainWindow;

            int pageCount = main.myGPControl.GPPageList.Count;

            for (int i = 0; i < pageCount; i++)
            {
                RadioButtonsList[i].Opacity = 1.0;
            }

            if (SelectedPage >= 0 && SelectedPage < pageCount)
            {
                for (int i = pageCount; i < RadioButtonsList.Count; i++)
                {
                    RadioButtonsList[i].Opacity = 0.2;
                }
            }
            // Forces measure and arrange now instead of waiting for the next layout pass.
            UpdateLayout();
        }
        
        /// <summary>
        /// Selects or adds a page using the same rules as a left click, then opens the colour
        /// picker over the page that ended up checked.
        /// </summary>
        private void RadioButton_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (IsColorPickerOpened)
                CloseColorPicker();

            int index = int.Parse((string)((RadioButton)sender).CommandParameter);
            MainWindow main = Application.Current.MainWindow as MainWindow;

            if (index > main.myGPControl.GPPageList.Count - 1)
            {
                if (index - (main.myGPControl.GPPageList.Count - 1) == 1)
                {
                    main.myGPControl.GPPageList.Add(new GPPage(main.myPageSelector.RadioButtonsList[index].Background));
                    main.myGPControl.SetTooltipsState(index);
                    SelectedPage = index;

                    // This function can't go to undo or redo stack since we can't know from which function it was called
                    // (AddPage() function that calls is found in PageSelector.xaml.cs but it is also used in the GPPage.cs class
                    // when loading all ButtonStates
                    main.aVKS._header.num_pages_enabled++;
                    main.aVKS._header.address_library = (uint)(VKS.VKS_PAGE_SIZE + main.aVKS._header.num_pages_enabled * VKS.VKS_PAGE_SIZE);

                    if (main.aVKS.VkmLibrary.Count > 0)
                        main.aVKS.VKMLibrarySize = main.aVKS.VkmLibrary[main.aVKS.VkmLibrary.Count - 1].Offset +
                            main.aVKS.VkmLibrary[main.aVKS.VkmLibrary.Count - 1].Size;
                    else
                        main.aVKS.VKMLibrarySize = 0;

                    // Set added RadioButton to selected page (just for the looks)
                    RadioButton currentRadioButton = sender as RadioButton;
                    currentRadioButton.IsChecked = true;

                    if (IsColorPickerOpened)
                    {
                        CloseColorPicker();
                    }
                    else
                    {
                        // The X value is the button's left edge in ContainerGrid coordinates.
                        OpenColorPicker(currentRadioButton.TransformToAncestor(ContainerGrid).Transform(new Point(0, 0)).X);
                    }
                }
                else
                {
                    RadioButton currentRadioButton = sender as RadioButton;
                    currentRadioButton.IsChecked = false;
                    RadioButtonsList[(main.myGPControl.GPPageList.Count - 1)].IsChecked = true;

                    if (IsColorPickerOpened)
                    {
                        CloseColorPicker();
                    }
                    else
                    {
                        OpenColorPicker(RadioButtonsList[(main.myGPControl.GPPageList.Count - 1)].TransformToAncestor(ContainerGrid).Transform(new Point(0, 0)).X);
                    }
                }
            }
            else
            {
                main.myGPControl.SetTooltipsState(index);
                SelectedPage = index;

                // Set RadioButton to selected page (just for the looks)
                RadioButtonsList[SelectedPage].IsChecked = true;

                if (IsColorPickerOpened)
                {
                    CloseColorPicker();
                }
                else
                {
                    OpenColorPicker(RadioButtonsList[SelectedPage].TransformToAncestor(ContainerGrid).Transform(new Point(0, 0)).X);
                }
            }
        }

        // Used to find which RadioButton has been clicked on when opening ColorPicker
        private bool IsSenderCurrentRadioButton(RadioButton radioButton)
        {
            bool found = true;

            if (radioButton != RadioButtonsList[SelectedPage])
            {
                found = false;
            }

            return found;
        }

        /// <summary>
        /// Example: with left = 100 and an adorner 200 wide, the margin is 100 - 100 + 8 = 8 on the
        /// left and 22 on top.
        /// </summary>
        private void OpenColorPicker(double left)
        {
            // Every button background must be a SolidColorBrush, or this cast throws
            // InvalidCastException.
            aColorPicker.SelectedColor = ((SolidColorBrush)(RadioButtonsList[SelectedPage].Background)).Color;

            // Translate adorner margin to center opened colorPicker on clicked RadioButton
            ColorPickerAdorner.Margin = new Thickness(left - ColorPickerAdorner.ActualWidth / 2 + 8,
                22,
                0,
                0);

            ColorPickerAdorner.IsAdornerVisible = true;
            IsColorPickerOpened = true;
        }
        // Used outside of PageSelector class
        public void CloseColorPicker()
        {
            ColorPickerAdorner.IsAdornerVisible = false;
            IsColorPickerOpened = false;
        }  

        /// <summary>
        /// Existing pages keep their stored colours. Unused buttons take, in palette order, the
        /// palette colours that no page is using.
        /// </summary>
        public void InitializeRadioButtonsColors()
        {
            MainWindow main = Application.Current.MainWindow as MainWindow;

            // Changing RadioButtons background
            // Here we just change background, because GPPages constructor already has an argument for its background color
            BrushConverter converter = new BrushConverter();
            List<string> notUsedColors = new List<string>();

            // Copy PageColors because we need to modify array
            for(int i = 0; i < PageColors.Count(); i++)
                notUsedColors.Add(PageColors[i]);


            for (int i = 0; i < main.myGPControl.GPPageList.Count; i++)
            {
                RadioButtonsList[i].Background = main.myGPControl.GPPageList[i].PageColor;
				// Each page removes at most one entry, so at least 16 - pageCount entries always
				// remain. A colour that is not in the palette removes nothing.
				notUsedColors.Remove(main.myGPControl.GPPageList[i].PageColor.ToString());
            }

            // Fixed in version 0.8.2.8 - setting background colors of not used pages - do not use viking colors when 
            // initializing non-used pages colors
            for (int i = main.myGPControl.GPPageList.Count; i < RadioButtonsList.Count; i++)
            {
                // Never runs short while there are no more buttons than palette colours. Example:
                // 3 pages leave at least 13 entries, and buttons 3 to 15 take the first 13.
                Brush brush = (Brush)converter.ConvertFromString(notUsedColors[i-main.myGPControl.GPPageList.Count]);
                RadioButtonsList[i].Background = brush;
            }
        }

        private void PageSelector_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
    }
}
