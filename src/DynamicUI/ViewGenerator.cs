using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using DynamicUIFunctions = Galdemex.Windows.DynamicUI.DynamicUIFunctions;
using Galdemex.Windows.Services;

namespace Galdemex.Windows.DynamicUI
{
    public partial class ViewGenerator
    {
        
        /// <summary>
        /// Builds the record-list view for one Browse: optional heading, optional filter row, the
        /// record table and a button row. The returned container's MinWidth and MinHeight are
        /// derived from which of these parts exist, and it is registered in fillContainers so the
        /// layout pass can stretch it.
        /// </summary>
        private UIElement CreateBrowse(Browse e) {
            var browseContainer = new BrowseContainer
            {
                Tag = e.Id,
                Model = e,
                Focusable = false
            };

            // Layout rows: [Text(if any)], [Filter(if RowFilter)], [Table], [Buttons]
            browseContainer.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); // Text
            // Auto rows with no children take no space, so the heading and filter rows can stay
            // defined even when they are not built, and the table and buttons always keep rows 2
            // and 3.
            browseContainer.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); // Filter
            // The table takes all remaining height; the other rows size to their content.
            browseContainer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }); // Table
            browseContainer.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); // Buttons

            // Minimum width: at least 250
            int minWidth = 250;

            // 1. Text (optional)
            if (!string.IsNullOrEmpty(e.Text))
            {
                var editInfoTextBlock = new TextBlock
                {
                    Text = e.Text,
                    TextWrapping = TextWrapping.Wrap,
                    FontSize = 16,
                    FontWeight = FontWeights.Bold,
                    Margin = new Thickness(0, 0, 0, 6)
                };
                Grid.SetRow(editInfoTextBlock, 0);
                browseContainer.Children.Add(editInfoTextBlock);
            }

            // 2. Filters per column (if RowFilter is enabled)
            var visibleColumns = new List<(int originalIndex, BrowseColumn column)>();
            // Starts at 1, so column 0 never gets a visible table column or a filter entry.
            // originalIndex keeps the position in e.Columns, which the cell binding and the saved
            // filter column both rely on.
            for (int i = 1; i < e.Columns.Count; i++) {
                var col = e.Columns[i];
                if (!col.Invisible) {
                    visibleColumns.Add((i, col));
                }
            }
            
            // These stay null when no filter row is built. Later handlers test them
            // (browseFilterInput, applyFilterText, okButton) before use.
            TextBox browseFilterInput = null;
            ComboBox browseColumnSelector = null;
            ComboBox browseOperatorSelector = null;
            // Set only when the filter row exists; the table's PreviewTextInput forwards typing
            // only while this is non-null.
            Action<string> applyFilterText = null;
            Action<int> selectRow = null;
            DataGrid browseGrid = null;
            System.Windows.Controls.Button okButton = null;
            System.Windows.Controls.Button prevButton = null;
            System.Windows.Controls.Button nextButton = null;
            
            // Both lists are filled here but not read within this method.
            var buttonsInMainGrid = new List<System.Windows.Controls.Button>();
            var buttonsInNavigationGrid = new List<System.Windows.Controls.Button>();
            
            // With no visible columns there is nothing to filter on, so the filter row is skipped
            // even if RowFilter is set.
            if (e.RowFilter && visibleColumns.Count > 0) {

                // The filter row holds three side-by-side controls, so it needs more width than
                // the base 250.
                minWidth = Math.Max(minWidth, 320);

                // Grid for filters: 3 columns (column selector, operator selector, input + X)
                var filterContainer = new Grid
                {
                    Margin = new Thickness(0, 0, 0, UiDimensions.ElementMarginVertical),
                    HorizontalAlignment = HorizontalAlignment.Stretch
                };
                // Three equal star columns, so each control gets a third of the row.
                filterContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                filterContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                filterContainer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                // ComboBox for selecting column
                var columnSelector = new ComboBox
                {
                    MinHeight = UiDimensions.StandardControlHeight,
                    Height = UiDimensions.StandardControlHeight,
                    FontSize = UiDimensions.FontSize,
                    Margin = new Thickness(0, 0, UiDimensions.HorizontalGap / 2, 0),
                    VerticalContentAlignment = VerticalAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    Focusable = true
                };
                browseColumnSelector = columnSelector;

                // Declared before the navigation controller so the Escape handler can capture it.
                // It is assigned the local function further down; until then the ?. call does
                // nothing.
                Action<bool> filterActionWithColumnType = null;

                // Initialize ComboBoxNavigationController (must be before populating combobox)
                var columnSelectorNav = new ComboBoxNavigationController(
                    columnSelector,
                    () => columnSelector.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next)), // Enter moves to next element
                    (args) => filterActionWithColumnType?.Invoke(IsSelectedColumnLogical()) // Escape resets filter
                );

                // Each item's tag is the column's original index in e.Columns, not its position in
                // the selector.
                for (int i = 0; i < visibleColumns.Count; i++) {
                    var (originalIndex, column) = visibleColumns[i];
                    var item = columnSelectorNav.CreateComboBoxItem(
                        column.Caption ?? Services.LocalizationService.GetString("Browse"),
                        originalIndex
                    );
                    columnSelector.Items.Add(item);
                }
                
                // Restore last selected column for this Browse, or the server's filter column when
                // none is saved
                int defaultColumnIndex = 0;
                int savedColumnIndex = BrowseFilterSettings.GetLastColumnIndex(e.Id);
                // If that column index is not among the visible columns, FindIndex returns -1
                // and the first visible column stays selected.
                int foundIndex = visibleColumns.FindIndex(vc => vc.originalIndex == (savedColumnIndex >= 0 ? savedColumnIndex : e.FilterColumn));
                if (foundIndex >= 0) {
                    defaultColumnIndex = foundIndex;
                }
                
                // Set after all items are added; setting it earlier would point at an index that
                // does not exist yet.
                columnSelector.SelectedIndex = defaultColumnIndex;
                
                // Ensure the ComboBox displays the saved value correctly
                columnSelectorNav.UpdateSelectedItemDisplay();

                // ComboBox for selecting comparison operator
                var operatorSelector = new ComboBox
                {
                    MinHeight = UiDimensions.StandardControlHeight,
                    Height = UiDimensions.StandardControlHeight,
                    FontSize = UiDimensions.FontSize,
                    Margin = new Thickness(UiDimensions.HorizontalGap / 2, 0, UiDimensions.HorizontalGap / 2, 0),
                    VerticalContentAlignment = VerticalAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    Focusable = true
                };
                // Its items are not filled here. FilterActionWithColumnType fills them later,
                // because the list depends on the column's data type.
                browseOperatorSelector = operatorSelector;

                // Initialize operator ComboBoxNavigationController
                var operatorSelectorNav = new ComboBoxNavigationController(operatorSelector,
                    () => (Keyboard.FocusedElement as UIElement)?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next)),
                    (args) => filterActionWithColumnType?.Invoke(IsSelectedColumnLogical()));

                // Operator items (10 operators)
                var operators = new List<(string displayName, string value)>
                {
                    (Services.LocalizationService.GetString("BrowseFilterOperatorEqual"), Services.LocalizationService.GetString("BrowseOperatorEqual")),
                    (Services.LocalizationService.GetString("BrowseFilterOperatorNotEqual"), Services.LocalizationService.GetString("BrowseOperatorNotEqual")),
                    (Services.LocalizationService.GetString("BrowseFilterOperatorLike"), Services.LocalizationService.GetString("BrowseOperatorLike")),
                    (Services.LocalizationService.GetString("BrowseFilterOperatorNotLike"), Services.LocalizationService.GetString("BrowseOperatorNotLike")),
                    (Services.LocalizationService.GetString("BrowseFilterOperatorBeginWith"), Services.LocalizationService.GetString("BrowseOperatorBeginWith")),
                    (Services.LocalizationService.GetString("BrowseFilterOperatorEndWith"), Services.LocalizationService.GetString("BrowseOperatorEndWith")),
                    (Services.LocalizationService.GetString("BrowseFilterOperatorContain"), Services.LocalizationService.GetString("BrowseOperatorContaining")),
                    (Services.LocalizationService.GetString("BrowseFilterOperatorNotContain"), Services.LocalizationService.GetString("BrowseOperatorNotContaining")),
                    (Services.LocalizationService.GetString("BrowseFilterOperatorGreaterThan"), Services.LocalizationService.GetString("BrowseOperatorGreaterThan")),
                    (Services.LocalizationService.GetString("BrowseFilterOperatorSmallerThainOrEqual"), Services.LocalizationService.GetString("BrowseOperatorSmallerThainOrEqual"))
                };

                // Points the Escape handlers of both selectors at the operator refill. They call
                // it for the column now selected.
                filterActionWithColumnType = FilterActionWithColumnType;

                // Container for input and X button
                var filterInputContainer = new Grid
                {
                    MinHeight = UiDimensions.StandardControlHeight,
                    Height = UiDimensions.StandardControlHeight,
                    Margin = new Thickness(UiDimensions.HorizontalGap / 2, 0, 0, 0),
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Center
                };

                // Text input
                var filterInput = new TextBox
                {
                    Text = e.FilterValue ?? "",
                    MinHeight = UiDimensions.StandardControlHeight,
                    Height = UiDimensions.StandardControlHeight,
                    FontSize = UiDimensions.FontSize,
                    VerticalAlignment = VerticalAlignment.Center,
                    VerticalContentAlignment = VerticalAlignment.Center,
                    Padding = new Thickness(6, 0, 26, 0), // Right padding for X button
                    HorizontalAlignment = HorizontalAlignment.Stretch // Fill width
                };
                // The reset button and the table handlers below all work through this TextBox.
                browseFilterInput = filterInput;
                ConfigureFilterTextBox(filterInput);

                // X button for reset (inside input field)
                var resetFilterButton = new System.Windows.Controls.Button
                {
                    Style = Application.Current?.FindResource(a.dq.bnz()) as Style,
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(0, 0, 4, 0),
                    Focusable = false,
                    Visibility = string.IsNullOrEmpty(filterInput.Text) ? Visibility.Collapsed : Visibility.Visible
                };

                // Keeps the X button hidden whenever the box is empty, including after Clear() and
                // after text is appended from the table.
                filterInput.TextChanged += (s, ev) => {
                    resetFilterButton.Visibility = string.IsNullOrEmpty(filterInput.Text) ? Visibility.Collapsed : Visibility.Visible;
                };

                // Clearing raises TextChanged, which hides the button again. The button itself is
                // not focusable, so focus is moved back to the box explicitly.
                resetFilterButton.Click += (s, ev) => {
                    filterInput.Clear();
                    filterInput.Focus(); // Return focus to input field
                };

                // Typing in the table continues in the filter input
                applyFilterText = (text) => {
                    // Focus moves first so the user keeps typing in the box. The caret is then
                    // moved to the end, because assigning Text resets the caret position.
                    filterInput.Focus();
                    filterInput.Text += text;
                    filterInput.CaretIndex = filterInput.Text.Length;
                };

                // Initialize with column type checking
                if (visibleColumns.Count > 0)
                {
                    // Uses the column restored above, so the operator list matches the column
                    // shown at start-up. A column with an empty DataType is treated as text.
                    var firstColumn = visibleColumns[defaultColumnIndex].column;
                    bool isLogical = string.Equals(firstColumn.DataType, a.dq.bph(), StringComparison.OrdinalIgnoreCase);
                    // Fills the operator selector at build time; later it is refilled when the
                    // column changes and through the Escape handlers.
                    FilterActionWithColumnType(isLogical);
                }
                columnSelector.SelectionChanged += (s, ev) => FilterActionWithColumnType(IsSelectedColumnLogical());

                // The X button is added after the TextBox, so it draws on top of the input's right
                // padding.
                filterInputContainer.Children.Add(filterInput);
                filterInputContainer.Children.Add(resetFilterButton);

                // Add to container
                Grid.SetColumn(columnSelector, 0);
                Grid.SetColumn(operatorSelector, 1);
                Grid.SetColumn(filterInputContainer, 2);

                filterContainer.Children.Add(columnSelector);
                filterContainer.Children.Add(operatorSelector);
                filterContainer.Children.Add(filterInputContainer);

                Grid.SetRow(filterContainer, 1);
                browseContainer.Children.Add(filterContainer);

                // Fills the operator selector for the column type and restores the saved operator
                void FilterActionWithColumnType(bool isLogical)
                {
                    // Rebuilds the list from scratch each call, so the previous selection is lost
                    // and is chosen again below.
                    operatorSelector.Items.Clear();
                    // Logical columns get only the first two operators (equal and not equal).
                    var availableOperators = isLogical ? operators.Take(2) : operators;
                    foreach (var (displayName, value) in availableOperators) {
                        operatorSelector.Items.Add(operatorSelectorNav.CreateComboBoxItem(displayName, value));
                    }

                    // Reads the saved operator for the column currently selected in the combo box.
                    int savedOperatorIndex = BrowseFilterSettings.GetLastOperatorIndex(
                        columnSelector.SelectedItem is ComboBoxItem { Tag: int selectedColumn } ? selectedColumn : -1);

                    // Priority: the operator sent with the Browse, if it is in the current list;
                    // then the saved index, if it is in range; otherwise index 2, or the last item
                    // when there are fewer than 3. For a logical column that is Min(2, 1) = 1.
                    int operatorIndex = -1;
                    if (e.FilterOperator != FilterOperators.Undefined) {
                        for (int i = 0; i < operatorSelector.Items.Count; i++) {
                            if (operatorSelector.Items[i] is ComboBoxItem opItem &&
                                opItem.Tag?.ToString() == e.FilterOperator.ToString()) {
                                operatorIndex = i;
                                break;
                            }
                        }
                    }
                    // When e.FilterOperator is not in the list (for example a text operator on a
                    // logical column), the fallback below is used.
                    if (operatorIndex < 0) {
                        operatorIndex = savedOperatorIndex >= 0 && savedOperatorIndex < operatorSelector.Items.Count
                            ? savedOperatorIndex
                            : Math.Min(2, operatorSelector.Items.Count - 1);
                    }
                    operatorSelector.SelectedIndex = operatorIndex;
                    operatorSelectorNav.UpdateSelectedItemDisplay();
                }

                // The same logical test as at start-up, for the column now selected.
                bool IsSelectedColumnLogical()
                {
                    return columnSelector.SelectedIndex >= 0
                        && string.Equals(visibleColumns[columnSelector.SelectedIndex].column.DataType, a.dq.bph(), StringComparison.OrdinalIgnoreCase);
                }
            }

            // 3. DataGrid
            var dataGrid = new DataGrid
            {
                AutoGenerateColumns = false,
                IsReadOnly = true,
                SelectionMode = e.MultiSelect ? DataGridSelectionMode.Extended : DataGridSelectionMode.Single,
                HeadersVisibility = DataGridHeadersVisibility.Column,
                CanUserAddRows = false,
                RowHeight = UiDimensions.BrowseRowHeight, // Unified row height
                FontSize = UiDimensions.FontSize, // Unified font size
                GridLinesVisibility = DataGridGridLinesVisibility.All,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
                ColumnWidth = DataGridLength.Auto,
                Background = Brushes.Transparent,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                CanUserSortColumns = e.EnableSorting,
                SnapsToDevicePixels = true,
                UseLayoutRounding = true
            };

            // Lets touch panning scroll the table in both directions.
            ScrollViewer.SetPanningMode(dataGrid, PanningMode.Both);
            browseGrid = dataGrid;

            // isDark is the owner's mode and isDarkTheme the application's. Some colour helpers
            // also take the owner's seed colour, others only isDark.
            bool isDark = IsDarkMode();
            bool isDarkTheme = IsDarkTheme();
            Color seedColor = (actionListener as IThemeContext)?.SeedColor ?? ThemeManager.CurrentSeedColor;
            
            // Header colours: configured brush, otherwise theme default
            var configuredHeaderBackground = this.GetConfiguredBrush(a.dq.bca());
            // A configured brush always wins over the theme colour. The same pattern is used for
            // every table colour below.
            var headerBackground = configuredHeaderBackground ?? new SolidColorBrush(AppTheme.ColorsGen.TableHeaderBackground(isDark, seedColor));
            
            var configuredHeaderForeground = this.GetConfiguredBrush(a.dq.bcb());
            var headerForeground = configuredHeaderForeground ?? new SolidColorBrush(AppTheme.ColorsGen.TableHeaderForeground(isDark));
            
            var headerBorder = this.GetConfiguredBrush(a.dq.bcc());
            if (headerBorder == null)
            {
                headerBorder = new SolidColorBrush(AppTheme.ColorsGen.TableGridLines(isDark, seedColor));
            }
            
            // One brush is used for the grid lines, the outer border and the header borders, so
            // they always match.
            var gridLinesBrush = headerBorder;
            
            // Apply grid lines colour to DataGrid
            dataGrid.HorizontalGridLinesBrush = gridLinesBrush;
            dataGrid.VerticalGridLinesBrush = gridLinesBrush;
            dataGrid.BorderBrush = gridLinesBrush;
            dataGrid.BorderThickness = new Thickness(2);
            
            // Based on the application's header style, so template and theme setters are kept and
            // only these values are overridden.
            var headerTextStyle = new Style(typeof(DataGridColumnHeader))
            {
                BasedOn = Application.Current?.FindResource(typeof(DataGridColumnHeader)) as Style
            };
            headerTextStyle.Setters.Add(new Setter(System.Windows.Controls.Control.BackgroundProperty, headerBackground));
            headerTextStyle.Setters.Add(new Setter(System.Windows.Controls.Control.ForegroundProperty, headerForeground));
            headerTextStyle.Setters.Add(new Setter(System.Windows.Controls.Control.BorderBrushProperty, gridLinesBrush));
            // Right and bottom borders only: adjacent headers share a 1-pixel divider, and the
            // thicker bottom edge separates the header from the rows.
            headerTextStyle.Setters.Add(new Setter(System.Windows.Controls.Control.BorderThicknessProperty, new Thickness(0, 0, 1, 2)));
            headerTextStyle.Setters.Add(new Setter(System.Windows.Controls.Control.PaddingProperty, new Thickness(8, 4, 8, 4)));
            headerTextStyle.Setters.Add(new Setter(System.Windows.Controls.Control.FontWeightProperty, FontWeights.Bold));
            headerTextStyle.Setters.Add(new Setter(FrameworkElement.HeightProperty, UiDimensions.BrowseHeaderHeight)); // Unified header height
            headerTextStyle.Setters.Add(new Setter(System.Windows.Controls.Control.VerticalContentAlignmentProperty, VerticalAlignment.Center));
            dataGrid.ColumnHeaderStyle = headerTextStyle;
            
            // Track which rows are colored during search
            var searchColoredRows = new HashSet<int>(); // indices of rows that were colored
            // Track which row is in inverted color because of key navigation (Up/Down)
            int keyboardNavigatedRowIndex = -1;

            // =============================
            // Create cell style
            // =============================
            var cellStyle = new Style(typeof(DataGridCell));
            // Cells stay transparent in every state, so the row background set in LoadingRow and
            // on focus change is what shows.
            cellStyle.Setters.Add(new Setter(System.Windows.Controls.Control.BackgroundProperty, Brushes.Transparent));
            cellStyle.Setters.Add(new Setter(System.Windows.Controls.Control.BorderThicknessProperty, new Thickness(0)));
            // Removes the dashed focus rectangle on cells; the selected row is shown by its own
            // colour instead.
            cellStyle.Setters.Add(new Setter(FrameworkElement.FocusVisualStyleProperty, (Style)null));
            
            var cellSelectedTrigger = new Trigger
            {
                Property = DataGridCell.IsSelectedProperty,
                Value = true
            };
            // Overrides the default selection highlight, which would otherwise hide the row
            // colouring.
            cellSelectedTrigger.Setters.Add(new Setter(System.Windows.Controls.Control.BackgroundProperty, Brushes.Transparent));
            cellSelectedTrigger.Setters.Add(new Setter(System.Windows.Controls.Control.BorderThicknessProperty, new Thickness(0)));
            cellStyle.Triggers.Add(cellSelectedTrigger);
            
            var cellFocusedTrigger = new Trigger
            {
                Property = UIElement.IsFocusedProperty,
                Value = true
            };
            cellFocusedTrigger.Setters.Add(new Setter(System.Windows.Controls.Control.BackgroundProperty, Brushes.Transparent));
            cellFocusedTrigger.Setters.Add(new Setter(System.Windows.Controls.Control.BorderThicknessProperty, new Thickness(0)));
            cellStyle.Triggers.Add(cellFocusedTrigger);
            
            dataGrid.CellStyle = cellStyle;
            
            // =============================
            // Create row style
            // =============================
            var rowStyle = new Style(typeof(DataGridRow))
            {
                BasedOn = Application.Current?.FindResource(typeof(DataGridRow)) as Style
            };
            // Removes the dashed focus rectangle around the whole row.
            rowStyle.Setters.Add(new Setter(FrameworkElement.FocusVisualStyleProperty, (Style)null));

            var rowSelectedTrigger = new Trigger
            {
                Property = DataGridRow.IsSelectedProperty,
                Value = true
            };
            // The selected colour is set directly on the row in LoadingRow, SelectionChanged and
            // IsKeyboardFocusWithinChanged, not through this trigger.
            rowSelectedTrigger.Setters.Add(new Setter(System.Windows.Controls.Control.BackgroundProperty, Brushes.Transparent));
            rowStyle.Triggers.Add(rowSelectedTrigger);

            dataGrid.RowStyle = rowStyle;
            
            // Horizontal scroll on Shift + mouse wheel
            dataGrid.PreviewMouseWheel += (s, mouseEvent) => {
                // Works only if the grid template has a part named DG_ScrollViewer. Otherwise the
                // wheel event passes through unchanged.
                if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0
                    && s is DataGrid grid
                    && grid.Template?.FindName("DG_ScrollViewer", grid) is ScrollViewer sv) {
                    // Wheel down (negative Delta) scrolls right by 50, wheel up scrolls left by
                    // 50.
                    double delta = mouseEvent.Delta < 0 ? 50 : -50;
                    sv.ScrollToHorizontalOffset(sv.HorizontalOffset + delta);
                    mouseEvent.Handled = true;
                }
            };
            
            // Create columns with correct formatting and alignment
            foreach (var (i, column) in visibleColumns) {
                string header = column.Caption ?? "";
                // The sort arrow is only text in the caption. It does not track sorting the user
                // does by clicking the header.
                if (string.Equals(column.Sorting, a.dq.bpi(), StringComparison.OrdinalIgnoreCase))
                {
                    // Ascending sorting - arrow up
                    header = $"{header} ▲";
                }
                else if (string.Equals(column.Sorting, a.dq.bpk(), StringComparison.OrdinalIgnoreCase))
                {
                    // Descending sorting - arrow down
                    header = $"{header} ▼";
                }
                
                // The binding path is built from the column's original index i, so hidden columns
                // do not shift which cell value each column shows.
                var dataGridColumn = new DataGridTextColumn
                {
                    Header = header,
                    Binding = new System.Windows.Data.Binding($"{a.dq.bpm()}{i}{a.dq.bnt()}"),
                    Width = DataGridLength.Auto
                };

                // Apply style to all cells - control padding and alignment
                var cellStyle2 = new Style(typeof(TextBlock));
                // This style is for the TextBlock inside the cell, not the cell itself.
                cellStyle2.Setters.Add(new Setter(TextBlock.VerticalAlignmentProperty, VerticalAlignment.Center));
                // Matches the header padding of 8,4,8,4 so cell text lines up under the caption.
                cellStyle2.Setters.Add(new Setter(TextBlock.PaddingProperty, new Thickness(8, 4, 8, 4))); // Same padding as header
                
                // Cell alignment based on column DataType
                if (IsRightAlignedColumn(column.DataType)) {
                    cellStyle2.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Right));
                }
                
                dataGridColumn.ElementStyle = cellStyle2;
                
                dataGrid.Columns.Add(dataGridColumn);
            }

            // Record column number
            int recordColumnIndex = -1;
            // Scans all columns, hidden ones included, and takes the first match. If none matches,
            // the index stays -1 and the selected value is an empty string.
            for (int i = 0; i < e.Columns.Count; i++) {
                var col = e.Columns[i];
                if (string.Equals(col.Type, a.dq.bpn(), StringComparison.OrdinalIgnoreCase) ||
                    (col.Caption != null && col.Caption.EndsWith(a.dq.bpo(), StringComparison.OrdinalIgnoreCase))) {
                    recordColumnIndex = i;
                    break;
                }
            }

            var backgroundBrush = this.GetConfiguredBrush(a.dq.bby()) ?? new SolidColorBrush(AppTheme.ColorsGen.TableBackground(isDark));
            var alternatingBrush = this.GetConfiguredBrush(a.dq.bbz()) ?? new SolidColorBrush(AppTheme.ColorsGen.TableRowAlt(isDark));
            var foregroundBrush = this.GetConfiguredBrush(a.dq.bax()) ?? new SolidColorBrush(AppTheme.ColorsGen.TextPrimary(isDark));
            var selectedBrush = this.GetConfiguredBrush(a.dq.bcj()) ?? new SolidColorBrush(AppTheme.ColorsGen.TableSelected(isDark, seedColor));
            var selectedUnfocusedBrush = this.GetConfiguredBrush(a.dq.bck()) ?? new SolidColorBrush(AppTheme.ColorsGen.TableSelectedFocus(isDark, seedColor));
            // Selected text is white in light mode and black in dark mode unless a brush is
            // configured.
            var selectedForegroundBrush = this.GetConfiguredBrush(a.dq.bcl()) ?? (!isDark ? Brushes.White : Brushes.Black);
            
            var hoverBrush = this.GetConfiguredBrush(a.dq.bch()) ?? foregroundBrush;

            // =============================
            // Handle LoadingRow event - set row colours
            // =============================
            dataGrid.LoadingRow += (s, args) =>
            {
                // Rows are recycled while scrolling, so the colour is set again each time a row is
                // loaded.
                ColorRow(args.Row);
            };

            // Returns the record-column cell of the selected row. It returns an empty string when
            // there is no selection, no record column, or the row has fewer cells than that index.
            // With multiSelect, the cells of all selected rows are joined in row order.
            browseContainer.GetSelectedValuesFunc = () => {
                if (e.MultiSelect) {
                    return string.Join(a.dq.bye(), e.Rows
                        .Where(row => recordColumnIndex >= 0 && recordColumnIndex < row.Values.Count && dataGrid.SelectedItems.Contains(row))
                        .Select(row => row.Values[recordColumnIndex]));
                }
                if (recordColumnIndex >= 0
                    && dataGrid.SelectedItem is BrowseRow row
                    && recordColumnIndex < row.Values.Count) {
                    return row.Values[recordColumnIndex];
                }
                return string.Empty;
            };

            // Out-of-range indices are ignored, so calling this on an empty table does nothing.
            selectRow = (index) => {
                if (index >= 0 && index < dataGrid.Items.Count) {
                    dataGrid.SelectedIndex = index;
                    dataGrid.ScrollIntoView(dataGrid.Items[index]);
                }
            };

            // Listen for selection and mouse clicks
            dataGrid.PreviewMouseLeftButtonDown += (s, mouseEvent) => {
                // Takes focus on click only when focus is elsewhere, so the focus colour change
                // below fires.
                if (!dataGrid.IsKeyboardFocusWithin) {
                    dataGrid.Focus();
                }
            };
            // OK stays in step with the selection: it is enabled only while a row is selected and
            // selecting is allowed. The rows that left or joined the selection are recoloured.
            dataGrid.SelectionChanged += (s, selectionEvent) => {
                UpdateOkButtonState();
                foreach (var item in selectionEvent.RemovedItems.Cast<object>().Concat(selectionEvent.AddedItems.Cast<object>())) {
                    if (dataGrid.ItemContainerGenerator.ContainerFromItem(item) is DataGridRow row) {
                        ColorRow(row);
                    }
                }
            };
            dataGrid.CurrentCellChanged += (s, cellEvent) => {
                // IndexOf returns -1 when there is no current item.
                keyboardNavigatedRowIndex = dataGrid.Items.IndexOf(dataGrid.CurrentItem);
            };

            if (e.EnableSorting) {
                dataGrid.Sorting += (s, sortEvent) => {
                    // Sorting reorders the rows, so the stored row index no longer refers to the
                    // same record.
                    keyboardNavigatedRowIndex = -1;
                };
            }
            
            // Set source
            dataGrid.ItemsSource = e.Rows;
            
            // Runs before the buttons are built, so okButton is still null here and this call has
            // no effect. The OK button's starting state comes from its definition.
            UpdateOkButtonState();

            // Colours the selected row by focus state: selectedBrush while the table has keyboard
            // focus, selectedUnfocusedBrush otherwise. It only applies if the row's container
            // exists, so a row that is scrolled out of view is not recoloured.
            dataGrid.IsKeyboardFocusWithinChanged += (s, focusEvent) => {
                if (dataGrid.SelectedItem != null
                    && dataGrid.ItemContainerGenerator.ContainerFromItem(dataGrid.SelectedItem) is DataGridRow selectedRow) {
                    selectedRow.Background = focusEvent.NewValue is true ? selectedBrush : selectedUnfocusedBrush;
                    selectedRow.Foreground = selectedForegroundBrush;
                }
            };

            browseContainer.Focusable = false;
            browseContainer.GotFocus += (s, focusEvent) => {
                // Only focus on the container itself is passed on; focus arriving from a child
                // already went where it belongs.
                if (ReferenceEquals(focusEvent.OriginalSource, browseContainer)) {
                    dataGrid.Focus();
                }
            };
            dataGrid.GotFocus += (s, focusEvent) => {
                // Selects the first row when the table gets focus with nothing selected, so Enter
                // and OK have a row to act on.
                if (dataGrid.SelectedIndex < 0 && dataGrid.Items.Count > 0) {
                    selectRow?.Invoke(0);
                }
            };

            dataGrid.Loaded += (s, loadedEvent) => {
                if (dataGrid.SelectedItem != null) {
                    // Brings a selection made before load into view.
                    dataGrid.ScrollIntoView(dataGrid.SelectedItem);
                }
            };

            if (browseFilterInput != null) {
                browseFilterInput.PreviewKeyDown += (s, keyEventArgs) => {
                    // Down arrow from the filter moves into the table, at the current row or row 0
                    // when nothing is selected. The table focus handler's own first-row selection
                    // is then not needed.
                    if (keyEventArgs.Key == Key.Down && dataGrid.Items.Count > 0) {
                        selectRow?.Invoke(Math.Max(dataGrid.SelectedIndex, 0));
                        dataGrid.Focus();
                        keyEventArgs.Handled = true;
                    }
                };
            }

            // Browse table
            Grid.SetRow(dataGrid, 2);
            browseContainer.Children.Add(dataGrid);

            // Button panel

            var navigationButtonDefinitions = new System.Collections.Generic.List<(string label, string action, bool isEnabled, bool isDefault)>();
            // If either prev or next is wanted, both buttons are created. The unwanted one is
            // added disabled, which keeps the layout symmetric.
            bool hasNavigationButtons = e.NavPrev || e.NavNext;

            // First button – the prev-record button on the left
            if (hasNavigationButtons)
            {
                navigationButtonDefinitions.Add((a.dq.bpp(), a.dq.bpq(), e.NavPrev, false));
            }

            // OK button
            if (e.ButtonOK)
            {
                // Created with isDefault = true, so this is the button Enter in the table
                // triggers. It starts disabled here, because searchColoredRows is always empty at
                // this point. After that, the selection handler sets whether it is enabled.
                navigationButtonDefinitions.Add((
                    Services.LocalizationService.GetString("OK"), 
                    a.dq.bps(), 
                    e.EnableSelecting && searchColoredRows.Count > 0, 
                    true
                ));
            }

            if (e.ButtonNew) {
                navigationButtonDefinitions.Add((a.dq.bpt(), a.dq.bpu(), true, false));
            }

            if (e.ButtonCustom) {
                navigationButtonDefinitions.Add((e.ButtonCustomLabel ?? a.dq.bpv(), a.dq.bpw(), true, false));
            }

            if (e.ButtonDelete) {
                navigationButtonDefinitions.Add((a.dq.bhn(), a.dq.bpx(), true, false));
            }

            if (e.ButtonCancel) {
                navigationButtonDefinitions.Add((a.dq.bpy(), a.dq.bpz(), true, false));
            }

            // Last button - the next-record button on the right
            if (hasNavigationButtons)
            {
                navigationButtonDefinitions.Add((a.dq.bqa(), a.dq.bqb(), e.NavNext, false));
            }

            bool hasButtonsGrid = navigationButtonDefinitions.Count > 0;
            if (hasButtonsGrid) {
                // Each button column has a minimum width of 60. For example, 7 buttons need 420,
                // which is more than the base 250 or 320.
                minWidth = Math.Max(minWidth, navigationButtonDefinitions.Count * 60);

                var buttonPanel = new Grid
                {
                    Margin = new Thickness(0, UiDimensions.ElementMarginVertical, 0, 0)
                };

                for (int i = 0; i < navigationButtonDefinitions.Count; i++) {
                    buttonPanel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), MinWidth = 60 });

                    var definition = navigationButtonDefinitions[i];
                    var buttonText = new TextBlock
                    {
                        Text = definition.label,
                        TextWrapping = TextWrapping.Wrap,
                        TextAlignment = TextAlignment.Center,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center,
                        FontWeight = FontWeights.Bold
                    };

                    // Outer margins are 0 on the first and last button, so the row lines up with
                    // the table edges, and inner gaps are split in half on each side.
                    var button = new System.Windows.Controls.Button
                    {
                        Content = buttonText,
                        Padding = UiDimensions.ButtonPadding,
                        Margin = new Thickness(
                            i == 0 ? 0 : UiDimensions.HorizontalGap / 2,
                            0,
                            i == navigationButtonDefinitions.Count - 1 ? 0 : UiDimensions.HorizontalGap / 2,
                            0),
                        FontSize = UiDimensions.FontSize,
                        MinHeight = UiDimensions.StandardControlHeight,
                        IsEnabled = definition.isEnabled,
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        VerticalAlignment = VerticalAlignment.Stretch
                    };

                    if (definition.isDefault) {
                        okButton = button;
                    }

                    // Save the prev-record and next-record buttons, the others go to the main grid
                    if (definition.action == a.dq.bpq()) {
                        prevButton = button;
                    }
                    else if (definition.action == a.dq.bqb()) {
                        nextButton = button;
                    }
                    else {
                        buttonsInMainGrid.Add(button);
                    }

                    buttonsInNavigationGrid.Add(button);

                    // The handlers capture this iteration's definition, so each button runs its
                    // own action.
                    button.Click += (s, ev) => DynamicUIFunctions.ExecuteButtonByName(e.Id, definition.action);
                    // Enter runs the action directly and marks the key handled, so it does not
                    // also reach default-button handling.
                    button.PreviewKeyDown += (s, keyEventArgs) => {
                        if (keyEventArgs.Key == Key.Enter) {
                            DynamicUIFunctions.ExecuteButtonByName(e.Id, definition.action);
                            keyEventArgs.Handled = true;
                        }
                    };

                    Grid.SetColumn(button, i);
                    buttonPanel.Children.Add(button);
                }

                Grid.SetRow(buttonPanel, 3);
                browseContainer.Children.Add(buttonPanel);
            }

            // Selected once the rows and the OK button exist, so the selection handler enables OK.
            if (e.SelectFirstRow && e.EnableSelecting) {
                selectRow(0);
            }

            bool hasHeading = !string.IsNullOrEmpty(e.Text);
            bool hasFilter = e.RowFilter && visibleColumns.Count > 0;
            
            // Calculate grid minimum height - header + 2 rows
            double gridMinHeight = UiDimensions.BrowseHeaderHeight + 2 * dataGrid.RowHeight;
            
            double minHeight = gridMinHeight;
            // Fixed allowance for the bold 16-pt heading on one line. A heading that wraps to more
            // lines is not counted.
            if (hasHeading) minHeight += 28;
            // The filter and button rows each add one control height plus their vertical margin.
            if (hasFilter) minHeight += UiDimensions.StandardControlHeight + UiDimensions.ElementMarginVertical;
            if (hasButtonsGrid) minHeight += UiDimensions.StandardControlHeight + UiDimensions.ElementMarginVertical;

            dataGrid.MinHeight = gridMinHeight;
            browseContainer.MinHeight = minHeight;

            fillContainers.Add(new ViewGenerator.FillLayoutInfo
            {
                Element = browseContainer,
                MinHeight = minHeight,
                ApplyMode = (_) => FillContainerDimension(browseContainer, _)
            });

            // Typing in the table goes to the filter input
            dataGrid.PreviewTextInput += (s, textEvent) => {
                // Only characters that are not whitespace are forwarded, so Space still reaches
                // the grid. When there is no filter, typing goes to the grid as usual.
                if (applyFilterText != null && !string.IsNullOrWhiteSpace(textEvent.Text)) {
                    applyFilterText(textEvent.Text);
                    textEvent.Handled = true;
                }
            };

            if (browseFilterInput != null) {
                browseFilterInput.PreviewKeyDown += (s, keyEventArgs) => {
                    // Escape clears the text only when there is some. On an empty box the key
                    // passes on to other handlers.
                    if (keyEventArgs.Key == Key.Escape && !string.IsNullOrEmpty(browseFilterInput.Text)) {
                        browseFilterInput.Clear();
                        keyEventArgs.Handled = true;
                    }
                };
            }
            dataGrid.PreviewKeyDown += (s, keyEventArgs) => {
                // okButton is read when the key is pressed, so the button built after this handler
                // was attached is the one that gets the click. Raising Click runs the same action
                // as clicking OK, and only while OK is enabled.
                if (keyEventArgs.Key == Key.Enter && okButton != null && okButton.IsEnabled) {
                    okButton.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                    keyEventArgs.Handled = true;
                }
            };
            
            // Minimal width
            browseContainer.MinWidth = minWidth;
            
            return browseContainer;

            // Local function: it reads okButton as captured, so it has no effect until the button
            // loop has assigned it.
            void UpdateOkButtonState()
            {
                if (okButton != null) {
                    okButton.IsEnabled = e.EnableSelecting && dataGrid.SelectedItem != null;
                }
            }

            // A selected row gets the selected colours by focus state, any other its stripe brush by
            // index: even indices the base brush and odd ones the alternating brush.
            void ColorRow(DataGridRow row)
            {
                bool isSelected = dataGrid.SelectedItems.Contains(row.Item);
                row.Background = !isSelected ? (row.GetIndex() % 2 == 0 ? backgroundBrush : alternatingBrush)
                    : dataGrid.IsKeyboardFocusWithin ? selectedBrush : selectedUnfocusedBrush;
                row.Foreground = isSelected ? selectedForegroundBrush : foregroundBrush;
            }
        }

        /// <summary>
        /// The filter box selects its text when it gets focus, and Enter sends the filter: the
        /// column and the operator chosen beside it in the filter row, and the box's text. Both
        /// choices are remembered for the next time this browse is built.
        /// </summary>
        private void ConfigureFilterTextBox(TextBox filterBox)
        {
            var selectState = new TextSelectState { Box = filterBox };
            filterBox.PreviewMouseLeftButtonDown += selectState.OnPreviewMouseDown;
            filterBox.PreviewKeyDown += (s, keyEventArgs) => {
                if (keyEventArgs.Key != Key.Enter) {
                    return;
                }
                // The box sits in its own grid in the filter row, whose first two children are the
                // column and operator selectors; the row is a child of the browse container.
                if ((filterBox.Parent as FrameworkElement)?.Parent is not Grid filterRow
                    || filterRow.Parent is not BrowseContainer browseContainer
                    || browseContainer.Model == null) {
                    return;
                }
                var selectors = filterRow.Children.OfType<ComboBox>().ToList();
                if (selectors.Count < 2) {
                    return;
                }
                keyEventArgs.Handled = true;
                // The column is sent as its original index in the Browse's columns, as the
                // selector's item tags hold it; without a selection the first column is sent.
                int columnIndex = (selectors[0].SelectedItem as ComboBoxItem)?.Tag is int index ? index : 1;
                string filterOperator = (selectors[1].SelectedItem as ComboBoxItem)?.Tag as string ?? a.dq.bon();
                BrowseFilterSettings.SetLastColumnIndex(browseContainer.Model.Id, columnIndex);
                BrowseFilterSettings.SetLastOperatorIndex(columnIndex, selectors[1].SelectedIndex);
                var parameters = new Dictionary<string, string>
                {
                    { a.dq.byj(), columnIndex.ToString() },
                    { a.dq.byk(), filterOperator },
                    { a.dq.byl(), filterBox.Text }
                };
                actionListener?.OnBrowseAction(browseContainer.Model, a.dq.bym(), parameters);
            };
        }

        /// <summary>
        /// The owner's theme brush for the key, or null when the owner has none.
        /// </summary>
        private Brush? GetConfiguredBrush(string key)
        {
            return (actionListener as IThemeContext)?.FindThemeBrush(key);
        }

        /// <summary>
        /// The owner's mode; the application's when the owner has no theme.
        /// </summary>
        private bool IsDarkMode()
        {
            return (actionListener as IThemeContext)?.IsDark ?? ThemeManager.IsDark;
        }

        private static bool IsDarkTheme()
        {
            return ThemeManager.IsDark;
        }

        /// <summary>
        /// Numbers, money and dates are aligned right; text and anything unknown left.
        /// </summary>
        private static bool IsRightAlignedColumn(string? dataType)
        {
            return dataType != null && RightAlignedDataTypes.Contains(dataType.Trim());
        }

        private static readonly HashSet<string> RightAlignedDataTypes = new(StringComparer.OrdinalIgnoreCase)
        {
            "number", "numeric", "int", "integer", "decimal", "double", "float",
            "money", "currency", "date", "datetime", "time"
        };

        /// <summary>
        /// A limited fill area keeps to its minimum height; an unlimited one has no height limit.
        /// </summary>
        private static void FillContainerDimension(FrameworkElement element, bool limit)
        {
            element.MaxHeight = limit ? element.MinHeight : double.PositiveInfinity;
        }

        /// <summary>
        /// The listener the generated form reports its events to.
        /// </summary>
        private readonly IFormActionListener actionListener;

        /// <summary>
        /// The fill areas of the form being built.
        /// </summary>
        private readonly List<FillLayoutInfo> fillContainers = new();

        /// <summary>
        /// One area of the form that takes the height left over. ApplyMode(true) limits it to its
        /// minimum height while the form scrolls; ApplyMode(false) lifts the limit.
        /// </summary>
        public sealed class FillLayoutInfo
        {
            public UIElement Element { get; set; } = null!;

            public double MinHeight { get; set; }

            public Action<bool> ApplyMode { get; set; } = null!;
        }

        private bool IsFillControl(Control control)
        {
            return StaticHandlers.Instance.IsFillControl(control);
        }

        /// <summary>
        /// True when element is ancestor or lies below it, following visual parents and, where
        /// there is none, logical parents.
        /// </summary>
        public static bool IsDescendantOf(DependencyObject? element, DependencyObject? ancestor)
        {
            while (element != null)
            {
                if (ReferenceEquals(element, ancestor))
                {
                    return true;
                }
                DependencyObject? parent = element is Visual || element is System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetParent(element) : null;
                element = parent ?? LogicalTreeHelper.GetParent(element);
            }
            return false;
        }

        /// <summary>
        /// The first descendant of type T in the visual tree, depth first, or null.
        /// </summary>
        public static T? GetVisualChild<T>(DependencyObject? parent) where T : DependencyObject
        {
            if (parent == null)
            {
                return null;
            }
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T found)
                {
                    return found;
                }
                T? descendant = GetVisualChild<T>(child);
                if (descendant != null)
                {
                    return descendant;
                }
            }
            return null;
        }

        /// <summary>
        /// Server colours are hex digits that may lack the leading '#' ColorConverter needs; it is
        /// added to those. Named colours and text that already has it pass unchanged.
        /// </summary>
        public static string FormatColor(string? color)
        {
            string text = color?.Trim() ?? string.Empty;
            return text.Length > 0 && text[0] != '#' && text.All(Uri.IsHexDigit) ? "#" + text : text;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;

            public int Width => Right - Left;

            public int Height => Bottom - Top;
        }

        /// <summary>
        /// Keeps the browser's script errors from showing dialogs: Silent is set on the browser
        /// object behind the control, reached through the same field as the zoom.
        /// </summary>
        private static void SuppressScriptErrors(WebBrowser browser)
        {
            try
            {
                object? activeX = typeof(WebBrowser).GetField("_axIWebBrowser2", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(browser);
                activeX?.GetType().InvokeMember("Silent", BindingFlags.SetProperty, null, activeX, new object[] { true });
            }
            catch
            {
            }
        }

        [DllImport("user32.dll")]
        private static extern bool GetWindowRect(nint hWnd, out RECT rect);

        [DllImport("gdi32.dll")]
        private static extern nint CreateRectRgn(int left, int top, int right, int bottom);

        /// <summary>
        /// Applies the region to the window, which then owns it.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int SetWindowRgn(nint hWnd, nint region, bool redraw);

        [DllImport("gdi32.dll")]
        private static extern nint CreateSolidBrush(int color);

        [DllImport("user32.dll")]
        private static extern bool EnumChildWindows(nint hWndParent, EnumWindowsProc callback, nint lParam);

        [DllImport("user32.dll", EntryPoint = "SetClassLongPtrW")]
        private static extern nint SetClassLongPtr64(nint hWnd, int index, nint value);

        [DllImport("user32.dll", EntryPoint = "SetClassLongW")]
        private static extern int SetClassLong32(nint hWnd, int index, int value);

        /// <summary>
        /// SetClassLongPtr: 64-bit user32 exports it, a 32-bit process calls SetClassLong.
        /// </summary>
        private static nint SetClassLongPtr(nint hWnd, int index, nint value)
        {
            return IntPtr.Size == 8 ? SetClassLongPtr64(hWnd, index, value) : SetClassLong32(hWnd, index, (int)value);
        }

        /// <summary>
        /// A window class keeps its background brush, so one brush per colour is made and kept.
        /// </summary>
        private static readonly Dictionary<Color, nint> SolidBrushes = new();

        /// <summary>
        /// Paints the browser window and each of its child windows with the page colour: their
        /// class background (GCLP_HBRBACKGROUND, -10) becomes a solid brush of it.
        /// </summary>
        private static void PaintWindowBackground(nint hWnd, Color color)
        {
            // A zero handle would make EnumChildWindows walk every top-level window.
            if (hWnd == 0)
            {
                return;
            }
            if (!SolidBrushes.TryGetValue(color, out nint brush))
            {
                brush = CreateSolidBrush(color.R | color.G << 8 | color.B << 16);
                SolidBrushes[color] = brush;
            }
            SetClassLongPtr(hWnd, -10, brush);
            var state = new ChildWindowState { handle = brush };
            EnumChildWindows(hWnd, state.ApplyToChild, 0);
        }
    }
}
