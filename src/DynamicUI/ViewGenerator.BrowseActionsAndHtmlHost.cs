/*
 * Handles input for a generated browse view's filter row and action buttons, and holds the state
 * of an embedded WebBrowser. The filter row builds a three-entry parameter dictionary from the
 * selected column, operator and text, and passes it to the generator's action listener. Action
 * buttons send the selected indexes and keys to the same listener under their own action name.
 * Arrow keys on an action button move focus among enabled buttons, grid rows, the search box and
 * whatever lies outside the container. The HTML host state keeps references and handlers for the
 * browser, and can set its zoom through a private COM field and ExecWB.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Threading;

namespace Galdemex.Windows.DynamicUI
{
    public partial class ViewGenerator
    {
        private sealed partial class FilterRowState
        {
            internal void SendSearch(string text)
            {
                // An index outside browse.SearchColumns, including -1 when nothing is selected,
                // falls back to search type 1 rather than throwing.
                int searchType = browse.SearchColumns.Count > columnCombo.SelectedIndex && columnCombo.SelectedIndex >= 0 ? browse.SearchColumns[columnCombo.SelectedIndex].Item1 : 1;
                // Uses the operator item's Tag. The fallback applies when nothing is selected,
                // when the selected item is not a ComboBoxItem, or when its Tag is not a string.
                string searchMode = (operatorCombo.SelectedItem as ComboBoxItem)?.Tag as string ?? a.dq.bon();
                var parameters = new Dictionary<string, string>
                {
                    { a.dq.byj(), searchType.ToString() },
                    { a.dq.byk(), searchMode },
                    { a.dq.byl(), text }
                };
                // When actionListener is null the search is dropped silently; no handler means
                // nothing is sent.
                browse.Generator.actionListener?.OnBrowseAction(browse.Model, a.dq.bym(), parameters);
            }

            internal void OnSearchTextChanged(object sender, TextChangedEventArgs e)
            {
                // The filter button is shown only while the box holds text, so it disappears as
                // soon as the box is emptied.
                filterButton.Visibility = string.IsNullOrEmpty(filterBox.Text) ? Visibility.Collapsed : Visibility.Visible;
            }

            internal void OnClearClick(object sender, RoutedEventArgs e)
            {
                // The box is cleared before the search is sent, so the listener gets the cleared
                // value. Focus returns to the box afterwards.
                filterBox.Text = a.dq.bac();
                SendSearch(a.dq.bac());
                filterBox.Focus();
            }
        }

        /// <summary>
        /// Binds one action tuple and its button to the owning BrowseState, so the click and key
        /// handlers know which action and which button they serve. Only Item2, the action name
        /// passed to the listener, is read here.
        /// </summary>
        private sealed class ActionButtonContext
        {
            public (string, string, bool, bool) action;
            public System.Windows.Controls.Button actionButton;
            public BrowseState owner;

            internal void OnActionButtonClick(object sender, RoutedEventArgs e)
            {
                string value = owner.GetSelectedIndexes();
                string text = owner.GetSelectedKeys();
                // Keys fall back to indexes when GetSelectedKeys returns null or empty, so the
                // second entry is empty only if the indexes are empty too.
                if (string.IsNullOrEmpty(text))
                {
                    text = value;
                }

                var parameters = new Dictionary<string, string>
                {
                    { a.dq.byf(), value },
                    { a.dq.byg(), text }
                };
                owner.Generator.actionListener?.OnBrowseAction(owner.Model, action.Item2, parameters);
            }

            internal void OnActionButtonKeyDown(object sender, KeyEventArgs e)
            {
                // Up tries, in order: the last selectable item, then SearchText with its text
                // selected, then MoveFocusBeforeContainer; each step returns so only one target
                // gets focus.
                if (e.Key == Key.Up)
                {
                    // The event is marked handled before any target is tried. Up therefore never
                    // reaches default handling, and MoveFocusBeforeContainer is the last resort.
                    e.Handled = true;
                    if (owner.Model.EnableSelecting && owner.ResultGrid.Items.Count > 0)
                    {
                        // With 5 items, this focuses row index 4, the last row.
                        owner.FocusRow(owner.ResultGrid.Items.Count - 1);
                        return;
                    }

                    if (owner.SearchText != null)
                    {
                        owner.SearchText.Focus();
                        owner.SearchText.SelectAll();
                        return;
                    }

                    owner.MoveFocusBeforeContainer(actionButton);
                    return;
                }

                // Down is always marked handled, so the default focus move never runs after
                // MoveFocusAfterContainer.
                if (e.Key == Key.Down)
                {
                    e.Handled = true;
                    owner.MoveFocusAfterContainer(actionButton);
                    return;
                }

                // Left marks the event handled only when it finds an enabled button. With buttons
                // [A disabled, B, C], Left from C focuses B, but Left from B skips A and leaves
                // the key unhandled.
                if (e.Key == Key.Left)
                {
                    // IndexOf returns -1 for a button not in ActionButtons, so Left does nothing
                    // and Right starts from the first button.
                    for (int i = owner.ActionButtons.IndexOf(actionButton) - 1; i >= 0; i--)
                    {
                        if (owner.ActionButtons[i].IsEnabled)
                        {
                            owner.ActionButtons[i].Focus();
                            e.Handled = true;
                            return;
                        }
                    }
                    return;
                }

                // Right likewise skips disabled buttons. From the last button, or when no enabled
                // button follows, the event stays unhandled.
                if (e.Key == Key.Right)
                {
                    for (int i = owner.ActionButtons.IndexOf(actionButton) + 1; i < owner.ActionButtons.Count; i++)
                    {
                        if (owner.ActionButtons[i].IsEnabled)
                        {
                            owner.ActionButtons[i].Focus();
                            e.Handled = true;
                            return;
                        }
                    }
                }
            }
        }

        private sealed partial class HtmlHostState
        {
            /// <summary>
            /// May be null. GetUiScale then falls back to the global ScaleManager scale.
            /// </summary>
            public IThemeContext themeContext;
            public WebBrowser browser;
            public HtmlControl htmlControl;
            public Border host;
            public Window parentWindow;
            public ScrollChangedEventHandler scrollChangedHandler;
            public HashSet<ScrollViewer> hookedScrollers;
            public DispatcherTimer settleTimer;
            public DispatcherTimer revealTimer;
            public Color backgroundColor;
            public string backgroundColorText;
            public bool skipPrimaryElement;
            public Action<double> scaleChangedHandler;
            public SizeChangedEventHandler sizeChangedHandler;
            public EventHandler locationChangedHandler;
            public SizeChangedEventHandler cachedSizeChangedHandler;
            public EventHandler cachedLocationChangedHandler;

            internal double GetUiScale()
            {
                return themeContext?.UiScale ?? ScaleManager.CurrentScale;
            }

            internal nint GetInternalBrowserHwnd()
            {
                // Any exception while reading Handle, including one caused by a null browser,
                // yields IntPtr.Zero, so callers must treat zero as "no window".
                try
                {
                    return browser.Handle;
                }
                catch
                {
                    return IntPtr.Zero;
                }
            }

            internal void OnHtmlNavigated(object sender, NavigationEventArgs e)
            {
                // Runs after each completed navigation, so script-error suppression applies to
                // every page loaded.
                SuppressScriptErrors(browser);
            }

            internal void TrySetWebBrowserZoom(double zoomLevel)
            {
                try
                {
                    // Reads WebBrowser's private COM field by reflection. If the field is not
                    // found, the method does nothing.
                    FieldInfo webBrowserField = typeof(WebBrowser).GetField("_axIWebBrowser2", BindingFlags.NonPublic | BindingFlags.Instance);
                    if (webBrowserField != null)
                    {
                        // The dynamic binding resolves ExecWB at run time. A binder or COM failure
                        // is absorbed by the catch below.
                        dynamic webBrowser = webBrowserField.GetValue(browser);
                        if (webBrowser != null)
                        {
                            // OLECMDID_OPTICAL_ZOOM = 63
                            // OLECMDEXECOPT_DONTPROMPTUSER = 2
                            int zoomValue = (int)Math.Round(zoomLevel * 100); // Convert zoom factor to percentage
                            // For example, 1.25 gives 125, 0.04 gives 4 and is raised to 10, and
                            // 12 gives 1200 and is lowered to 1000.
                            zoomValue = Math.Clamp(zoomValue, 10, 1000); // Clamp between 10% and 1000%

                            // The last argument, IntPtr.Zero, is the output slot of ExecWB. No
                            // result is read back.
                            webBrowser.ExecWB(63, 2, zoomValue, IntPtr.Zero);
                        }
                    }
                }
                catch
                {
                    // Silently fail if zoom fails
                }
            }
        }
    }
}
