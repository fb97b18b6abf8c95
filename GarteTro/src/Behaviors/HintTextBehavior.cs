/*
 * Turns an empty TextBox into one that shows placeholder text. While the box is empty and
 * unfocused, the hint is written into Text itself, in italics and in the hint brush, and focusing
 * the box clears it again. Nothing happens until the box first raises Loaded. At that point its
 * own Foreground is captured and the focus and text handlers are hooked up, so ShowHint and
 * HideHint swap between hint and normal styling. Because the hint lives in Text, any binding or
 * reader of Text sees the hint string while it is shown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Windows.Media;

namespace GarteTro.Behaviors
{
    public class HintTextBehavior : Behavior<TextBox>
    {
        /// <summary>
        /// Default for HintTextColor, used unless the XAML sets another brush.
        /// </summary>
        public static readonly Brush DEFAULT_HINT_TEXT_COLOR = Brushes.LightGray;

        public static readonly DependencyProperty HintTextProperty = DependencyProperty.Register("HintText", typeof(String), typeof(HintTextBehavior), new FrameworkPropertyMetadata("Hint"));
        public String HintText
        {
            get { return (String)GetValue(HintTextProperty); }
            set { SetValue(HintTextProperty, value); }
        }

        public static readonly DependencyProperty HintTextColorProperty = DependencyProperty.Register("HintTextColor", typeof(Brush), typeof(HintTextBehavior), new FrameworkPropertyMetadata(DEFAULT_HINT_TEXT_COLOR));
        public Brush HintTextColor
        {
            get { return (Brush)GetValue(HintTextColorProperty); }
            set { SetValue(HintTextColorProperty, value); }
        }

        /// <summary>
        /// Tracks whether the hint is in the box; ShowHint and HideHint set it, and it is true from
        /// construction, before the hint is first shown.
        /// </summary>
        public bool IsActive = true;

        /// <summary>
        /// Captured on the first Loaded and restored by HideHint; while the hint shows, the box's
        /// Foreground holds the hint brush instead.
        /// </summary>
        private Brush OriginalForegroundColor;

        private void ShowHint()
        {
            AssociatedObject.Text = HintText;
            AssociatedObject.FontStyle = FontStyles.Italic;
            AssociatedObject.Foreground = HintTextColor;
            this.IsActive = true;
        }

        private void HideHint()
        {
            AssociatedObject.Text = String.Empty;
            AssociatedObject.FontStyle = FontStyles.Normal;
            AssociatedObject.Foreground = this.OriginalForegroundColor;
            this.IsActive = false;
        }

        private void AssociatedObject_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            // Text equal to HintText is taken to be the hint, so a real value that happens to
            // match the hint is also cleared on focus.
            if (String.IsNullOrWhiteSpace(AssociatedObject.Text) || AssociatedObject.Text.Equals(HintText))
            {
                HideHint();
            }
        }

        private void AssociatedObject_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            if (String.IsNullOrWhiteSpace(AssociatedObject.Text))
            {
                ShowHint();
            }
        }

        private void AssociatedObject_TextChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            // Ignored while focused, so emptying the box by typing leaves it empty rather than
            // putting the hint under the caret; a clear made while unfocused, such as from code,
            // brings the hint back.
            if (AssociatedObject.IsFocused) { return; }
            if (String.IsNullOrWhiteSpace(AssociatedObject.Text))
            {
                ShowHint();
            }
        }


        protected override void OnAttached()
        {
            base.OnAttached();
            this.AssociatedObject.Loaded += new RoutedEventHandler(OnAssociatedObjectLoaded);
        }

        void OnAssociatedObjectLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Runs on the first load only: loaded again, as after a tab switch, the box would
            // give the hint's colour as its own and get every handler twice.
            this.AssociatedObject.Loaded -= new RoutedEventHandler(OnAssociatedObjectLoaded);
            this.OriginalForegroundColor = AssociatedObject.Foreground;
            if (!AssociatedObject.IsFocused)
            {
                ShowHint();
            }
            AssociatedObject.GotFocus += new RoutedEventHandler(AssociatedObject_GotFocus);
            AssociatedObject.LostFocus += new RoutedEventHandler(AssociatedObject_LostFocus);
            AssociatedObject.TextChanged += new System.Windows.Controls.TextChangedEventHandler(AssociatedObject_TextChanged);
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.AssociatedObject.Loaded -= new RoutedEventHandler(OnAssociatedObjectLoaded);
            AssociatedObject.GotFocus -= new RoutedEventHandler(AssociatedObject_GotFocus);
            AssociatedObject.LostFocus -= new RoutedEventHandler(AssociatedObject_LostFocus);
            AssociatedObject.TextChanged -= new System.Windows.Controls.TextChangedEventHandler(AssociatedObject_TextChanged);
        }

    }
}
