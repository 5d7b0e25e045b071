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
            internal System.Windows.Controls.Button GetFirstEnabledButton()
            {
                System.Windows.Controls.Button button = arp.FirstOrDefault(StaticHandlers.Instance.IsButtonEnabled);
                if (button == null)
                {
                    button = arq != null && arq.IsEnabled ? arq : null;
                    if (button == null)
                    {
                        if (arr == null || !arr.IsEnabled)
                        {
                            return null;
                        }
                        button = arr;
                    }
                }
                return button;
            }

            internal void MoveFocusAfterContainer(UIElement element)
            {
                if (element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Down)))
                {
                    DependencyObject focused = Keyboard.FocusedElement as DependencyObject;
                    if (focused != null && !IsDescendantOf(focused, ars))
                    {
                        return;
                    }
                }
                for (int attempt = 0; attempt < 20; attempt++)
                {
                    element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    DependencyObject current = Keyboard.FocusedElement as DependencyObject;
                    if (current == null || !IsDescendantOf(current, ars))
                    {
                        break;
                    }
                }
            }

            internal void MoveFocusBeforeContainer(UIElement element)
            {
                if (element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up)))
                {
                    DependencyObject focused = Keyboard.FocusedElement as DependencyObject;
                    if (focused != null && !IsDescendantOf(focused, ars))
                    {
                        return;
                    }
                }
                for (int attempt = 0; attempt < 20; attempt++)
                {
                    element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                    DependencyObject current = Keyboard.FocusedElement as DependencyObject;
                    if (current == null || !IsDescendantOf(current, ars))
                    {
                        break;
                    }
                }
            }

            internal bool IsFilterColumn((int, BrowseColumn) column)
            {
                return column.Item1 == arx.FilterColumn;
            }

            internal void ApplyRowStyle(DataGridRow row)
            {
                // The row may hold a placeholder or an item that is not a BrowseRow; such rows
                // keep whatever style they already had.
                BrowseRow browseRow = row.Item as BrowseRow;
                if (browseRow == null)
                {
                    return;
                }
                // Selection state is kept as item indexes in asc and asd, not as references, so
                // the row's position in the grid's Items is what links it to that state; an item
                // that is not in Items leaves the row's style unchanged.
                int index = asb.Items.IndexOf(browseRow);
                if (index < 0)
                {
                    return;
                }
                bool selected = arx.EnableSelecting && asc.Contains(index);
                bool focused = arx.EnableSelecting && index == asd && asb.IsKeyboardFocusWithin;
                Brush background;
                Color baseColor;
                // ase is the index of the value that carries a row color; a negative index, a
                // short Values list or an empty value falls back to the alternating even/odd
                // background.
                if (ase >= 0 && browseRow.Values != null && ase < browseRow.Values.Count && !string.IsNullOrEmpty(browseRow.Values[ase]))
                {
                    try
                    {
                        string colorText = browseRow.Values[ase];
                        // The prefix from baj is prepended only when the text does not already
                        // start with it, so a value that already carries the prefix is parsed as
                        // it stands and does not get a doubled prefix.
                        Color rowColor = (Color)ColorConverter.ConvertFromString(colorText.StartsWith(a.dq.baj()) ? colorText : a.dq.baj() + colorText);
                        // When asf is set, the row color is blended at 0.3 into the surface
                        // background rather than painted at full strength.
                        if (asf)
                        {
                            baseColor = AppTheme.BlendARGB(AppTheme.ColorsGen.SurfaceBackground(true, asg), rowColor, 0.3f);
                        }
                        else
                        {
                            baseColor = rowColor;
                        }
                        background = new SolidColorBrush(baseColor);
                    }
                    catch
                    {
                        baseColor = index % 2 == 0 ? AppTheme.ColorsGen.TableBackground(asf) : AppTheme.ColorsGen.TableRowAlt(asf);
                        background = index % 2 == 0 ? ash : asi;
                    }
                }
                else
                {
                    baseColor = index % 2 == 0 ? AppTheme.ColorsGen.TableBackground(asf) : AppTheme.ColorsGen.TableRowAlt(asf);
                    background = index % 2 == 0 ? ash : asi;
                }
                // Precedence is selected-and-focused, then selected, then focused, then plain;
                // each branch sets all five properties because containers are recycled and must
                // not keep a style from an earlier row.
                if (selected & focused)
                {
                    row.Background = asj;
                    row.Foreground = ask;
                    row.BorderBrush = asl;
                    row.BorderThickness = new Thickness(2d);
                    row.FontWeight = FontWeights.Bold;
                    return;
                }
                if (selected)
                {
                    row.Background = asm;
                    row.Foreground = ask;
                    row.BorderBrush = Brushes.Transparent;
                    row.BorderThickness = new Thickness(0d);
                    row.FontWeight = FontWeights.SemiBold;
                    return;
                }
                if (focused)
                {
                    // The focus color is derived from baseColor, so a focused but unselected row
                    // keeps a tint of its own row color or stripe.
                    Color focusColor = AppTheme.ColorsGen.TableFocus(asf, asg, new Color?(baseColor));
                    row.Background = new SolidColorBrush(focusColor);
                    row.Foreground = asn;
                    row.BorderBrush = asl;
                    row.BorderThickness = new Thickness(2d);
                    row.FontWeight = FontWeights.Normal;
                    return;
                }
                row.Background = background;
                row.Foreground = asn;
                row.BorderBrush = Brushes.Transparent;
                row.BorderThickness = new Thickness(0d);
                row.FontWeight = FontWeights.Normal;
            }

            internal void RefreshRowStyles()
            {
                // ContainerFromItem returns null for rows that have not been generated (for
                // example, virtualized off-screen rows); those rows are styled by OnLoadingRow
                // when they are created.
                for (int i = 0; i < asb.Items.Count; i++)
                {
                    object item = asb.Items[i];
                    DataGridRow row = asb.ItemContainerGenerator.ContainerFromItem(item) as DataGridRow;
                    if (row != null)
                    {
                        ApplyRowStyle(row);
                    }
                }
            }

            internal void UpdateSelectButton()
            {
                if (aso != null)
                {
                    aso.IsEnabled = arx.EnableSelecting && asc.Count > 0;
                }
            }

            internal void OnLoadingRow(object sender, DataGridRowEventArgs e)
            {
                ApplyRowStyle(e.Row);
            }

            internal string GetSelectedKeys()
            {
                if (!arx.EnableSelecting)
                {
                    return a.dq.bac();
                }
                if (arx.MultiSelect)
                {
                    List<string> keys = new List<string>();
                    // Keys are sent in ascending row order, not in the order the rows were
                    // clicked; indexes outside arx.Rows and rows without values are skipped, so
                    // the key list can be shorter than the index list.
                    foreach (int index in asc.OrderBy(StaticHandlers.Instance.SelectIndex))
                    {
                        if (index >= 0 && index < arx.Rows.Count)
                        {
                            BrowseRow row = arx.Rows[index];
                            if (row.Values != null && row.Values.Count > 0)
                            {
                                // The first value of a row is used as its key.
                                keys.Add(row.Values[0]);
                            }
                        }
                    }
                    return string.Join(a.dq.bye(), keys);
                }
                if (asc.Count > 0)
                {
                    int selectedIndex = asc.First();
                    if (selectedIndex >= 0 && selectedIndex < arx.Rows.Count)
                    {
                        BrowseRow selectedRow = arx.Rows[selectedIndex];
                        if (selectedRow.Values != null && selectedRow.Values.Count > 0)
                        {
                            return selectedRow.Values[0];
                        }
                    }
                }
                return a.dq.bac();
            }

            internal string GetSelectedIndexes()
            {
                if (!arx.EnableSelecting)
                {
                    return a.dq.bac();
                }
                if (arx.MultiSelect)
                {
                    // Sorted for the same reason as the keys, so the Nth index lines up with the
                    // Nth key when no row was skipped.
                    IEnumerable<string> indexes = asc.OrderBy(StaticHandlers.Instance.SelectValue).Select(StaticHandlers.Instance.IndexToString);
                    return string.Join(a.dq.bye(), indexes);
                }
                if (asc.Count > 0)
                {
                    return asc.First().ToString();
                }
                // In single-select mode with nothing selected, the focused row stands in for the
                // selection; -1 means no row is focused and gives the bac value.
                if (asd < 0)
                {
                    return a.dq.bac();
                }
                return asd.ToString();
            }

            internal void InvokeSelect()
            {
                string keys = GetSelectedKeys();
                string indexes = GetSelectedIndexes();
                // When no key can be produced, the indexes are sent in the key slot so the service
                // still receives something that identifies the rows.
                if (string.IsNullOrEmpty(keys))
                {
                    keys = indexes;
                }
                Dictionary<string, string> parameters = new Dictionary<string, string> { { a.dq.byf(), indexes }, { a.dq.byg(), keys } };
                asa.actionListener?.OnBrowseAction(arx, a.dq.bps(), parameters);
            }

            internal void FocusRow(int index)
            {
                if (!arx.EnableSelecting)
                {
                    return;
                }
                if (index < 0 || index >= asb.Items.Count)
                {
                    return;
                }
                asd = index;
                // In single-select mode an existing selection follows the focus; an empty
                // selection stays empty, so moving the focus alone does not select a row.
                if (arx.EnableSelecting && !arx.MultiSelect && asc.Count > 0)
                {
                    asc.Clear();
                    asc.Add(index);
                }
                object item = asb.Items[index];
                asb.CurrentItem = item;
                asb.ScrollIntoView(item);
                if (asb.Columns.Count > 0)
                {
                    asb.CurrentCell = new DataGridCellInfo(item, asb.Columns[0]);
                }
                // Focusing the grid first and then the row container lets the keyboard focus land
                // on the row when it is already generated; otherwise the grid keeps the focus.
                asb.Focus();
                DataGridRow row = asb.ItemContainerGenerator.ContainerFromItem(item) as DataGridRow;
                if (row != null)
                {
                    row.Focus();
                }
                UpdateSelectButton();
                RefreshRowStyles();
            }

            internal void OnGridPreviewMouseDown(object sender, MouseButtonEventArgs e)
            {
                if (!arx.EnableSelecting)
                {
                    DependencyObject source = e.OriginalSource as DependencyObject;
                    // When selecting is off, a click on a row is swallowed so the grid cannot
                    // select it, while clicks on headers and scroll bars still reach the grid for
                    // sorting and scrolling.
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
                int index = asb.Items.IndexOf(browseRow);
                if (index < 0)
                {
                    return;
                }
                // In multi-select mode a double click does not toggle the row, so the two clicks
                // of a double click do not undo each other.
                bool isDoubleClick = e.ClickCount >= 2;
                asd = index;
                if (arx.MultiSelect)
                {
                    if (!isDoubleClick)
                    {
                        if (asc.Contains(index))
                        {
                            asc.Remove(index);
                        }
                        else
                        {
                            asc.Add(index);
                        }
                    }
                }
                else
                {
                    asc.Clear();
                    asc.Add(index);
                    // In single-select mode a double click selects the row and invokes select at
                    // once.
                    if (isDoubleClick)
                    {
                        InvokeSelect();
                        e.Handled = true;
                        return;
                    }
                }
                object item = asb.Items[index];
                asb.CurrentItem = item;
                if (asb.Columns.Count > 0)
                {
                    asb.CurrentCell = new DataGridCellInfo(item, asb.Columns[0]);
                }
                row.Focus();
                UpdateSelectButton();
                RefreshRowStyles();
                // Marking the click handled stops the DataGrid's own selection logic; the
                // selection is kept only in asc.
                e.Handled = true;
            }

            internal void OnGridSelectionChanged(object sender, SelectionChangedEventArgs e)
            {
                if (!arx.EnableSelecting)
                {
                    // This is a second guard besides the mouse handler, undoing selection that
                    // comes in another way, such as by keyboard.
                    if (asb.SelectedItems.Count > 0 || asb.SelectedIndex >= 0)
                    {
                        asb.UnselectAll();
                    }
                }
            }

            internal void OnRowsUpdated(object sender, EventArgs e)
            {
                RefreshRowStyles();
            }

            internal void OnSorting(object sender, DataGridSortingEventArgs e)
            {
                // Sorting is done by the service: the local sort is suppressed and the source
                // column number from art, not the grid column position, is sent.
                e.Handled = true;
                int columnIndex = asb.Columns.IndexOf(e.Column);
                if (columnIndex >= 0 && columnIndex < art.Count)
                {
                    int sourceColumn = art[columnIndex].Item1;
                    Dictionary<string, string> parameters = new Dictionary<string, string> { { a.dq.byh(), sourceColumn.ToString() } };
                    asa.actionListener?.OnBrowseAction(arx, a.dq.byi(), parameters);
                }
            }

            internal void ResetSelection()
            {
                asc.Clear();
                asd = -1;
                // In a grid with no rows, or with selecting disabled, asd stays -1; otherwise the
                // first row is focused and is selected only when SelectFirstRow is set.
                if (arx.EnableSelecting && arx.Rows.Count > 0)
                {
                    asd = 0;
                    if (arx.SelectFirstRow)
                    {
                        asc.Add(0);
                    }
                }
                UpdateSelectButton();
                RefreshRowStyles();
            }

            internal void OnFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
            {
                RefreshRowStyles();
            }

            internal void OnContainerGotFocus(object sender, RoutedEventArgs e)
            {
                // Reacts only when the focus lands on the container itself, not when it reaches a
                // child, and moves it onto the remembered row.
                if (arx.EnableSelecting && e.OriginalSource == ars && asb.Items.Count > 0)
                {
                    int index = asd >= 0 ? asd : 0;
                    FocusRow(index);
                    e.Handled = true;
                }
            }

            internal void OnGridGotFocus(object sender, RoutedEventArgs e)
            {
                if (arx.EnableSelecting && e.OriginalSource == asb && asb.Items.Count > 0)
                {
                    int index = asd >= 0 ? asd : 0;
                    FocusRow(index);
                    e.Handled = true;
                }
            }

            internal void OnGridLoaded(object sender, RoutedEventArgs e)
            {
                ResetSelection();
                if (arx.EnableSelecting && asb.Items.Count > 0)
                {
                    // Deferred to Loaded priority so the row containers exist before FocusRow
                    // tries to focus them.
                    asb.Dispatcher.BeginInvoke(new Action(FocusFirstRow), DispatcherPriority.Loaded);
                }
            }

            internal void FocusFirstRow()
            {
                FocusRow(0);
            }

            internal void OnSearchBoxKeyDown(object sender, KeyEventArgs e)
            {
                if (e.Key == Key.Enter)
                {
                    e.Handled = true;
                    asp?.Invoke(arz.Text);
                    return;
                }
                if (e.Key == Key.Down)
                {
                    e.Handled = true;
                    if (arx.EnableSelecting && asb.Items.Count > 0)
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
                    MoveFocusAfterContainer(arz);
                    return;
                }
                if (e.Key == Key.Up)
                {
                    e.Handled = true;
                    MoveFocusBeforeContainer(arz);
                    return;
                }
                if (e.Key == Key.Left)
                {
                    // Left leaves the search box only when the caret cannot move further left or
                    // all text is selected.
                    if ((arz.SelectionLength == arz.Text.Length || arz.CaretIndex == 0 || string.IsNullOrEmpty(arz.Text)) && aru != null)
                    {
                        e.Handled = true;
                        aru.Focus();
                        return;
                    }
                }
                else if (e.Key == Key.Right)
                {
                    // Right leaves the search box under the mirror condition, at the end of the
                    // text.
                    if (arz.SelectionLength == arz.Text.Length || arz.CaretIndex >= arz.Text.Length || string.IsNullOrEmpty(arz.Text))
                    {
                        e.Handled = true;
                        System.Windows.Controls.Button button = GetFirstEnabledButton();
                        if (button != null)
                        {
                            button.Focus();
                            return;
                        }
                        MoveFocusAfterContainer(arz);
                    }
                }
            }

            internal void SetHeightLimited(bool limited)
            {
                if (limited)
                {
                    ars.MaxHeight = asr;
                    asb.MaxHeight = ass;
                    return;
                }
                ars.MaxHeight = double.PositiveInfinity;
                asb.MaxHeight = double.PositiveInfinity;
            }

            internal void OnGridTextInput(object sender, TextCompositionEventArgs e)
            {
                if (arz != null && !string.IsNullOrEmpty(e.Text))
                {
                    char first = e.Text[0];
                    // Typing a printable character in the grid moves it into the search box and
                    // replaces the box's text; space is excluded because it toggles selection.
                    if (!char.IsControl(first) && first != ' ')
                    {
                        arz.Focus();
                        arz.Text = e.Text;
                        arz.CaretIndex = arz.Text.Length;
                        e.Handled = true;
                    }
                }
            }

            internal void OnFilterKeyDown(object sender, KeyEventArgs e)
            {
                if (e.Key == Key.Down)
                {
                    e.Handled = true;
                    if (asb.Items.Count > 0)
                    {
                        FocusRow(0);
                        return;
                    }
                }
                else if (e.Key == Key.Up)
                {
                    e.Handled = true;
                    arz.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                }
            }

            internal void OnGridKeyDown(object sender, KeyEventArgs e)
            {
                if (e.Key == Key.Enter)
                {
                    e.Handled = true;
                    if (arx.EnableSelecting && asc.Count > 0)
                    {
                        InvokeSelect();
                        return;
                    }
                }
                else if (e.Key == Key.Space || e.Key == Key.Multiply)
                {
                    if (arx.EnableSelecting)
                    {
                        e.Handled = true;
                        // With no focused row, Space acts on row 0.
                        int index = asd >= 0 ? asd : 0;
                        if (index >= 0 && index < asb.Items.Count)
                        {
                            if (arx.MultiSelect)
                            {
                                if (asc.Contains(index))
                                {
                                    asc.Remove(index);
                                }
                                else
                                {
                                    asc.Add(index);
                                }
                                // In multi-select mode Space toggles the row and moves down a row,
                                // so holding Space marks a run of rows; on the last row only the
                                // styles are refreshed.
                                if (index < asb.Items.Count - 1)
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
                                // In single-select mode Space toggles the focused row on or off.
                                if (asc.Contains(index))
                                {
                                    asc.Clear();
                                }
                                else
                                {
                                    asc.Clear();
                                    asc.Add(index);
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
                    if (arx.ButtonDelete)
                    {
                        e.Handled = true;
                        string keys = GetSelectedKeys();
                        string indexes = GetSelectedIndexes();
                        Dictionary<string, string> parameters = new Dictionary<string, string> { { a.dq.byf(), indexes }, { a.dq.byg(), keys } };
                        asa.actionListener?.OnBrowseAction(arx, a.dq.bpx(), parameters);
                        return;
                    }
                }
                else if (e.Key == Key.Escape)
                {
                    if (arx.ButtonCancel)
                    {
                        e.Handled = true;
                        asa.actionListener?.OnBrowseAction(arx, a.dq.bpz(), new Dictionary<string, string>());
                        return;
                    }
                }
                else if (e.Key == Key.Left)
                {
                    if (arx.NavPrev)
                    {
                        e.Handled = true;
                        string keys = GetSelectedKeys();
                        asa.actionListener?.OnBrowseAction(arx, a.dq.bpq(), new Dictionary<string, string> { { a.dq.byg(), keys } });
                        return;
                    }
                }
                else if (e.Key == Key.Right)
                {
                    if (arx.NavNext)
                    {
                        e.Handled = true;
                        string keys = GetSelectedKeys();
                        asa.actionListener?.OnBrowseAction(arx, a.dq.bqb(), new Dictionary<string, string> { { a.dq.byg(), keys } });
                        return;
                    }
                }
                else if (e.Key == Key.PageDown)
                {
                    // PageUp and PageDown scroll the view only while selecting is off; otherwise
                    // the DataGrid handles them.
                    if (!arx.EnableSelecting)
                    {
                        e.Handled = true;
                        GetVisualChild<ScrollViewer>(asb)?.PageDown();
                        return;
                    }
                }
                else if (e.Key == Key.PageUp)
                {
                    if (!arx.EnableSelecting)
                    {
                        e.Handled = true;
                        GetVisualChild<ScrollViewer>(asb)?.PageUp();
                        return;
                    }
                }
                else if (e.Key == Key.Down)
                {
                    e.Handled = true;
                    if (!arx.EnableSelecting)
                    {
                        ScrollViewer scrollViewer = GetVisualChild<ScrollViewer>(asb);
                        // With selecting off, Down scrolls until the bottom of the list and then
                        // moves focus to the buttons or past the container.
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
                        MoveFocusAfterContainer(asb);
                        return;
                    }
                    if (asb.Items.Count == 0)
                    {
                        System.Windows.Controls.Button button = GetFirstEnabledButton();
                        if (button != null)
                        {
                            button.Focus();
                            return;
                        }
                        MoveFocusAfterContainer(asb);
                        return;
                    }
                    int index = asd >= 0 ? asd : 0;
                    if (index < asb.Items.Count - 1)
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
                    MoveFocusAfterContainer(asb);
                }
                else if (e.Key == Key.Up)
                {
                    e.Handled = true;
                    if (!arx.EnableSelecting)
                    {
                        ScrollViewer scrollViewer = GetVisualChild<ScrollViewer>(asb);
                        if (scrollViewer != null && scrollViewer.VerticalOffset > 0d)
                        {
                            scrollViewer.LineUp();
                            return;
                        }
                        if (arz != null)
                        {
                            arz.Focus();
                            arz.SelectAll();
                            return;
                        }
                        MoveFocusBeforeContainer(asb);
                        return;
                    }
                    if (asb.Items.Count == 0)
                    {
                        if (arz != null)
                        {
                            arz.Focus();
                            arz.SelectAll();
                            return;
                        }
                        MoveFocusBeforeContainer(asb);
                        return;
                    }
                    // Up on the first row returns to the search box with its text selected, so
                    // typing replaces the filter.
                    int index = asd >= 0 ? asd : 0;
                    if (index > 0)
                    {
                        FocusRow(index - 1);
                        return;
                    }
                    if (arz != null)
                    {
                        arz.Focus();
                        arz.SelectAll();
                        return;
                    }
                    MoveFocusBeforeContainer(asb);
                }
            }
        }

        private sealed partial class de
        {
            public ComboBox columnCombo;
            public Action<bool> applyColumnType;
            public ComboBox operatorCombo;
            public List<(string, string)> operators;
            public ComboBoxNavigationController navigation;
            public System.Windows.Controls.Button filterButton;
            public TextBox filterBox;
            public BrowseState browse;

            internal void OnColumnSelectionChanged()
            {
                if (columnCombo.SelectedIndex >= 0 && columnCombo.SelectedIndex < browse.art.Count)
                {
                    BrowseColumn column = browse.art[columnCombo.SelectedIndex].Item2;
                    // A column with no DataType is treated as text.
                    bool isText = string.Equals(column.DataType, a.dq.bph(), StringComparison.OrdinalIgnoreCase) || string.IsNullOrEmpty(column.DataType);
                    applyColumnType?.Invoke(isText);
                }
            }

            internal void OnColumnKeyDown(KeyEventArgs e)
            {
                if (e.Key == Key.Right)
                {
                    e.Handled = true;
                    if (browse.aru != null)
                    {
                        browse.aru.Focus();
                        return;
                    }
                }
                else if (e.Key == Key.Down)
                {
                    e.Handled = true;
                    if (browse.arv != null && browse.arv.Items.Count > 0)
                    {
                        browse.arw?.Invoke(0);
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

            internal void OnOperatorKeyDown(KeyEventArgs e)
            {
                if (e.Key == Key.Left)
                {
                    e.Handled = true;
                    if (browse.ary != null)
                    {
                        browse.ary.Focus();
                        return;
                    }
                }
                else if (e.Key == Key.Right)
                {
                    e.Handled = true;
                    if (browse.arz != null)
                    {
                        browse.arz.Focus();
                        browse.arz.SelectAll();
                        return;
                    }
                }
                else if (e.Key == Key.Down)
                {
                    e.Handled = true;
                    if (browse.arv != null && browse.arv.Items.Count > 0)
                    {
                        browse.arw?.Invoke(0);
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

            internal void PopulateOperators(bool isText)
            {
                operatorCombo.Items.Clear();
                // Non-text columns get only the operators kept by IsNotReservedKey.
                foreach ((string, string) entry in isText ? operators : operators.Where(StaticHandlers.Instance.IsNotReservedKey).ToList())
                {
                    ComboBoxItem item = navigation.CreateComboBoxItem(entry.Item2, entry.Item1);
                    operatorCombo.Items.Add(item);
                }
                // A filter operator saved on arx takes priority over the default for the column
                // type; an operator that is not in the list falls back to the first item.
                string selectedOperator = isText ? a.dq.bpd() : a.dq.bon();
                if (browse.arx.FilterOperator != FilterOperators.Undefined)
                {
                    selectedOperator = browse.arx.FilterOperator.ToString();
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
                operatorCombo.SelectedIndex = selectedIndex >= 0 ? selectedIndex : 0;
                navigation.UpdateSelectedItemDisplay();
            }
        }
    }
}
