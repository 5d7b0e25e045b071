/*
 * Event handlers for a rich-box text input. Arrow keys move focus out of the text box at the
 * text's edges. Text changes toggle the placeholder and mark the rich box invalid while the user
 * types. A suppression flag is cleared once loading settles, and pin changes are forwarded to the
 * generator's action listener.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Galdemex.Windows.DynamicUI
{
    public partial class ViewGenerator
    {
        private sealed partial class RichBoxInputBinding
        {
            internal void MoveFocusOnArrowKey(object sender, KeyEventArgs e)
            {
                if (e.Key == Key.Up)
                {
                    // Handling the key first stops the text box from also acting on it. If nothing
                    // lies above, focus falls back to the previous element in tab order.
                    e.Handled = true;
                    if (!textBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up)))
                    {
                        textBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                    }
                }
                else if (e.Key == Key.Down)
                {
                    e.Handled = true;
                    if (!textBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Down)))
                    {
                        textBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    }
                }
                else if (e.Key == Key.Left)
                {
                    // Left leaves the box only when all text is selected, the caret is at the
                    // start, or the box is empty. Otherwise it just moves the caret within the
                    // text.
                    if (textBox.SelectionLength == textBox.Text.Length || textBox.CaretIndex == 0 || string.IsNullOrEmpty(textBox.Text))
                    {
                        e.Handled = true;
                        if (!textBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Left)))
                        {
                            textBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                        }
                    }
                }
                else if (e.Key == Key.Right)
                {
                    // Right mirrors Left: it leaves only at the end of the text, on a full
                    // selection, or when empty.
                    if (textBox.SelectionLength == textBox.Text.Length || textBox.CaretIndex >= textBox.Text.Length || string.IsNullOrEmpty(textBox.Text))
                    {
                        e.Handled = true;
                        if (!textBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Right)))
                        {
                            textBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                        }
                    }
                }
            }

            internal void ScheduleSuppressionReset(object sender, RoutedEventArgs e)
            {
                // The Action is created once and cached in resetAction. Loaded priority delays the
                // reset until queued layout work has run, so text set during loading is not
                // flagged.
                textBox.Dispatcher.BeginInvoke(resetAction ?? (resetAction = new Action(ResetSuppression)), DispatcherPriority.Loaded);
            }

            internal void ResetSuppression()
            {
                suppressInvalid = false;
            }

            internal void OnTextChanged(object sender, TextChangedEventArgs e)
            {
                if (placeholder != null)
                {
                    placeholder.Visibility = string.IsNullOrEmpty(textBox.Text) ? Visibility.Visible : Visibility.Collapsed;
                }
                // Only focused, unsuppressed edits count as user input. Text set from code leaves
                // validity untouched.
                if (!suppressInvalid && (textBox.IsKeyboardFocused || textBox.IsKeyboardFocusWithin))
                {
                    // Acting only on the valid-to-invalid transition avoids calling SetIsInvalid
                    // on every keystroke.
                    if (richBox.Valid)
                    {
                        richBox.Valid = false;
                        AppTheme.SetIsInvalid(textBox, true);
                    }
                }
            }

            internal void NotifyPinChanged(object sender, RoutedEventArgs e)
            {
                generator.actionListener?.OnRichBoxPinChanged(richBox);
            }
        }

        /// <summary>
        /// Callback shape taking a window handle and a caller value, returning a bool.
        /// </summary>
        private delegate bool EnumWindowsProc(nint hWnd, nint lParam);
    }
}
