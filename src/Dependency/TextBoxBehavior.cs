/*
 * Provides two attached boolean properties that move a TextBox caret when focus changes.
 * HomeOnLostFocus sets the selection start back to the first character when focus leaves.
 * EndOnGotFocus places the caret after the last character and scrolls it into view when focus
 * arrives. Setting a property to true subscribes the matching handler and setting it false
 * unsubscribes it, while exceptions inside the handlers are logged at info level and swallowed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NorvoNia.Logging;

namespace NorvoNia.Dependency
{
    public static class TextBoxBehavior
    {


        /// <summary>
        /// Defaults to false, so no handler is attached until the property is set to true.
        /// </summary>
        public static readonly DependencyProperty HomeOnLostFocusProperty =
            DependencyProperty.RegisterAttached(
                "HomeOnLostFocus",
                typeof(bool),
                typeof(TextBoxBehavior),
                new UIPropertyMetadata(false, OnHomeOnLostFocusChanged)
            );

        public static readonly DependencyProperty EndOnGotFocusProperty =
            DependencyProperty.RegisterAttached(
                "EndOnGotFocus",
                typeof(bool),
                typeof(TextBoxBehavior),
                new UIPropertyMetadata(false, OnEndOnGotFocusChanged)
            );


        public static bool GetHomeOnLostFocus(DependencyObject obj)
        {
            return (bool)obj.GetValue(HomeOnLostFocusProperty);
        }

        public static void SetHomeOnLostFocus(DependencyObject obj, bool value)
        {
            obj.SetValue(HomeOnLostFocusProperty, value);
        }

        public static bool GetEndOnGotFocus(DependencyObject obj)
        {
            return (bool)obj.GetValue(EndOnGotFocusProperty);
        }

        public static void SetEndOnGotFocus(DependencyObject obj, bool value)
        {
            obj.SetValue(EndOnGotFocusProperty, value);
        }


        /// <summary>
        /// Non-TextBox targets and unchanged values are ignored. Only a false-to-true change adds
        /// the handler and only true-to-false removes it, so this property gives each TextBox at
        /// most one LostFocus subscription.
        /// </summary>
        public static void OnHomeOnLostFocusChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            var oldValue = (Boolean)e.OldValue;
            var newValue = (Boolean)e.NewValue;

            var tb = d as TextBox;
            if (tb == null)
            {
                return;
            }

            if (oldValue == newValue)
            {
                return;
            }

            if (newValue)
            {
                tb.LostFocus += TextBox_LostFocus;
            }
            else
            {
                tb.LostFocus -= TextBox_LostFocus;
            }
        }

        /// <summary>
        /// Follows the same rules as OnHomeOnLostFocusChanged, applied to GotFocus.
        /// </summary>
        public static void OnEndOnGotFocusChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            var oldValue = (Boolean)e.OldValue;
            var newValue = (Boolean)e.NewValue;

            var tb = d as TextBox;
            if (tb == null)
            {
                return;
            }

            if (oldValue == newValue)
            {
                return;
            }

            if (newValue)
            {
                tb.GotFocus += TextBox_GotFocus;
            }
            else
            {
                tb.GotFocus -= TextBox_GotFocus;
            }
        }

        private static void TextBox_LostFocus(
            object sender,
            RoutedEventArgs e)
        {
            // Moves the caret back to the first character when focus leaves; any exception is
            // logged rather than rethrown.
            try
            {
                (sender as TextBox).SelectionStart = 0;
            }
            catch
            {
                ZenDebugger.Log(ZenDebugger.ZenDebugLevel.INFO, "info", "Could nto set selection stat.");
            }
        }

        private static void TextBox_GotFocus(
            object sender,
            RoutedEventArgs e)
        {
            try
            {
                var txt = (sender as TextBox);

                // The caret goes after the last character, e.g. "abc" gives CaretIndex 3. The
                // right edge of that character position is then used as the horizontal offset, so
                // the end of the text is visible.
                txt.CaretIndex = txt.Text.Length;
                txt.ScrollToHorizontalOffset(txt.GetRectFromCharacterIndex(txt.CaretIndex).Right);
            }
            catch 
            {
                ZenDebugger.Log(ZenDebugger.ZenDebugLevel.INFO, "info", "Could nto set selection stat.");
            }
        }
    }
}
