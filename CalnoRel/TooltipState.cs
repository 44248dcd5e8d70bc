/*
 * Holds the state of one controller page button as dependency properties, so it can be bound and
 * styled. StateId and LongText have property-changed callbacks that forward their values to plain
 * CLR events, which subscribers can use without bindings. The other properties change without
 * notifying anyone. The enum lists the kinds of assignment a button can hold.
 */
using System;
using System.Windows;
using System.Windows.Media;
using TimelineEditor;

namespace CalnoRel
{
    /// <summary>
    /// Clear is the StateId default in the metadata, so a new TooltipState counts as Clear until
    /// StateId is set.
    /// </summary>
    public enum TooltipStatesId
    {
        Clear,
        MacroAssigned,
        MacroRecording,
        RecordedMacroPlayback,
        ButtonReassignment,
        ToggleMacro,
        PageLeft,
        PageRight,
        EditMacro
    }

    /// <summary>
    /// What one page button does. A tooltip shows the state it holds: its Text and colour are bound
    /// to LongText and Color, and StateIdChanged and LongTextChanged tell the page to redraw.
    /// </summary>
    public class TooltipState : DependencyObject
    {
        /// <summary>
        /// The callback fires only when the effective value changes, so assigning the current
        /// StateId again raises no StateIdChanged.
        /// </summary>
        public static readonly DependencyProperty StateIdProperty = DependencyProperty.Register("StateId",
            typeof(TooltipStatesId), typeof(TooltipState), new PropertyMetadata(TooltipStatesId.Clear, StateIdPropertyChanged));
        /// <summary>
        /// Registered without metadata, so ButtonId defaults to (Buttons)0 and has no change
        /// callback.
        /// </summary>
        public static readonly DependencyProperty ButtonIdProperty = DependencyProperty.Register("ButtonId",
            typeof(Buttons), typeof(TooltipState));
        /// <summary>
        /// ActionButtonId and LedId start as Buttons.None, unlike ButtonId.
        /// </summary>
        public static readonly DependencyProperty ActionButtonIdProperty = DependencyProperty.Register("ActionButtonId",
            typeof(Buttons), typeof(TooltipState), new PropertyMetadata(Buttons.None));
        public static readonly DependencyProperty LedIdProperty = DependencyProperty.Register("LedId",
            typeof(Buttons), typeof(TooltipState), new PropertyMetadata(Buttons.None));
        /// <summary>
        /// LongTextChanged fires only on a real change and carries only the new text.
        /// </summary>
        public static readonly DependencyProperty LongTextProperty = DependencyProperty.Register("LongText",
            typeof(string), typeof(TooltipState), new PropertyMetadata("", LongTextPropertyChanged));
        /// <summary>
        /// Color has no default in its metadata, so it is null until it is set.
        /// </summary>
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color",
            typeof(Brush), typeof(TooltipState));
        /// <summary>
        /// Library-relative offset of the assigned macro; uint.MaxValue means no library slot.
        /// </summary>
        public static readonly DependencyProperty VkmOffsetProperty = DependencyProperty.Register("VkmOffset",
            typeof(uint), typeof(TooltipState), new PropertyMetadata(uint.MaxValue));

        public TooltipStatesId StateId
        {
            get { return (TooltipStatesId)GetValue(StateIdProperty); }
            set { SetValue(StateIdProperty, value); }
        }

        public Buttons ButtonId
        {
            get { return (Buttons)GetValue(ButtonIdProperty); }
            set { SetValue(ButtonIdProperty, value); }
        }

        public Buttons ActionButtonId
        {
            get { return (Buttons)GetValue(ActionButtonIdProperty); }
            set { SetValue(ActionButtonIdProperty, value); }
        }

        public Buttons LedId
        {
            get { return (Buttons)GetValue(LedIdProperty); }
            set { SetValue(LedIdProperty, value); }
        }

        public string LongText
        {
            get { return (string)GetValue(LongTextProperty); }
            set { SetValue(LongTextProperty, value); }
        }

        public Brush Color
        {
            get { return (Brush)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public uint VkmOffset
        {
            get { return (uint)GetValue(VkmOffsetProperty); }
            set { SetValue(VkmOffsetProperty, value); }
        }

        /// <summary>
        /// Payload of StateIdChanged. It carries both values, so a handler can compare the state
        /// being left with the one being entered.
        /// </summary>
        public class StateIdEventArgs : EventArgs
        {
            public readonly TooltipStatesId OldId;
            public readonly TooltipStatesId NewId;

            public StateIdEventArgs(TooltipStatesId oldId, TooltipStatesId newId)
            {
                this.OldId = oldId;
                this.NewId = newId;
            }
        }

        /// <summary>
        /// Payload of LongTextChanged; only the new text is passed.
        /// </summary>
        public class LongTextEventArgs : EventArgs
        {
            public readonly string LongText;

            public LongTextEventArgs(string longText)
            {
                this.LongText = longText;
            }
        }

        public delegate void StateIdChangedHandler(Object sender, StateIdEventArgs e);
        public event StateIdChangedHandler StateIdChanged;

        public delegate void LongTextChangedHandler(Object sender, LongTextEventArgs e);
        public event LongTextChangedHandler LongTextChanged;

        /// <summary>
        /// WPF calls this after any change of StateId, including changes from bindings or
        /// ClearValue, not only the setter. The cast holds because the property is registered on
        /// TooltipState.
        /// </summary>
        private static void StateIdPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CallStateIDChangedEvent((TooltipState)d, (TooltipStatesId)e.OldValue, (TooltipStatesId)e.NewValue);
        }

        private static void LongTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CallLongTextPropertyChangedEvent((TooltipState)d, (string)e.NewValue);
        }

        /// <summary>
        /// Public, so outside code can raise StateIdChanged with ids of its choosing without
        /// changing StateId. With no subscribers it does nothing.
        /// </summary>
        public static void CallStateIDChangedEvent(TooltipState state, TooltipStatesId oldId, TooltipStatesId newId)
        {
            if (state.StateIdChanged != null)
            {
                state.StateIdChanged(state, new StateIdEventArgs(oldId, newId));
            }
        }

        /// <summary>
        /// Works the same way for LongTextChanged: any caller can raise it with any text, and
        /// nothing happens without subscribers.
        /// </summary>
        public static void CallLongTextPropertyChangedEvent(TooltipState state, string longText)
        {
            if (state.LongTextChanged != null)
            {
                state.LongTextChanged(state, new LongTextEventArgs(longText));
            }
        }
    }
}
