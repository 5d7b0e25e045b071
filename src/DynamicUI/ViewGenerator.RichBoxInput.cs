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
            /// <summary>
            /// Up and Down always leave the field; Left and Right leave it only at a text edge so
            /// that the caret can still move inside the text.
            /// </summary>
            internal void MoveFocusOnArrowKey(object sender, KeyEventArgs e)
            {
                if (e.Key == Key.Up)
                {
                    e.Handled = true;
                    // Spatial navigation is tried first, and when nothing lies in that direction
                    // focus falls back to tab order, so the first and last fields still hand focus
                    // on.
                    if (!auw.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up)))
                    {
                        auw.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                    }
                }
                else if (e.Key == Key.Down)
                {
                    e.Handled = true;
                    if (!auw.MoveFocus(new TraversalRequest(FocusNavigationDirection.Down)))
                    {
                        auw.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    }
                }
                else if (e.Key == Key.Left)
                {
                    // When all text is selected, the caret is at the start, or the field is empty,
                    // Left leaves the field instead of moving the caret.
                    if (auw.SelectionLength == auw.Text.Length || auw.CaretIndex == 0 || string.IsNullOrEmpty(auw.Text))
                    {
                        e.Handled = true;
                        if (!auw.MoveFocus(new TraversalRequest(FocusNavigationDirection.Left)))
                        {
                            auw.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                        }
                    }
                }
                else if (e.Key == Key.Right)
                {
                    // Right leaves the field once the caret is at or past the end of the text, or
                    // when all of it is selected.
                    if (auw.SelectionLength == auw.Text.Length || auw.CaretIndex >= auw.Text.Length || string.IsNullOrEmpty(auw.Text))
                    {
                        e.Handled = true;
                        if (!auw.MoveFocus(new TraversalRequest(FocusNavigationDirection.Right)))
                        {
                            auw.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                        }
                    }
                }
            }

            internal void ScheduleSuppressionReset(object sender, RoutedEventArgs e)
            {
                // Suppression is cleared at Loaded priority so text changes queued before it, such
                // as from loading, still skip the invalid marking. The delegate is cached to avoid
                // allocating one per call.
                auw.Dispatcher.BeginInvoke(auz ?? (auz = new Action(ResetSuppression)), DispatcherPriority.Loaded);
            }

            internal void ResetSuppression()
            {
                aux = false;
            }

            internal void OnTextChanged(object sender, TextChangedEventArgs e)
            {
                if (auy != null)
                {
                    auy.Visibility = string.IsNullOrEmpty(auw.Text) ? Visibility.Visible : Visibility.Collapsed;
                }
                // Only edits made while this field has keyboard focus mark it invalid. The flag is
                // set once, so repeated keystrokes do not reapply the theme state.
                if (!aux && (auw.IsKeyboardFocused || auw.IsKeyboardFocusWithin))
                {
                    if (auv.Valid)
                    {
                        auv.Valid = false;
                        AppTheme.SetIsInvalid(auw, true);
                    }
                }
            }

            internal void NotifyPinChanged(object sender, RoutedEventArgs e)
            {
                auu.actionListener?.OnRichBoxPinChanged(auv);
            }
        }

        private delegate bool EnumWindowsProc(nint hWnd, nint lParam);
    }
}
