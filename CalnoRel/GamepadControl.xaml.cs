/*
 * Keeps per-page tooltip states for gamepad buttons in a WPF control. InitializePageList builds
 * one GPPage per enabled page, each colored from the main window's page selector. SetTooltipsState
 * then gives every tooltip in GPButtonTooltipsDictionary the state for its button on the chosen
 * page and raises the state and long-text change events. InitializePageList must run first, since
 * SetTooltipsState indexes GPPageList directly.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using TimelineEditor;

namespace CalnoRel
{
    public partial class GamepadControl : UserControl
    {
        public List<TooltipState> TooltipStates;
        public List<GPPage> GPPageList;
        public Dictionary<Buttons, GPButtonTooltip> GPButtonTooltipsDictionary;
        public byte[] RecordedVkmStream;


        public GamepadControl()
        {
            InitializeComponent();
            // The dictionary starts empty, so SetTooltipsState does nothing until tooltips are
            // added to it.
            if (GPButtonTooltipsDictionary == null) GPButtonTooltipsDictionary = new Dictionary<Buttons, GPButtonTooltip>();
        }

        public void InitializePageList(int NumPagesEnabled)
        {
            MainWindow theMainWindow = System.Windows.Application.Current.MainWindow as MainWindow;
            // The list is built only when the main window and its page selector exist; otherwise
            // GPPageList keeps its previous value, which may be null.
            if (theMainWindow != null)
                if (theMainWindow.myPageSelector != null)
                {
                    GPPageList = new List<GPPage>(NumPagesEnabled);
                    for (int i = 0; i < NumPagesEnabled; i++)
                    {
                        BrushConverter converter = new BrushConverter();
                        // Page i takes the color string at index i of PageColors, so with
                        // NumPagesEnabled of 3 entries 0 to 2 must exist.
                        GPPageList.Add(new GPPage((Brush)converter.ConvertFromString(theMainWindow.myPageSelector.PageColors[i])));
                    }
                }
        }

        public static DependencyProperty gamepadImageNameProperty = DependencyProperty.Register("gamepadImageName", typeof(string), typeof(GamepadControl));
        public string gamepadImageName
        {
            get { return (string)GetValue(gamepadImageNameProperty); }
            set { SetValue(gamepadImageNameProperty, value); }
        }

        private void S1ButtonTooltip_1_WheelButtonMouseEnter(object sender, RoutedEventArgs e)
        {

        }

        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {

        }

        public void InitializeTooltipsState()
        {
            // Page 0 is the first page, so GPPageList must hold at least one page.
            SetTooltipsState(0);
        }

        public void SetTooltipsState(int nPageNumber)
        {
            TooltipStatesId OldStateId = TooltipStatesId.Clear;
            foreach (GPButtonTooltip gpbutton in GPButtonTooltipsDictionary.Values)
            {
                // The old id is read before replacement so the event reports the transition; a
                // button with no state yet counts as Clear.
                OldStateId = gpbutton.State != null ? gpbutton.State.StateId : TooltipStatesId.Clear;
                gpbutton.State = GPPageList[nPageNumber].PageStates[gpbutton.ButtonId];
                // The page's state object is stamped with the button id so event handlers can tell
                // which button it belongs to.
                gpbutton.State.ButtonId = gpbutton.ButtonId;
                TooltipState.CallStateIDChangedEvent(gpbutton.State, OldStateId, gpbutton.State.StateId);
                TooltipState.CallLongTextPropertyChangedEvent(gpbutton.State, gpbutton.State.LongText);
            }
        }
    }
}
