/*
 * Tab header control that is its own binding source, exposing text and two image paths plus an
 * IsHighlighted dependency property that bindings, styles or triggers can set.
 */
using System.Windows;
using System.Windows.Controls;

namespace xrLauncher.Controls
{
    public partial class HighlightedTabItem
    {
        /// <summary>
        /// These are plain properties with no change notification, so a binding does not see later
        /// changes; set them before the control loads.
        /// </summary>
        public string Text { get; set; }
        
        public string DefaultImagePath { get; set; }
        
        public string HighlightedImagePath { get; set; }

        public static readonly DependencyProperty IsHighlightedProperty = DependencyProperty.Register(
            "IsHighlighted", typeof(bool), typeof(HighlightedTabItem), new PropertyMetadata(default(bool)));

        public bool IsHighlighted
        {
            get => (bool) GetValue(IsHighlightedProperty);
            set => SetValue(IsHighlightedProperty, value);
        }

        public HighlightedTabItem()
        {
            InitializeComponent();
            // Makes the control's own properties the binding source for its XAML.
            DataContext = this;
        }
    }
}
