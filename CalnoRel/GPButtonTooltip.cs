/*
 * Defines a Grid-based tooltip element that pairs a text label with a wheel menu shown in an
 * adorner. Dependency properties carry its colour, text, position flags, button and state. The
 * ButtonId and State wrappers route reads and writes through the element's dispatcher, and a
 * ButtonId change is passed on to the wheel menu. When the element loads, the position flags pick
 * a background brush, size and margins for the text, info panel and adorner. The mouse handlers
 * then show or hide the adorner, and entering one tooltip first hides the adorners of every
 * tooltip in the main window's control, so only one wheel is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Threading;
using System.Runtime;
using System.ComponentModel;
using Microsoft.Win32;
using System.Windows.Threading;
using TimelineEditor;

namespace CalnoRel
{
    public partial class GPButtonTooltip : Grid
    {
        public List<string> GPAvailableButtonsList = new List<string>();
        public Brush TooltipColorSelected;

        /// <summary>
        /// These identifiers are assigned in the static constructor below rather than at
        /// declaration, together with ButtonIdProperty, StateIdProperty and StateProperty.
        /// </summary>
        public static DependencyProperty TooltipColorProperty, TextProperty, IsTooltipSingularProperty, IsTooltipUpperProperty,
            IsTooltipMiddleProperty, IsTooltipLowerProperty, IsTooltipRightProperty;

        /// <summary>
        /// InitializeComponent builds the named elements this class uses, such as mainContainer,
        /// myTooltipText and WheelMenuAdorner, so none of them may be touched before it returns.
        /// </summary>
        public GPButtonTooltip()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Registers each dependency property once for the type. Only ButtonId gets a change
        /// callback, and only StateId gets an explicit default (Clear). The rest fall back to the
        /// default for their type, such as false for the bool flags and null for the Brush and
        /// string.
        /// </summary>
        static GPButtonTooltip()
        {
            TooltipColorProperty = DependencyProperty.Register("TooltipColor", typeof(Brush), typeof(GPButtonTooltip));
            TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(GPButtonTooltip));
            IsTooltipSingularProperty = DependencyProperty.Register("IsTooltipSingular", typeof(bool), typeof(GPButtonTooltip));
            IsTooltipUpperProperty = DependencyProperty.Register("IsTooltipUpper", typeof(bool), typeof(GPButtonTooltip));
            IsTooltipMiddleProperty = DependencyProperty.Register("IsTooltipMiddle", typeof(bool), typeof(GPButtonTooltip));
            IsTooltipLowerProperty = DependencyProperty.Register("IsTooltipLower", typeof(bool), typeof(GPButtonTooltip));
            IsTooltipRightProperty = DependencyProperty.Register("IsTooltipRight", typeof(bool), typeof(GPButtonTooltip));

            // The callback keeps the wheel menu's ButtonId in step whenever this value changes,
            // including changes made later through the queued setter below.
            ButtonIdProperty = DependencyProperty.Register("ButtonId", typeof(TimelineEditor.Buttons), typeof(GPButtonTooltip), new PropertyMetadata(ButtonIdPropertyChanged));
            StateIdProperty = DependencyProperty.Register("StateId", typeof(TooltipStatesId), typeof(GPButtonTooltip), new PropertyMetadata(TooltipStatesId.Clear));
            StateProperty = DependencyProperty.Register("State", typeof(TooltipState), typeof(GPButtonTooltip));
        }
 
        public Brush TooltipColor
        {
            get
            {
                return (Brush)GetValue(TooltipColorProperty);
            }
            set
            {
                SetValue(TooltipColorProperty, value);
            }
        }

        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }

        public bool IsTooltipSingular
        {
            get
            {
                return (bool)GetValue(IsTooltipSingularProperty);
            }
            set
            {
                SetValue(IsTooltipSingularProperty, value);
            }
        }

        public bool IsTooltipUpper
        {
            get
            {
                return (bool)GetValue(IsTooltipUpperProperty);
            }
            set
            {
                SetValue(IsTooltipUpperProperty, value);
            }
        }

        public bool IsTooltipMiddle
        {
            get
            {
                return (bool)GetValue(IsTooltipMiddleProperty);
            }
            set
            {
                SetValue(IsTooltipMiddleProperty, value);
            }
        }

        public bool IsTooltipLower
        {
            get
            {
                return (bool)GetValue(IsTooltipLowerProperty);
            }
            set
            {
                SetValue(IsTooltipLowerProperty, value);
            }
        }

        public bool IsTooltipRight
        {
            get
            {
                return (bool)GetValue(IsTooltipRightProperty);
            }
            set
            {
                SetValue(IsTooltipRightProperty, value);
            }
        }

        public static DependencyProperty ButtonIdProperty;
        /// <summary>
        /// Reads and writes go through the element's Dispatcher at Background priority, so callers
        /// on other threads can use the property. The getter blocks until the queued read has run
        /// and returns the registered default if the invoke throws. The setter only queues the
        /// write and returns at once, so the new value, and the change callback that follows it,
        /// arrive later.
        /// </summary>
        public Buttons ButtonId
        {
            get
            {
                try { return (Buttons)Dispatcher.Invoke(DispatcherPriority.Background, new DispatcherOperationCallback((d) => GetValue(ButtonIdProperty)), ButtonIdProperty); }
                catch{ return (Buttons)ButtonIdProperty.DefaultMetadata.DefaultValue; }

            }
            set
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Background,
                   new SendOrPostCallback(delegate(Object d) { SetValue(ButtonIdProperty, value); }), value);
            }
        }

        /// <summary>
        /// Runs after each change of ButtonId; e.NewValue arrives as object and is cast back to
        /// Buttons before being handed to WheelMenu.
        /// </summary>
        private static void ButtonIdPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GPButtonTooltip myGPButtonTooltip = (GPButtonTooltip)d;
            myGPButtonTooltip.WheelMenu.ButtonId = (Buttons)e.NewValue;
        }

        public static DependencyProperty StateIdProperty;
        /// <summary>
        /// StateId is a plain wrapper with no dispatcher hop, unlike ButtonId and State, so it must
        /// be read and written on the thread that owns the element.
        /// </summary>
        public TooltipStatesId StateId
        {
            get
            {
                return (TooltipStatesId)GetValue(StateIdProperty);
            }
            set
            {
                SetValue(StateIdProperty, value);
            }
        }

        public static DependencyProperty StateProperty;
        /// <summary>
        /// Uses the same dispatcher pattern as ButtonId: a blocking Background-priority read that
        /// falls back to the registered default on failure, and a write that is only queued. No
        /// change callback is registered, so setting State updates no other element from this file.
        /// </summary>
        public TooltipState State
        {
            get
            {
                try { return (TooltipState)Dispatcher.Invoke(DispatcherPriority.Background, new DispatcherOperationCallback((d) => GetValue(StateProperty)), StateProperty); }
                catch{ return (TooltipState)StateProperty.DefaultMetadata.DefaultValue; }
            }
            set
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Background,
                   new SendOrPostCallback(delegate(Object d) { SetValue(StateProperty, value); }), value);
                
            }
        }

        /// <summary>
        /// Stores the entered tooltip in the application-wide properties under "HoveredTooltip"
        /// before any check, so that entry is replaced on every enter, even when the hit test below
        /// finds nothing.
        /// </summary>
        private void GPTooltip_MouseEnter(object sender, MouseEventArgs e)
        {
            var sndr = sender as GPButtonTooltip;
            Application.Current.Properties["HoveredTooltip"] = sndr;
            System.Windows.Point locationInTooltip = e.GetPosition(sndr); // This gets the position inside the parent element from the current mouse position
            System.Windows.Media.HitTestResult hitTestResult = System.Windows.Media.VisualTreeHelper.HitTest(sndr, locationInTooltip); // The HitTest function returns a value if the mouse position is inside the control
            // Only when the hit test finds a visual under the pointer: every tooltip in the main
            // window's dictionary has its adorner hidden, this one included, and then this one's
            // adorner is shown. That leaves this tooltip's wheel the only visible one among them.
            if (hitTestResult != null)
            {
                MainWindow MainWindowTemp = ((MainWindow)Application.Current.MainWindow);
                foreach (var GPButtonTooltip in MainWindowTemp.myGPControl.GPButtonTooltipsDictionary)
                {
                    GPButtonTooltip.Value.WheelMenuAdorner.IsAdornerVisible = false;
                }
                WheelMenuAdorner.IsAdornerVisible = true;
            }
        }

        /// <summary>
        /// Hides the wheel only when the pointer is outside both the tooltip's own visuals and the
        /// wheel menu.
        /// </summary>
        private void GPTooltip_MouseLeave(object sender, MouseEventArgs e)
        {
            var sndr = sender as GPButtonTooltip;
            System.Windows.Point locationInTooltip = e.GetPosition(sndr); // This gets the position inside the parent element from the current mouse position
            System.Windows.Media.HitTestResult hitTestResult = System.Windows.Media.VisualTreeHelper.HitTest(sndr, locationInTooltip); // The HitTest function returns a value if the mouse position is inside the control
            // The wheel lies in the adorner layer, outside the tooltip: it stays while the pointer is on it.
            if (hitTestResult == null && !sndr.WheelMenu.IsMouseOver)
            {
                sndr.WheelMenuAdorner.IsAdornerVisible = false;
            }
        }

        /// <summary>
        /// Lays out the tooltip once it has loaded. IsTooltipRight picks the right-hand or
        /// left-hand set of resources and margins. Then the first true flag, in the order Singular,
        /// Upper, Middle, Lower, picks the variant. If no flag is true, nothing here changes and
        /// the existing layout stands.
        /// </summary>
        private void myGPButtonTooltip_Loaded(object sender, RoutedEventArgs e)
        {
            if (IsTooltipRight)
            {
                if (IsTooltipSingular)
                {
                    // An empty tooltip text switches to the masked variant of the brush. For
                    // example, empty text here looks up
                    // "DefaultMaskGPRightBorderedTooltipBackground", while any other text looks up
                    // "GPRightBorderedTooltipBackground". The text is checked only at load time,
                    // so later text changes do not swap the brush.
                    string Mask = String.Empty;
                    if (myTooltipText.Text == String.Empty)
                    {
                        Mask = "DefaultMask";
                    }

                    // TryFindResource returns null for a missing key instead of throwing, and the
                    // as-cast also yields null for a resource that is not a DrawingBrush. In
                    // either case the background is left as it was.
                    DrawingBrush DrawingBrushResourceTool = TryFindResource(Mask + "GPRightBorderedTooltipBackground") as DrawingBrush;
                    if (DrawingBrushResourceTool != null)
                    {
                        mainContainer.Background = DrawingBrushResourceTool;
                    }

                    // On the right side the text is pinned to the right edge with a right margin
                    // of 46, mirroring the left margin of 46 used on the left side.
                    myTooltipText.HorizontalAlignment = HorizontalAlignment.Right;
                    myTooltipText.Margin = new Thickness(0, 18, 46, 0);

                    // The info panel is made transparent and the matching hovered background is
                    // made visible; Opacity values above 1 render as fully opaque.
                    WheelMenuElementInfo.Opacity = 0;
                    GPRightBorderedTooltipBackgroundHovered.Opacity = 100;

                    // Negative margins push the adorner past the tooltip's top-right corner, 31
                    // units up and 31 to the right, so the wheel overlaps that corner.
                    WheelMenuAdorner.HorizontalAlignment = HorizontalAlignment.Right;
                    WheelMenuAdorner.Margin = new Thickness(0, -31, -31, 0);

                    // The info text sits 86 from the right edge, 40 further in than the label's
                    // 46, and uses the same top offset of 18.
                    WheelMenuElementInfoText.Margin = new Thickness(0, 18, 86, 0);  //86 DEFAULT
                    WheelMenuElementInfoText.HorizontalAlignment = HorizontalAlignment.Right;
                }
                else if (IsTooltipUpper)
                {
                    string Mask = String.Empty;
                    if (myTooltipText.Text == String.Empty)
                    {
                        Mask = "DefaultMask";
                    }

                    DrawingBrush DrawingBrushResourceTool = TryFindResource(Mask + "GPUpperRightGroupedTooltipBackground") as DrawingBrush;
                    // Grouped variants also fix the container size, but only when the brush is
                    // found, so a missing resource leaves both background and size unchanged. The
                    // size is 247 by 41 for upper and lower rows and 247 by 33 for middle rows.
                    if (DrawingBrushResourceTool != null)
                    {
                        mainContainer.Background = DrawingBrushResourceTool;
                        mainContainer.Width = 247;
                        mainContainer.Height = 41;
                    }

                    myTooltipText.HorizontalAlignment = HorizontalAlignment.Right;
                    myTooltipText.Margin = new Thickness(0, 18, 46, 0);

                    // The info container height is set to match the container height chosen above,
                    // 41 here, even when the brush lookup failed and the container kept its old
                    // size.
                    WheelMenuElementInfoContainer.Height = 41;
                    WheelMenuElementInfo.Opacity = 0;
                    UpperRightGroupedTooltipBackgroundHovered.Opacity = 100;

                    WheelMenuAdorner.HorizontalAlignment = HorizontalAlignment.Right;
                    WheelMenuAdorner.Margin = new Thickness(0, -31, -31, 0);

                    WheelMenuElementInfoText.Margin = new Thickness(0, 18, 86, 0);  //86 DEFAULT
                    WheelMenuElementInfoText.HorizontalAlignment = HorizontalAlignment.Right;
                }
                else if (IsTooltipMiddle)
                {
                    string Mask = String.Empty;
                    if (myTooltipText.Text == String.Empty)
                    {
                        Mask = "DefaultMask";
                    }

                    DrawingBrush DrawingBrushResourceTool = TryFindResource(Mask + "GPMiddleRightGroupedTooltipBackground") as DrawingBrush;
                    if (DrawingBrushResourceTool != null)
                    {
                        mainContainer.Background = DrawingBrushResourceTool;
                        mainContainer.Width = 247;
                        mainContainer.Height = 33;
                    }

                    myTooltipText.HorizontalAlignment = HorizontalAlignment.Right;
                    // Middle and lower rows use a top offset of 10 instead of 18, for both the
                    // label and the info text.
                    myTooltipText.Margin = new Thickness(0, 10, 46, 0);

                    WheelMenuElementInfoContainer.Height = 33;
                    WheelMenuElementInfo.Opacity = 0;
                    MiddleRightGroupedTooltipBackgroundHovered.Opacity = 100;

                    WheelMenuAdorner.HorizontalAlignment = HorizontalAlignment.Right;
                    // Middle and lower rows lift the adorner higher, 38 units above the top edge
                    // instead of 31.
                    WheelMenuAdorner.Margin = new Thickness(0, -38, -31, 0);

                    WheelMenuElementInfoText.Margin = new Thickness(0, 10, 86, 0);  //86 DEFAULT
                    WheelMenuElementInfoText.HorizontalAlignment = HorizontalAlignment.Right;
                }
                else if (IsTooltipLower)
                {
                    string Mask = String.Empty;
                    if (myTooltipText.Text == String.Empty)
                    {
                        Mask = "DefaultMask";
                    }

                    DrawingBrush DrawingBrushResourceTool = TryFindResource(Mask + "GPBottomRightGroupedTooltipBackground") as DrawingBrush;
                    if (DrawingBrushResourceTool != null)
                    {
                        mainContainer.Background = DrawingBrushResourceTool;
                        mainContainer.Width = 247;
                        mainContainer.Height = 41;
                    }

                    myTooltipText.HorizontalAlignment = HorizontalAlignment.Right;
                    myTooltipText.Margin = new Thickness(0, 10, 46, 0);

                    WheelMenuElementInfoContainer.Height = 41;
                    WheelMenuElementInfo.Opacity = 0;
                    BottomRightGroupedTooltipBackgroundHovered.Opacity = 100;

                    WheelMenuAdorner.HorizontalAlignment = HorizontalAlignment.Right;
                    WheelMenuAdorner.Margin = new Thickness(0, -38, -31, 0);

                    WheelMenuElementInfoText.Margin = new Thickness(0, 10, 86, 0);  //86 DEFAULT
                    WheelMenuElementInfoText.HorizontalAlignment = HorizontalAlignment.Right;
                }
            }
            else
            {
                if (IsTooltipSingular)
                {
                }
                else if (IsTooltipUpper)
                {
                    string Mask = String.Empty;
                    if (myTooltipText.Text == String.Empty)
                    {
                        Mask = "DefaultMask";
                    }

                    DrawingBrush DrawingBrushResourceTool = TryFindResource(Mask + "GPUpperLeftGroupedTooltipBackground") as DrawingBrush;
                    if (DrawingBrushResourceTool != null)
                    {
                        mainContainer.Background = DrawingBrushResourceTool;
                        mainContainer.Width = 247;
                        mainContainer.Height = 41;
                    }

                    // Left-side variants set only the left margin and leave the text's
                    // HorizontalAlignment as it already is, unlike the right side, which sets it
                    // explicitly.
                    myTooltipText.Margin = new Thickness(46, 18, 0, 0); //46 DEFAULT

                    WheelMenuElementInfoContainer.Height = 41;
                    WheelMenuElementInfo.Opacity = 0;
                    UpperLeftGroupedTooltipBackgroundHovered.Opacity = 100;

                    WheelMenuAdorner.HorizontalAlignment = HorizontalAlignment.Left;
                    WheelMenuAdorner.Margin = new Thickness(-31, -31, 0, 0);

                    WheelMenuElementInfoText.Margin = new Thickness(86, 18, 0, 0);  //86 DEFAULT
                }
                else if (IsTooltipMiddle)
                {
                    string Mask = String.Empty;
                    if (myTooltipText.Text == String.Empty)
                    {
                        Mask = "DefaultMask";
                    }

                    DrawingBrush DrawingBrushResourceTool = TryFindResource(Mask + "GPMiddleLeftGroupedTooltipBackground") as DrawingBrush;
                    if (DrawingBrushResourceTool != null)
                    {
                        mainContainer.Background = DrawingBrushResourceTool;
                        mainContainer.Width = 247;
                        mainContainer.Height = 33;
                    }

                    myTooltipText.Margin = new Thickness(46, 10, 0, 0); //46 DEFAULT

                    WheelMenuElementInfoContainer.Height = 33;
                    WheelMenuElementInfo.Opacity = 0;
                    MiddleLeftGroupedTooltipBackgroundHovered.Opacity = 100;

                    WheelMenuAdorner.HorizontalAlignment = HorizontalAlignment.Left;
                    // The left middle row lifts the adorner by 37 rather than the 38 used for the
                    // other middle and lower rows.
                    WheelMenuAdorner.Margin = new Thickness(-31, -37, 0, 0);

                    WheelMenuElementInfoText.Margin = new Thickness(86, 10, 0, 0);  //86 DEFAULT
                }
                else if (IsTooltipLower)
                {
                    string Mask = String.Empty;
                    if (myTooltipText.Text == String.Empty)
                    {
                        Mask = "DefaultMask";
                    }

                    DrawingBrush DrawingBrushResourceTool = TryFindResource(Mask + "GPBottomLeftGroupedTooltipBackground") as DrawingBrush;
                    if (DrawingBrushResourceTool != null)
                    {
                        mainContainer.Background = DrawingBrushResourceTool;
                        mainContainer.Width = 247;
                        mainContainer.Height = 41;
                    }

                    myTooltipText.Margin = new Thickness(46, 10, 0, 0);

                    WheelMenuElementInfoContainer.Height = 41;
                    WheelMenuElementInfo.Opacity = 0;
                    BottomLeftGroupedTooltipBackgroundHovered.Opacity = 100;

                    WheelMenuAdorner.HorizontalAlignment = HorizontalAlignment.Left;
                    WheelMenuAdorner.Margin = new Thickness(-31, -38, 0, 0);

                    WheelMenuElementInfoText.Margin = new Thickness(86, 10, 0, 0);  //86 DEFAULT
                }
            }
        }

        /// <summary>
        /// Shows the wheel on every move without a hit test, so it reappears if it was hidden while
        /// the pointer stayed over the tooltip.
        /// </summary>
        void GPTooltip_MouseMove(Object sender, System.Windows.Input.MouseEventArgs e)
        {
            WheelMenuAdorner.IsAdornerVisible = true;
        }

        /// <summary>
        /// Leaving the wheel menu hides the adorner unconditionally, even when the pointer moves
        /// back onto the tooltip; the next MouseMove there shows it again.
        /// </summary>
        void WheelMenu_MouseLeave(Object sender, System.Windows.Input.MouseEventArgs e)
        {
            WheelMenuAdorner.IsAdornerVisible = false;
        }

        /// <summary>
        /// When the pointer leaves a path, the wheel is hidden only if the pointer has not moved
        /// onto the wheel menu itself, the same check GPTooltip_MouseLeave makes.
        /// </summary>
        void Path_MouseLeave(Object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (!WheelMenu.IsMouseOver)
                WheelMenuAdorner.IsAdornerVisible = false;
        }
    }
}
