/*
 * Image button control that exposes default and hover image paths for its XAML and raises its own
 * Click routed event. Click comes from mouse handlers wired in the constructor: a left press sets
 * _pressed, leaving the control clears it, and a left release while it is still set clears it and
 * raises Click once.
 */
using System.Windows;
using System.Windows.Controls;

namespace xrLauncher.Controls
{
    public partial class HoverButton
    {
        public string DefaultImagePath { get; set; }
        
        public string HoverImagePath { get; set; }

        /// <summary>
        /// True only between a left press on this control and the next release or mouse leave, so a
        /// press started elsewhere cannot produce a click.
        /// </summary>
        private bool _pressed;
        
        public event RoutedEventHandler Click
        {
            add => AddHandler(ClickEvent, value);
            remove => RemoveHandler(ClickEvent, value);
        }

        /// <summary>
        /// Bubble routing lets handlers on parent elements also receive the click.
        /// </summary>
        public static readonly RoutedEvent ClickEvent = EventManager
            .RegisterRoutedEvent("Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(HoverButton));

        private void RaiseClickEvent()
        {
            RoutedEventArgs newEvent = new RoutedEventArgs(ClickEvent);
            RaiseEvent(newEvent);
        }
        
        /// <summary>
        /// OnClick is the one place the mouse handlers go through to raise Click.
        /// </summary>
        private void OnClick() {
            RaiseClickEvent();
        }
        
        public HoverButton()
        {
            InitializeComponent();
            DataContext = this;
            // Fires on left-button release over the control after a press on it.
            PreviewMouseLeftButtonDown += (sender, args) => _pressed = true;
            MouseLeave += (sender, args) => _pressed = false;
            PreviewMouseLeftButtonUp += (sender, args) =>
            {
                if (_pressed)
                {
                    _pressed = false;
                    OnClick();
                }
            };
        }
    }
}
