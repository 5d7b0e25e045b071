/*
 * Handles mouse, keyboard and focus behaviour and row styling for a paged browse grid, and for the
 * column and operator filter row above it. BrowseState keeps the selection as grid item indexes in
 * SelectedRows and FocusedRow and blocks the DataGrid's own selection and sorting. Its handlers
 * change that state and then call UpdateSelectButton and RefreshRowStyles, which repaints each row
 * through ApplyRowStyle. Select, delete, cancel, paging and sort requests are not handled here;
 * they go to Generator.actionListener.OnBrowseAction with string parameters built by
 * GetSelectedKeys and GetSelectedIndexes. Arrow keys move focus between the search box, the
 * combos, the grid rows and the page buttons, and leave the container when nothing inside fits.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Text.Json;

namespace Galdemex.Windows.DynamicUI
{
    public partial class ViewGenerator
    {
        private sealed partial class BrowseState
        {
            /// <summary>
            /// Finds where Down or Right lands after the grid or search box. It tries the first
            /// page button that StaticHandlers.Instance.IsButtonEnabled accepts, then
            /// PreviousPageButton if it is enabled, then NextPageButton if it is enabled. It
            /// returns null when none qualifies, and callers then fall back to
            /// MoveFocusAfterContainer.
            /// </summary>
            internal System.Windows.Controls.Button GetFirstEnabledButton()
            {
                System.Windows.Controls.Button button = PageButtons.FirstOrDefault(StaticHandlers.Instance.IsButtonEnabled);
                if (button == null)
                {
                    button = PreviousPageButton != null && PreviousPageButton.IsEnabled ? PreviousPageButton : null;
                    if (button == null)
                    {
                        if (NextPageButton == null || !NextPageButton.IsEnabled)
                        {
                            return null;
                        }
                        button = NextPageButton;
                    }
                }
                return button;
            }

            /// <summary>
            /// Moves keyboard focus out of Container, forwards. It first tries spatial Down from
            /// element. If that fails or lands inside Container, it asks for Next from element up
            /// to 20 times and stops once focus is outside Container or nothing has focus. The
            /// limit of 20 ends the loop even if focus keeps landing inside.
            /// </summary>
            internal void MoveFocusAfterContainer(UIElement element)
            {
                if (element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Down)))
                {
                    DependencyObject focused = Keyboard.FocusedElement as DependencyObject;
                    // A Down move counts only if focus really left Container; a target still
                    // inside, such as a row or a combo, falls through to the Next loop.
                    if (focused != null && !IsDescendantOf(focused, Container))
                    {
                        return;
                    }
                }
                for (int attempt = 0; attempt < 20; attempt++)
                {
                    element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    DependencyObject current = Keyboard.FocusedElement as DependencyObject;
                    if (current == null || !IsDescendantOf(current, Container))
                    {
                        break;
                    }
                }
            }

            /// <summary>
            /// Mirror of MoveFocusAfterContainer for the backward direction: spatial Up first, then
            /// up to 20 Previous requests until focus leaves Container or nothing holds focus.
            /// </summary>
            internal void MoveFocusBeforeContainer(UIElement element)
            {
                if (element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up)))
                {
                    DependencyObject focused = Keyboard.FocusedElement as DependencyObject;
                    if (focused != null && !IsDescendantOf(focused, Container))
                    {
                        return;
                    }
                }
                for (int attempt = 0; attempt < 20; attempt++)
                {
                    element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                    DependencyObject current = Keyboard.FocusedElement as DependencyObject;
                    if (current == null || !IsDescendantOf(current, Container))
                    {
                        break;
                    }
                }
            }

            /// <summary>
            /// Item1 of the tuple is the same source column number that OnSorting sends; it is
            /// compared with Model.FilterColumn.
            /// </summary>
            internal bool IsFilterColumn((int, BrowseColumn) column)
            {
                return column.Item1 == Model.FilterColumn;
            }

            /// <summary>
            /// Styles one row in a fixed order of priority: selected and focused, then selected,
            /// then focused, then plain. A row only counts as focused while keyboard focus is
            /// inside ResultGrid, so the focus border goes away when the grid loses focus.
            /// OnFocusWithinChanged then restyles the rows. Example: a row at index 3 with no row
            /// color is odd, so it gets AlternateRowBackground and TableRowAlt as its base color.
            /// </summary>
            internal void ApplyRowStyle(DataGridRow row)
            {
                BrowseRow browseRow = row.Item as BrowseRow;
                if (browseRow == null)
                {
                    return;
                }
                // Selection state is kept as item indexes in SelectedRows and FocusedRow, not as
                // references, so the row's position in the grid's Items is what links it to that
                // state; an item that is not in Items leaves the row's style unchanged.
                int index = ResultGrid.Items.IndexOf(browseRow);
                if (index < 0)
                {
                    return;
                }
                bool selected = Model.EnableSelecting && SelectedRows.Contains(index);
                bool focused = Model.EnableSelecting && index == FocusedRow && ResultGrid.IsKeyboardFocusWithin;
                Brush background;
                Color baseColor;
                // RowColorIndex is the index of the value that carries a row color; a negative
                // index, a short Values list or an empty value falls back to the alternating
                // even/odd background.
                if (RowColorIndex >= 0 && browseRow.Values != null && RowColorIndex < browseRow.Values.Count && !string.IsNullOrEmpty(browseRow.Values[RowColorIndex]))
                {
                    try
                    {
                        string colorText = browseRow.Values[RowColorIndex];
                        // The text is prefixed with a.dq.baj() unless it already starts with it,
                        // then parsed by ColorConverter. Text that cannot be parsed throws, and
                        // the catch below handles it.
                        Color rowColor = (Color)ColorConverter.ConvertFromString(colorText.StartsWith(a.dq.baj()) ? colorText : a.dq.baj() + colorText);
                        // When IsDark is set, the row color is blended at 0.3 into the surface
                        // background rather than painted at full strength.
                        if (IsDark)
                        {
                            baseColor = AppTheme.BlendARGB(AppTheme.ColorsGen.SurfaceBackground(true, AccentColor), rowColor, 0.3f);
                        }
                        else
                        {
                            baseColor = rowColor;
                        }
                        background = new SolidColorBrush(baseColor);
                    }
                    catch
                    {
                        // A color value that cannot be parsed gives the same alternating even/odd
                        // background as a row without a color.
                        baseColor = index % 2 == 0 ? AppTheme.ColorsGen.TableBackground(IsDark) : AppTheme.ColorsGen.TableRowAlt(IsDark);
                        background = index % 2 == 0 ? RowBackground : AlternateRowBackground;
                    }
                }
                else
                {
                    baseColor = index % 2 == 0 ? AppTheme.ColorsGen.TableBackground(IsDark) : AppTheme.ColorsGen.TableRowAlt(IsDark);
                    background = index % 2 == 0 ? RowBackground : AlternateRowBackground;
                }
                // Selected plus focused gives bold text and a 2-pixel FocusBorderBrush border,
                // overriding any row color.
                if (selected & focused)
                {
                    row.Background = SelectedFocusedRowBackground;
                    row.Foreground = SelectedRowForeground;
                    row.BorderBrush = FocusBorderBrush;
                    row.BorderThickness = new Thickness(2d);
                    row.FontWeight = FontWeights.Bold;
                    return;
                }
                // Selected without focus uses the fixed selection brushes with semi-bold text and
                // no border; the row's own color is not shown.
                if (selected)
                {
                    row.Background = SelectedRowBackground;
                    row.Foreground = SelectedRowForeground;
                    row.BorderBrush = Brushes.Transparent;
                    row.BorderThickness = new Thickness(0d);
                    row.FontWeight = FontWeights.SemiBold;
                    return;
                }
                // TableFocus receives baseColor, the row color or the even/odd table color. That
                // is why baseColor is computed beside background.
                if (focused)
                {
                    Color focusColor = AppTheme.ColorsGen.TableFocus(IsDark, AccentColor, baseColor);
                    row.Background = new SolidColorBrush(focusColor);
                    row.Foreground = RowForeground;
                    row.BorderBrush = FocusBorderBrush;
                    row.BorderThickness = new Thickness(2d);
                    row.FontWeight = FontWeights.Normal;
                    return;
                }
                // Plain row: the row color or the alternating background, with the border reset so
                // that a row losing focus or selection drops its earlier look.
                row.Background = background;
                row.Foreground = RowForeground;
                row.BorderBrush = Brushes.Transparent;
                row.BorderThickness = new Thickness(0d);
                row.FontWeight = FontWeights.Normal;
            }

            /// <summary>
            /// Only rows whose container is currently generated are restyled; ContainerFromItem
            /// gives null for rows that are not generated. Those rows are styled by OnLoadingRow
            /// when the grid creates them.
            /// </summary>
            internal void RefreshRowStyles()
            {
                for (int i = 0; i < ResultGrid.Items.Count; i++)
                {
                    object item = ResultGrid.Items[i];
                    DataGridRow row = ResultGrid.ItemContainerGenerator.ContainerFromItem(item) as DataGridRow;
                    if (row != null)
                    {
                        ApplyRowStyle(row);
                    }
                }
            }

            /// <summary>
            /// The button is enabled only when at least one index is in SelectedRows; a focused row
            /// that is not selected leaves it disabled.
            /// </summary>
            internal void UpdateSelectButton()
            {
                if (SelectButton != null)
                {
                    SelectButton.IsEnabled = Model.EnableSelecting && SelectedRows.Count > 0;
                }
            }

            /// <summary>
            /// Styles each row as the grid creates or reuses its container, which covers rows that
            /// RefreshRowStyles skipped.
            /// </summary>
            internal void OnLoadingRow(object sender, DataGridRowEventArgs e)
            {
                ApplyRowStyle(e.Row);
            }

            /// <summary>
            /// Returns the first value (Values[0]) of each selected row in Model.Rows as its key.
            /// It returns a.dq.bac() when selecting is off or no selected row yields a key.
            /// Single-select mode reads SelectedRows.First() and ignores FocusedRow.
            /// </summary>
            internal string GetSelectedKeys()
            {
                if (!Model.EnableSelecting)
                {
                    return a.dq.bac();
                }
                if (Model.MultiSelect)
                {
                    List<string> keys = new List<string>();
                    // Keys are sent in ascending row order, not in the order the rows were
                    // clicked; indexes outside Model.Rows and rows without values are skipped, so
                    // the key list can be shorter than the index list.
                    foreach (int index in SelectedRows.OrderBy(StaticHandlers.Instance.SelectIndex))
                    {
                        if (index >= 0 && index < Model.Rows.Count)
                        {
                            BrowseRow row = Model.Rows[index];
                            if (row.Values != null && row.Values.Count > 0)
                            {
                                keys.Add(row.Values[0]);
                            }
                        }
                    }
                    // Example: rows 5 and 2 selected, with first values K5 and K2, give K2 and K5
                    // joined by a.dq.bye().
                    return string.Join(a.dq.bye(), keys);
                }
                if (SelectedRows.Count > 0)
                {
                    int selectedIndex = SelectedRows.First();
                    if (selectedIndex >= 0 && selectedIndex < Model.Rows.Count)
                    {
                        BrowseRow selectedRow = Model.Rows[selectedIndex];
                        if (selectedRow.Values != null && selectedRow.Values.Count > 0)
                        {
                            return selectedRow.Values[0];
                        }
                    }
                }
                return a.dq.bac();
            }

            /// <summary>
            /// Unlike GetSelectedKeys, in single-select mode with nothing selected this falls back
            /// to FocusedRow. It returns a.dq.bac() only when FocusedRow is -1.
            /// </summary>
            internal string GetSelectedIndexes()
            {
                if (!Model.EnableSelecting)
                {
                    return a.dq.bac();
                }
                if (Model.MultiSelect)
                {
                    // The indexes are ordered through StaticHandlers.Instance.SelectValue and
                    // turned into text by IndexToString. There is no range check here, so every
                    // index in SelectedRows appears; an empty set joins to an empty string.
                    IEnumerable<string> indexes = SelectedRows.OrderBy(StaticHandlers.Instance.SelectValue).Select(StaticHandlers.Instance.IndexToString);
                    return string.Join(a.dq.bye(), indexes);
                }
                if (SelectedRows.Count > 0)
                {
                    return SelectedRows.First().ToString();
                }
                if (FocusedRow < 0)
                {
                    return a.dq.bac();
                }
                return FocusedRow.ToString();
            }

            /// <summary>
            /// Sends the select action a.dq.bps() with the indexes under a.dq.byf() and the keys
            /// under a.dq.byg(). Nothing is sent when actionListener is null.
            /// </summary>
            internal void InvokeSelect()
            {
                string keys = GetSelectedKeys();
                string indexes = GetSelectedIndexes();
                // When no row yields a key, the index text is sent in the key slot, so the
                // listener still gets something to identify the rows.
                if (string.IsNullOrEmpty(keys))
                {
                    keys = indexes;
                }
                Dictionary<string, string> parameters = new Dictionary<string, string> { { a.dq.byf(), indexes }, { a.dq.byg(), keys } };
                Generator.actionListener?.OnBrowseAction(Model, a.dq.bps(), parameters);
            }

            /// <summary>
            /// Moves the focused row and does nothing when selecting is off or the index is outside
            /// Items. In single-select mode the selection follows focus only if something is
            /// already selected, so arrowing through a grid with no selection selects nothing.
            /// Multi-select mode leaves SelectedRows unchanged.
            /// </summary>
            internal void FocusRow(int index)
            {
                if (!Model.EnableSelecting)
                {
                    return;
                }
                if (index < 0 || index >= ResultGrid.Items.Count)
                {
                    return;
                }
                FocusedRow = index;
                if (Model.EnableSelecting && !Model.MultiSelect && SelectedRows.Count > 0)
                {
                    SelectedRows.Clear();
                    SelectedRows.Add(index);
                }
                // CurrentItem, CurrentCell and ScrollIntoView keep the DataGrid's current cell and
                // scroll position in line with FocusedRow.
                object item = ResultGrid.Items[index];
                ResultGrid.CurrentItem = item;
                ResultGrid.ScrollIntoView(item);
                if (ResultGrid.Columns.Count > 0)
                {
                    ResultGrid.CurrentCell = new DataGridCellInfo(item, ResultGrid.Columns[0]);
                }
                // The grid is focused first because the row container can be null when the row is
                // not generated yet. Focusing the grid still puts keyboard focus inside
                // ResultGrid, which ApplyRowStyle needs for the focused look.
                ResultGrid.Focus();
                DataGridRow row = ResultGrid.ItemContainerGenerator.ContainerFromItem(item) as DataGridRow;
                if (row != null)
                {
                    row.Focus();
                }
                UpdateSelectButton();
                RefreshRowStyles();
            }

            /// <summary>
            /// Clicks are handled in the preview phase, before the DataGrid sees them.
            /// </summary>
            internal void OnGridPreviewMouseDown(object sender, MouseButtonEventArgs e)
            {
                // With selecting off, only clicks that land inside a DataGridRow are swallowed.
                // The walk up stops at a column header or scroll bar, so header clicks (sorting)
                // and scrolling still reach the grid.
                if (!Model.EnableSelecting)
                {
                    DependencyObject source = e.OriginalSource as DependencyObject;
                    while (source != null && !(source is DataGridRow) && !(source is DataGridColumnHeader) && !(source is ScrollBar))
                    {
                        source = VisualTreeHelper.GetParent(source);
                    }
                    if (source is DataGridRow)
                    {
                        e.Handled = true;
                    }
                    return;
                }
                DependencyObject current = e.OriginalSource as DependencyObject;
                // The walk stops at the DataGrid, so a click on empty grid space or on a header
                // finds no row and leaves the selection unchanged.
                while (current != null && !(current is DataGridRow) && !(current is DataGrid))
                {
                    current = VisualTreeHelper.GetParent(current);
                }
                DataGridRow row = current as DataGridRow;
                if (row == null)
                {
                    return;
                }
                BrowseRow browseRow = row.Item as BrowseRow;
                if (browseRow == null)
                {
                    return;
                }
                int index = ResultGrid.Items.IndexOf(browseRow);
                if (index < 0)
                {
                    return;
                }
                // In multi-select mode a single click toggles the row. The second press of a
                // double click (ClickCount 2) only moves focus, so the row keeps the state the
                // first press gave it. Example: a quick double click on unselected row 4 leaves
                // row 4 selected.
                bool isDoubleClick = e.ClickCount >= 2;
                FocusedRow = index;
                if (Model.MultiSelect)
                {
                    if (!isDoubleClick)
                    {
                        if (SelectedRows.Contains(index))
                        {
                            SelectedRows.Remove(index);
                        }
                        else
                        {
                            SelectedRows.Add(index);
                        }
                    }
                }
                else
                {
                    // In single-select mode a click replaces the selection, and a double click
                    // also sends the select action at once, skipping the focus and restyle steps
                    // below.
                    SelectedRows.Clear();
                    SelectedRows.Add(index);
                    if (isDoubleClick)
                    {
                        InvokeSelect();
                        e.Handled = true;
                        return;
                    }
                }
                object item = ResultGrid.Items[index];
                ResultGrid.CurrentItem = item;
                if (ResultGrid.Columns.Count > 0)
                {
                    ResultGrid.CurrentCell = new DataGridCellInfo(item, ResultGrid.Columns[0]);
                }
                row.Focus();
                UpdateSelectButton();
                RefreshRowStyles();
                // Marking the click handled stops the DataGrid's own selection logic; the
                // selection is kept only in SelectedRows.
                e.Handled = true;
            }

            /// <summary>
            /// With selecting off, any selection the DataGrid makes natively is cleared at once.
            /// With selecting on, nothing is done here, because the selection lives only in
            /// SelectedRows.
            /// </summary>
            internal void OnGridSelectionChanged(object sender, SelectionChangedEventArgs e)
            {
                if (!Model.EnableSelecting)
                {
                    if (ResultGrid.SelectedItems.Count > 0 || ResultGrid.SelectedIndex >= 0)
                    {
                        ResultGrid.UnselectAll();
                    }
                }
            }

            /// <summary>
            /// Restyles every generated row after the rows change, since indexes and even/odd
            /// backgrounds may have shifted.
            /// </summary>
            internal void OnRowsUpdated(object sender, EventArgs e)
            {
                RefreshRowStyles();
            }

            internal void OnSorting(object sender, DataGridSortingEventArgs e)
            {
                // Sorting is done by the service: the local sort is suppressed and the source
                // column number from SearchColumns, not the grid column position, is sent.
                e.Handled = true;
                // A column whose grid position is past the end of SearchColumns sends no sort
                // request.
                int columnIndex = ResultGrid.Columns.IndexOf(e.Column);
                if (columnIndex >= 0 && columnIndex < SearchColumns.Count)
                {
                    int sourceColumn = SearchColumns[columnIndex].Item1;
                    Dictionary<string, string> parameters = new Dictionary<string, string> { { a.dq.byh(), sourceColumn.ToString() } };
                    Generator.actionListener?.OnBrowseAction(Model, a.dq.byi(), parameters);
                }
            }

            /// <summary>
            /// Clears all selection state and picks the starting focus. OnGridLoaded calls it.
            /// </summary>
            internal void ResetSelection()
            {
                SelectedRows.Clear();
                FocusedRow = -1;
                // In a grid with no rows, or with selecting disabled, FocusedRow stays -1;
                // otherwise the first row is focused and is selected only when SelectFirstRow is
                // set.
                if (Model.EnableSelecting && Model.Rows.Count > 0)
                {
                    FocusedRow = 0;
                    if (Model.SelectFirstRow)
                    {
                        SelectedRows.Add(0);
                    }
                }
                UpdateSelectButton();
                RefreshRowStyles();
            }

            /// <summary>
            /// Keyboard focus entering or leaving the grid changes which row shows the focused look
            /// in ApplyRowStyle, so all generated rows are restyled.
            /// </summary>
            internal void OnFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
            {
                RefreshRowStyles();
            }

            /// <summary>
            /// Acts only when Container itself receives focus, not one of its children. It then
            /// sends focus to the remembered row, or row 0 when FocusedRow is -1.
            /// </summary>
            internal void OnContainerGotFocus(object sender, RoutedEventArgs e)
            {
                if (Model.EnableSelecting && e.OriginalSource == Container && ResultGrid.Items.Count > 0)
                {
                    int index = FocusedRow >= 0 ? FocusedRow : 0;
                    FocusRow(index);
                    e.Handled = true;
                }
            }

            /// <summary>
            /// Same forwarding as OnContainerGotFocus, for focus that lands on the DataGrid itself
            /// rather than on a row or cell.
            /// </summary>
            internal void OnGridGotFocus(object sender, RoutedEventArgs e)
            {
                if (Model.EnableSelecting && e.OriginalSource == ResultGrid && ResultGrid.Items.Count > 0)
                {
                    int index = FocusedRow >= 0 ? FocusedRow : 0;
                    FocusRow(index);
                    e.Handled = true;
                }
            }

            /// <summary>
            /// ResetSelection runs at once. FocusFirstRow is queued on the dispatcher at Loaded
            /// priority, so it runs after this handler returns and after queued work of higher
            /// priority.
            /// </summary>
            internal void OnGridLoaded(object sender, RoutedEventArgs e)
            {
                ResetSelection();
                if (Model.EnableSelecting && ResultGrid.Items.Count > 0)
                {
                    ResultGrid.Dispatcher.BeginInvoke(new Action(FocusFirstRow), DispatcherPriority.Loaded);
                }
            }

            /// <summary>
            /// Parameterless wrapper so FocusRow(0) can be passed to the dispatcher as an Action.
            /// </summary>
            internal void FocusFirstRow()
            {
                FocusRow(0);
            }

            /// <summary>
            /// Enter hands the search text to ApplySearch. Down goes to row 0 when rows can be
            /// selected, otherwise to the first enabled page button, otherwise out of the
            /// container. Up always leaves backwards. Left and Right leave the box only at a text
            /// edge.
            /// </summary>
            internal void OnSearchBoxKeyDown(object sender, KeyEventArgs e)
            {
                if (e.Key == Key.Enter)
                {
                    e.Handled = true;
                    ApplySearch?.Invoke(SearchText.Text);
                    return;
                }
                if (e.Key == Key.Down)
                {
                    e.Handled = true;
                    if (Model.EnableSelecting && ResultGrid.Items.Count > 0)
                    {
                        FocusRow(0);
                        return;
                    }
                    System.Windows.Controls.Button button = GetFirstEnabledButton();
                    if (button != null)
                    {
                        button.Focus();
                        return;
                    }
                    MoveFocusAfterContainer(SearchText);
                    return;
                }
                if (e.Key == Key.Up)
                {
                    e.Handled = true;
                    MoveFocusBeforeContainer(SearchText);
                    return;
                }
                if (e.Key == Key.Left)
                {
                    // Left leaves the box only when all text is selected, the caret is at 0 or the
                    // box is empty. Example: with "abc" and the caret at 0, focus goes to
                    // OperatorSelector; with the caret at 2 the text box moves the caret. Without
                    // OperatorSelector, Left is never handled here.
                    if ((SearchText.SelectionLength == SearchText.Text.Length || SearchText.CaretIndex == 0 || string.IsNullOrEmpty(SearchText.Text)) && OperatorSelector != null)
                    {
                        e.Handled = true;
                        OperatorSelector.Focus();
                        return;
                    }
                }
                else if (e.Key == Key.Right)
                {
                    // Right leaves the box only when all text is selected, the caret is at or past
                    // the end or the box is empty. It goes to the first enabled page button, or
                    // else out of the container.
                    if (SearchText.SelectionLength == SearchText.Text.Length || SearchText.CaretIndex >= SearchText.Text.Length || string.IsNullOrEmpty(SearchText.Text))
                    {
                        e.Handled = true;
                        System.Windows.Controls.Button button = GetFirstEnabledButton();
                        if (button != null)
                        {
                            button.Focus();
                            return;
                        }
                        MoveFocusAfterContainer(SearchText);
                    }
                }
            }

            /// <summary>
            /// The limited mode caps both the container and the grid. PositiveInfinity is the
            /// default MaxHeight and removes the cap.
            /// </summary>
            internal void SetHeightLimited(bool limited)
            {
                if (limited)
                {
                    Container.MaxHeight = LimitedContainerHeight;
                    ResultGrid.MaxHeight = LimitedGridHeight;
                    return;
                }
                Container.MaxHeight = double.PositiveInfinity;
                ResultGrid.MaxHeight = double.PositiveInfinity;
            }

            /// <summary>
            /// Typing a printable character in the grid starts a new search. Focus moves to
            /// SearchText, its text is replaced by the typed text rather than added to, and the
            /// caret goes to the end. Space is excluded; OnGridKeyDown uses it to toggle the
            /// selection.
            /// </summary>
            internal void OnGridTextInput(object sender, TextCompositionEventArgs e)
            {
                if (SearchText != null && !string.IsNullOrEmpty(e.Text))
                {
                    char first = e.Text[0];
                    if (!char.IsControl(first) && first != ' ')
                    {
                        SearchText.Focus();
                        SearchText.Text = e.Text;
                        SearchText.CaretIndex = SearchText.Text.Length;
                        e.Handled = true;
                    }
                }
            }

            /// <summary>
            /// Down goes to row 0 when the grid has rows. With no rows, or with selecting off
            /// (FocusRow then returns at once), the key is still handled and focus does not move.
            /// Up moves to whatever comes before SearchText.
            /// </summary>
            internal void OnFilterKeyDown(object sender, KeyEventArgs e)
            {
                if (e.Key == Key.Down)
                {
                    e.Handled = true;
                    if (ResultGrid.Items.Count > 0)
                    {
                        FocusRow(0);
                        return;
                    }
                }
                else if (e.Key == Key.Up)
                {
                    e.Handled = true;
                    SearchText.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                }
            }

            /// <summary>
            /// Keys the grid does not handle here keep the DataGrid's default behaviour. Enter, Up
            /// and Down are always marked handled. Space, Multiply, PageUp, PageDown, Delete,
            /// Escape, Left and Right are handled only when the relevant Model flag allows it.
            /// </summary>
            internal void OnGridKeyDown(object sender, KeyEventArgs e)
            {
                // Enter is handled even when it selects nothing, so the DataGrid's own Enter
                // handling does not run.
                if (e.Key == Key.Enter)
                {
                    e.Handled = true;
                    if (Model.EnableSelecting && SelectedRows.Count > 0)
                    {
                        InvokeSelect();
                        return;
                    }
                }
                else if (e.Key == Key.Space || e.Key == Key.Multiply)
                {
                    if (Model.EnableSelecting)
                    {
                        e.Handled = true;
                        // Space or Multiply toggles the focused row, or row 0 when FocusedRow is
                        // -1. In multi-select mode it then moves focus down one row, or only
                        // restyles on the last row. Example: with 5 rows and FocusedRow 2, index 2
                        // is added and row 3 gets focus.
                        int index = FocusedRow >= 0 ? FocusedRow : 0;
                        if (index >= 0 && index < ResultGrid.Items.Count)
                        {
                            if (Model.MultiSelect)
                            {
                                if (SelectedRows.Contains(index))
                                {
                                    SelectedRows.Remove(index);
                                }
                                else
                                {
                                    SelectedRows.Add(index);
                                }
                                if (index < ResultGrid.Items.Count - 1)
                                {
                                    FocusRow(index + 1);
                                }
                                else
                                {
                                    RefreshRowStyles();
                                }
                            }
                            else
                            {
                                // In single-select mode, toggling the row that is already selected
                                // leaves nothing selected; any other row becomes the only
                                // selection.
                                if (SelectedRows.Contains(index))
                                {
                                    SelectedRows.Clear();
                                }
                                else
                                {
                                    SelectedRows.Clear();
                                    SelectedRows.Add(index);
                                }
                                RefreshRowStyles();
                            }
                            UpdateSelectButton();
                            return;
                        }
                    }
                }
                else if (e.Key == Key.Delete)
                {
                    // Delete sends action a.dq.bpx() with the same index and key parameters as a
                    // select, but only when Model.ButtonDelete is set.
                    if (Model.ButtonDelete)
                    {
                        e.Handled = true;
                        string keys = GetSelectedKeys();
                        string indexes = GetSelectedIndexes();
                        Dictionary<string, string> parameters = new Dictionary<string, string> { { a.dq.byf(), indexes }, { a.dq.byg(), keys } };
                        Generator.actionListener?.OnBrowseAction(Model, a.dq.bpx(), parameters);
                        return;
                    }
                }
                else if (e.Key == Key.Escape)
                {
                    // Escape sends action a.dq.bpz() with no parameters when Model.ButtonCancel is
                    // set; otherwise the key passes to the grid.
                    if (Model.ButtonCancel)
                    {
                        e.Handled = true;
                        Generator.actionListener?.OnBrowseAction(Model, a.dq.bpz(), new Dictionary<string, string>());
                        return;
                    }
                }
                else if (e.Key == Key.Left)
                {
                    // Left and Right send the previous or next action with the current keys when
                    // NavPrev or NavNext is set. Otherwise the grid moves between cells as usual.
                    if (Model.NavPrev)
                    {
                        e.Handled = true;
                        string keys = GetSelectedKeys();
                        Generator.actionListener?.OnBrowseAction(Model, a.dq.bpq(), new Dictionary<string, string> { { a.dq.byg(), keys } });
                        return;
                    }
                }
                else if (e.Key == Key.Right)
                {
                    if (Model.NavNext)
                    {
                        e.Handled = true;
                        string keys = GetSelectedKeys();
                        Generator.actionListener?.OnBrowseAction(Model, a.dq.bqb(), new Dictionary<string, string> { { a.dq.byg(), keys } });
                        return;
                    }
                }
                else if (e.Key == Key.PageDown)
                {
                    // PageUp and PageDown scroll the grid's ScrollViewer directly only when
                    // selecting is off. With selecting on, the DataGrid's default paging runs, and
                    // FocusedRow is not changed by it.
                    if (!Model.EnableSelecting)
                    {
                        e.Handled = true;
                        GetVisualChild<ScrollViewer>(ResultGrid)?.PageDown();
                        return;
                    }
                }
                else if (e.Key == Key.PageUp)
                {
                    if (!Model.EnableSelecting)
                    {
                        e.Handled = true;
                        GetVisualChild<ScrollViewer>(ResultGrid)?.PageUp();
                        return;
                    }
                }
                else if (e.Key == Key.Down)
                {
                    // With selecting off, Down scrolls one line until the bottom and then leaves
                    // for a page button or out of the container. With selecting on, it moves to
                    // the next row, and from the last row it leaves the same way. Example: with 3
                    // rows and FocusedRow 2, index 2 is not below 2, so a page button gets focus.
                    e.Handled = true;
                    if (!Model.EnableSelecting)
                    {
                        ScrollViewer scrollViewer = GetVisualChild<ScrollViewer>(ResultGrid);
                        if (scrollViewer != null && scrollViewer.VerticalOffset < scrollViewer.ScrollableHeight)
                        {
                            scrollViewer.LineDown();
                            return;
                        }
                        System.Windows.Controls.Button button = GetFirstEnabledButton();
                        if (button != null)
                        {
                            button.Focus();
                            return;
                        }
                        MoveFocusAfterContainer(ResultGrid);
                        return;
                    }
                    if (ResultGrid.Items.Count == 0)
                    {
                        System.Windows.Controls.Button button = GetFirstEnabledButton();
                        if (button != null)
                        {
                            button.Focus();
                            return;
                        }
                        MoveFocusAfterContainer(ResultGrid);
                        return;
                    }
                    int index = FocusedRow >= 0 ? FocusedRow : 0;
                    if (index < ResultGrid.Items.Count - 1)
                    {
                        FocusRow(index + 1);
                        return;
                    }
                    System.Windows.Controls.Button nextButton = GetFirstEnabledButton();
                    if (nextButton != null)
                    {
                        nextButton.Focus();
                        return;
                    }
                    MoveFocusAfterContainer(ResultGrid);
                }
                else if (e.Key == Key.Up)
                {
                    // Mirror of Down. With selecting off it scrolls up until the top; with
                    // selecting on it moves to the row above. From row 0, or at the top, focus
                    // goes to SearchText with its text selected, or out of the container when
                    // there is no search box.
                    e.Handled = true;
                    if (!Model.EnableSelecting)
                    {
                        ScrollViewer scrollViewer = GetVisualChild<ScrollViewer>(ResultGrid);
                        if (scrollViewer != null && scrollViewer.VerticalOffset > 0d)
                        {
                            scrollViewer.LineUp();
                            return;
                        }
                        if (SearchText != null)
                        {
                            SearchText.Focus();
                            SearchText.SelectAll();
                            return;
                        }
                        MoveFocusBeforeContainer(ResultGrid);
                        return;
                    }
                    if (ResultGrid.Items.Count == 0)
                    {
                        if (SearchText != null)
                        {
                            SearchText.Focus();
                            SearchText.SelectAll();
                            return;
                        }
                        MoveFocusBeforeContainer(ResultGrid);
                        return;
                    }
                    int index = FocusedRow >= 0 ? FocusedRow : 0;
                    if (index > 0)
                    {
                        FocusRow(index - 1);
                        return;
                    }
                    if (SearchText != null)
                    {
                        SearchText.Focus();
                        SearchText.SelectAll();
                        return;
                    }
                    MoveFocusBeforeContainer(ResultGrid);
                }
            }
        }

        private sealed partial class FilterRowState
        {
            public ComboBox columnCombo;
            public Action<bool> applyColumnType;
            public ComboBox operatorCombo;
            /// <summary>
            /// Pairs used to build the operator combo items. PopulateOperators matches the
            /// selection against each item's Tag.
            /// </summary>
            public List<(string, string)> operators;
            public ComboBoxNavigationController navigation;
            public System.Windows.Controls.Button filterButton;
            public TextBox filterBox;
            /// <summary>
            /// The owning BrowseState, whose Model, SearchColumns, selectors and focus helpers the
            /// filter row handlers use.
            /// </summary>
            public BrowseState browse;

            /// <summary>
            /// An index of -1 (no selection) or one past the end of SearchColumns does nothing.
            /// Otherwise a column counts as text when its DataType equals a.dq.bph(), ignoring
            /// case, or is empty.
            /// </summary>
            internal void OnColumnSelectionChanged()
            {
                if (columnCombo.SelectedIndex >= 0 && columnCombo.SelectedIndex < browse.SearchColumns.Count)
                {
                    BrowseColumn column = browse.SearchColumns[columnCombo.SelectedIndex].Item2;
                    bool isText = string.Equals(column.DataType, a.dq.bph(), StringComparison.OrdinalIgnoreCase) || string.IsNullOrEmpty(column.DataType);
                    applyColumnType?.Invoke(isText);
                }
            }

            /// <summary>
            /// Right moves to OperatorSelector. Down calls ShowPage(0) when the grid has rows,
            /// instead of focusing a row directly; otherwise it goes to the first enabled page
            /// button or out of the container. Up and Left both leave backwards. Right without an
            /// OperatorSelector is handled and focus does not move.
            /// </summary>
            internal void OnColumnKeyDown(KeyEventArgs e)
            {
                if (e.Key == Key.Right)
                {
                    e.Handled = true;
                    if (browse.OperatorSelector != null)
                    {
                        browse.OperatorSelector.Focus();
                        return;
                    }
                }
                else if (e.Key == Key.Down)
                {
                    e.Handled = true;
                    if (browse.Grid != null && browse.Grid.Items.Count > 0)
                    {
                        browse.ShowPage?.Invoke(0);
                        return;
                    }
                    System.Windows.Controls.Button button = browse.GetFirstEnabledButton();
                    if (button != null)
                    {
                        button.Focus();
                        return;
                    }
                    browse.MoveFocusAfterContainer(columnCombo);
                }
                else if (e.Key == Key.Up || e.Key == Key.Left)
                {
                    e.Handled = true;
                    browse.MoveFocusBeforeContainer(columnCombo);
                }
            }

            /// <summary>
            /// Left goes back to ColumnSelector, and Right to SearchText with its text selected.
            /// When the target is null the key is still handled and focus stays. Down behaves as in
            /// OnColumnKeyDown.
            /// </summary>
            internal void OnOperatorKeyDown(KeyEventArgs e)
            {
                if (e.Key == Key.Left)
                {
                    e.Handled = true;
                    if (browse.ColumnSelector != null)
                    {
                        browse.ColumnSelector.Focus();
                        return;
                    }
                }
                else if (e.Key == Key.Right)
                {
                    e.Handled = true;
                    if (browse.SearchText != null)
                    {
                        browse.SearchText.Focus();
                        browse.SearchText.SelectAll();
                        return;
                    }
                }
                else if (e.Key == Key.Down)
                {
                    e.Handled = true;
                    if (browse.Grid != null && browse.Grid.Items.Count > 0)
                    {
                        browse.ShowPage?.Invoke(0);
                        return;
                    }
                    System.Windows.Controls.Button button = browse.GetFirstEnabledButton();
                    if (button != null)
                    {
                        button.Focus();
                        return;
                    }
                    browse.MoveFocusAfterContainer(operatorCombo);
                }
                else if (e.Key == Key.Up)
                {
                    e.Handled = true;
                    browse.MoveFocusBeforeContainer(operatorCombo);
                }
            }

            /// <summary>
            /// Rebuilds the operator combo from scratch on each call, so the items always match the
            /// latest column type.
            /// </summary>
            internal void PopulateOperators(bool isText)
            {
                operatorCombo.Items.Clear();
                // Non-text columns get only the operators kept by IsNotReservedKey.
                foreach ((string, string) entry in isText ? operators : operators.Where(StaticHandlers.Instance.IsNotReservedKey).ToList())
                {
                    ComboBoxItem item = navigation.CreateComboBoxItem(entry.Item2, entry.Item1);
                    operatorCombo.Items.Add(item);
                }
                // A filter operator saved on Model takes priority over the default for the column
                // type; an operator that is not in the list falls back to the first item.
                string selectedOperator = isText ? a.dq.bpd() : a.dq.bon();
                if (browse.Model.FilterOperator != FilterOperators.Undefined)
                {
                    // The saved operator is compared as its enum name against each item's Tag, so
                    // a match needs Tags written as FilterOperators member names.
                    selectedOperator = browse.Model.FilterOperator.ToString();
                }
                int selectedIndex = -1;
                for (int i = 0; i < operatorCombo.Items.Count; i++)
                {
                    if ((operatorCombo.Items[i] as ComboBoxItem)?.Tag as string == selectedOperator)
                    {
                        selectedIndex = i;
                        break;
                    }
                }
                // Example: a saved operator that IsNotReservedKey removed from a non-text list is
                // not found, so selectedIndex stays -1 and item 0 is selected.
                operatorCombo.SelectedIndex = selectedIndex >= 0 ? selectedIndex : 0;
                // Called after SelectedIndex is set, so UpdateSelectedItemDisplay sees the new
                // selection.
                navigation.UpdateSelectedItemDisplay();
            }
        }
    }
}
