/*
 * Turns a parsed Form model into a WPF element tree. Generate walks the top-level controls,
 * CreateControl picks a builder by the model's type, and each builder recurses through
 * CreateControl for its children. Builders hook small state objects such as ButtonState,
 * InputState and CheckBoxState to the created views, and those carry user actions back through the
 * generator. Views that must share leftover height add a FillLayoutInfo to fillContainers, and
 * Generate compares its count before and after each top-level control to pick the grid rows that
 * stretch. The resize handlers wired at the end of Generate then apply those entries whenever
 * sizes change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Galdemex.Windows.DynamicUI;

public partial class ViewGenerator
{
    /// <summary>
    /// The listener is the window the form is drawn in; as an IThemeContext it also gives the
    /// colours, the dark mode and the scale.
    /// </summary>
    public ViewGenerator(IFormActionListener listener)
    {
        // Kept for the whole generation; CreateHtml casts it to IThemeContext and falls back to
        // the ThemeManager seed colour when that cast gives null.
        actionListener = listener;
    }

    /// <summary>
    /// Builds the whole form: controls docked Top in a header panel, controls docked Bottom in a
    /// footer panel and the fill areas between them, all in a FormLayoutGrid inside a
    /// ScrollViewer. The fill areas take the height left over while it is at least their minimum;
    /// below that they keep to their minimum and the form scrolls.
    /// </summary>
    public UIElement Generate(Form form, bool isNested)
    {
        // All per-form layout state lives in this object and the FillLayoutState below; the event
        // handlers hooked to the scroller keep both alive after Generate returns.
        var layout = new FormLayoutState { Generator = this };
        layout.Scroller = new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            Focusable = false
        };
        layout.LayoutGrid = new FormLayoutGrid(layout.Scroller);
        layout.Scroller.Content = layout.LayoutGrid;

        var header = new List<UIElement>();
        var body = new List<(UIElement Element, bool Fill)>();
        // Controls are taken in model order, and that order becomes the row order of the grid.
        foreach (Control control in form.Children)
        {
            if (StaticHandlers.Instance.IsBottomDocked(control))
            {
                // Bottom-docked controls are left for the footer; the footer step below builds
                // only those that IsBottomDockedFooter accepts, after the body is done.
                continue;
            }
            // A control that holds a fill area of its own (a Browse, or a tab showing one) takes
            // the height left over like a fill control.
            int fillAreas = fillContainers.Count;
            FrameworkElement element = CreateControl(control);
            bool fill = StaticHandlers.Instance.IsFillControl(control) || fillContainers.Count > fillAreas;
            // Example: with two fill entries before a Browse that adds a third, fill is true and
            // the count has moved, so no wrapper is added; a fill control that adds no entry gets
            // CreateFillScroller, which adds one itself.
            if (fill && fillContainers.Count == fillAreas)
            {
                element = CreateFillScroller(element);
            }
            // A Top-docked control goes to the header only when it does not fill; a filling one
            // keeps its place among the body rows.
            if (!fill && control.Dock == DockType.Top)
            {
                header.Add(element);
            }
            else
            {
                body.Add((element, fill));
            }
        }
        var footer = form.Children.Where(StaticHandlers.Instance.IsBottomDockedFooter).Select(CreateControl).ToList();

        if (header.Count > 0)
        {
            layout.HeaderPanel = new StackPanel();
            header.ForEach(element => layout.HeaderPanel.Children.Add(element));
            AddLayoutRow(layout.LayoutGrid, layout.HeaderPanel, GridLength.Auto);
        }
        foreach (var (element, fill) in body)
        {
            // Each fill row is 1*, so fill rows split the leftover height evenly, two of them with
            // 400 pixels left getting 200 each; all other rows are Auto.
            AddLayoutRow(layout.LayoutGrid, element, fill ? new GridLength(1, GridUnitType.Star) : GridLength.Auto);
        }
        if (footer.Count > 0)
        {
            layout.FooterPanel = new StackPanel();
            footer.ForEach(element => layout.FooterPanel.Children.Add(element));
            AddLayoutRow(layout.LayoutGrid, layout.FooterPanel, GridLength.Auto);
        }

        // The same fill logic is hooked to the scroller's size change and load and to header and
        // footer size changes, since any of these moves the height left for the fill rows.
        var fillLayout = new FillLayoutState { Form = layout };
        fillLayout.Update = fillLayout.ApplyFillLayout;
        layout.Scroller.SizeChanged += layout.OnSizeChanged;
        layout.Scroller.SizeChanged += fillLayout.OnScrollerSizeChanged;
        layout.Scroller.Loaded += layout.OnLoaded;
        layout.Scroller.Loaded += fillLayout.OnLoaded;
        // The panel hooks exist only when a header or footer was created, that is when it holds at
        // least one control.
        if (layout.HeaderPanel != null)
        {
            layout.HeaderPanel.SizeChanged += fillLayout.OnHeaderSizeChanged;
        }
        if (layout.FooterPanel != null)
        {
            layout.FooterPanel.SizeChanged += fillLayout.OnFooterSizeChanged;
        }
        return layout.Scroller;
    }

    /// <summary>
    /// Rows are appended, so calling order is top-to-bottom order, and the element goes into the
    /// row just added.
    /// </summary>
    private static void AddLayoutRow(Grid grid, UIElement element, GridLength height)
    {
        grid.RowDefinitions.Add(new RowDefinition { Height = height });
        Grid.SetRow(element, grid.RowDefinitions.Count - 1);
        grid.Children.Add(element);
    }

    /// <summary>
    /// A fill control that has no fill area of its own scrolls inside one, limited to two
    /// controls' height while the form scrolls.
    /// </summary>
    private FrameworkElement CreateFillScroller(FrameworkElement element)
    {
        // Disabled horizontal scrolling gives the content the viewer's width, so it wraps instead
        // of scrolling sideways.
        var scroller = new ScrollViewer
        {
            Content = element,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Focusable = false
        };
        // Hooked as a preview handler, it sees the wheel before the inner viewer scrolls.
        scroller.PreviewMouseWheel += StaticHandlers.Instance.ForwardScrollViewerMouseWheel;
        // One height serves as the fill entry's minimum and as the limit handed to
        // ScrollLimitState, whose SetLimited becomes the entry's apply step.
        var limit = new ScrollLimitState { scrollViewer = scroller, maxHeight = UiDimensions.GetTwoControlsMinHeight() };
        fillContainers.Add(new FillLayoutInfo { Element = scroller, MinHeight = limit.maxHeight, ApplyMode = limit.SetLimited });
        return scroller;
    }

    private FrameworkElement CreateControl(Control control)
    {
        // Arms are tried top to bottom and the first matching type wins; a RichBox reached here
        // uses its own label position and ratio, unlike inside CreateRichBoxes.
        FrameworkElement element = control switch
        {
            Panel panel => CreatePanel(panel),
            TabControl tabs => CreateTabs(tabs),
            Buttons buttons => CreateButtons(buttons),
            Button button => CreateButton(button),
            InputBox input => CreateInputBox(input),
            LabelControl label => CreateLabel(label),
            CheckBox checkBox => CreateCheckBox(checkBox),
            ListBox listBox => CreateListBox(listBox),
            Browse browse => CreateBrowseView(browse),
            HtmlControl html => CreateHtml(html),
            Picture picture => CreatePicture(picture),
            CanvasControl canvas => CreateCanvas(canvas),
            RichBoxes richBoxes => CreateRichBoxes(richBoxes),
            RichBox richBox => CreateRichBox(richBox, richBox.LabelPosition, richBox.Proportional),
            // GroupPanel and any other container: its children one under the other.
            _ => CreateStack(control)
        };
        // Runs on the outer element a builder returns; for a labelled box that is the row or
        // column from WithLabel, so Invisible hides the label too and BgColor paints behind both.
        ApplyCommon(control, element);
        return element;
    }

    /// <summary>
    /// What every control has: Invisible collapses it, Weight is its share in a ResponsivePanel
    /// and BgColor paints its background.
    /// </summary>
    private static void ApplyCommon(Control control, FrameworkElement element)
    {
        if (control.Invisible)
        {
            element.Visibility = Visibility.Collapsed;
        }
        // A weight of zero or less leaves the element's ResponsivePanel weight unset.
        if (control.Weight > 0)
        {
            ResponsivePanel.SetWeight(element, control.Weight);
        }
        // An empty or unreadable colour leaves the theme's background.
        Brush? background = ToBrush(control.BgColor);
        if (background == null)
        {
            return;
        }
        // Background is declared on separate WPF base types, so each kind is set through its own
        // cast; any other element type stays unpainted.
        switch (element)
        {
            case System.Windows.Controls.Panel panel:
                panel.Background = background;
                break;
            case System.Windows.Controls.Control view:
                view.Background = background;
                break;
            case Border border:
                border.Background = background;
                break;
            case TextBlock text:
                text.Background = background;
                break;
            case InkCanvas canvas:
                canvas.Background = background;
                break;
        }
    }

    private static bool TryParseColor(string? text, out Color color)
    {
        // Null or whitespace text fails at once with the default colour; text that ColorConverter
        // cannot read throws, and the catch turns that into false.
        color = default;
        if (string.IsNullOrWhiteSpace(text))
        {
            return false;
        }
        try
        {
            color = (Color)ColorConverter.ConvertFromString(FormatColor(text));
            return true;
        }
        catch
        {
            return false;
        }
    }

    private static Brush? ToBrush(string? text)
    {
        // Null rather than a default brush, so callers can keep the inherited or themed brush.
        return TryParseColor(text, out Color color) ? new SolidColorBrush(color) : null;
    }

    private FrameworkElement CreateStack(Control model)
    {
        var panel = new StackPanel { Tag = model.Id };
        // Children are built through CreateControl, so each gets its own ApplyCommon.
        foreach (Control child in model.Children)
        {
            panel.Children.Add(CreateControl(child));
        }
        return panel;
    }

    private FrameworkElement CreatePanel(Panel model)
    {
        System.Windows.Controls.Panel panel;
        // A ResponsivePanel keeps its own breakpoint unless the model sets one.
        if (model.Responsive)
        {
            var responsive = new ResponsivePanel();
            if (model.Breakpoint.HasValue)
            {
                responsive.Breakpoint = model.Breakpoint.Value;
            }
            panel = responsive;
        }
        else
        {
            // "vertical" in any case stacks children downwards; null, "Horizontal" or any other
            // text lays them out in a row.
            panel = new StackPanel
            {
                Orientation = string.Equals(model.Direction, OneTag.Vertical, StringComparison.OrdinalIgnoreCase) ? Orientation.Vertical : Orientation.Horizontal
            };
        }
        panel.Tag = model.Id;
        foreach (Control child in model.Children)
        {
            panel.Children.Add(CreateControl(child));
        }
        return panel;
    }

    /// <summary>
    /// A row of tab headers, the selected one marked, over the selected page's controls; a
    /// control that takes the full tab gets the height left over.
    /// </summary>
    private FrameworkElement CreateTabs(TabControl model)
    {
        // TabState is shared by every header's TabHeaderState, so a click on any header reaches
        // the same tab.
        var tab = new TabState { Generator = this, Tabs = model };
        var grid = new Grid { Tag = model.Id };
        var headers = new StackPanel { Orientation = Orientation.Horizontal };
        for (int i = 0; i < model.Tabs.Count; i++)
        {
            // Only the header at SelectedIndex is bold with a 3-pixel bottom border; an index
            // outside the list marks none and leaves HeaderBorder null, so OnLoaded is never
            // hooked.
            bool selected = i == model.SelectedIndex;
            var header = new Border
            {
                Child = new TextBlock
                {
                    Text = model.Tabs[i].Label ?? string.Empty,
                    FontSize = UiDimensions.FontSize,
                    FontWeight = selected ? FontWeights.Bold : FontWeights.Normal
                },
                Padding = UiDimensions.ButtonPadding,
                BorderThickness = new Thickness(0, 0, 0, selected ? 3 : 1),
                Cursor = Cursors.Hand
            };
            // Resource references rather than fixed brushes, so header colours follow a theme
            // change while the form is open.
            header.SetResourceReference(Border.BackgroundProperty, a.dq.bbx());
            header.SetResourceReference(Border.BorderBrushProperty, "FormTabBorder");
            var headerState = new TabHeaderState { Header = header, Index = i, Tab = tab };
            header.MouseEnter += headerState.OnMouseEnter;
            header.MouseLeave += headerState.OnMouseLeave;
            header.MouseLeftButtonDown += headerState.OnMouseDown;
            if (selected)
            {
                tab.HeaderBorder = header;
            }
            headers.Children.Add(header);
        }
        // Many tabs scroll sideways under a hidden bar instead of widening the form.
        var headerRow = new ScrollViewer
        {
            Content = headers,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden,
            VerticalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Focusable = false
        };
        headerRow.PreviewMouseWheel += StaticHandlers.Instance.ForwardScrollViewerMouseWheel;
        AddLayoutRow(grid, headerRow, GridLength.Auto);
        foreach (Control child in model.Children)
        {
            // A child that TakesFullTab gets a 1* row and so the tab's leftover height; the others
            // stay Auto.
            AddLayoutRow(grid, CreateControl(child), tab.TakesFullTab(child) ? new GridLength(1, GridUnitType.Star) : GridLength.Auto);
        }
        if (tab.HeaderBorder != null)
        {
            grid.Loaded += tab.OnLoaded;
        }
        return grid;
    }

    private FrameworkElement CreateButtons(Buttons model)
    {
        var panel = new UniformGrid { Tag = model.Id };
        // Horizontal gives one row of equal-width buttons; any other direction gives one column of
        // equal-height buttons.
        if (model.Direction == DirectionType.Horizontal)
        {
            panel.Rows = 1;
        }
        else
        {
            panel.Columns = 1;
        }
        // Only Button children are built; anything else inside Buttons is skipped.
        foreach (Button button in model.Children.OfType<Button>())
        {
            panel.Children.Add(CreateControl(button));
        }
        return panel;
    }

    private FrameworkElement CreateButton(Button model)
    {
        // Label wins over Text, and padding, margin and minimum sizes come from UiDimensions so
        // every form button matches.
        var view = new System.Windows.Controls.Button
        {
            Tag = model.Id,
            Content = new TextBlock
            {
                Text = model.Label ?? model.Text ?? string.Empty,
                TextWrapping = TextWrapping.Wrap,
                TextAlignment = TextAlignment.Center
            },
            IsEnabled = model.Enabled,
            Padding = UiDimensions.ButtonPadding,
            Margin = UiDimensions.RowMargin,
            MinHeight = UiDimensions.StandardControlHeight,
            MinWidth = UiDimensions.ButtonMinWidth,
            FontSize = UiDimensions.FontSize
        };
        // ButtonState keeps view, model and generator together for the click and key handlers.
        var state = new ButtonState { View = view, Generator = this, Model = model };
        view.Click += state.OnClick;
        view.KeyDown += state.OnKeyDown;
        return view;
    }

    /// <summary>
    /// The label of a box by its position: beside the editor in a ProportionalRowPanel whose
    /// label side has the weight ratio, above it, or none.
    /// </summary>
    private static FrameworkElement WithLabel(string? label, string? labelColor, PositionType position, int ratio, FrameworkElement editor, out TextBlock? caption)
    {
        // caption stays null for PositionType.None, which tells CreateCheckBox there is no label
        // to hook.
        caption = null;
        if (position == PositionType.None)
        {
            // Without a label the row margin moves onto the editor itself.
            editor.Margin = UiDimensions.RowMargin;
            return editor;
        }
        caption = new TextBlock
        {
            Text = label ?? string.Empty,
            FontSize = UiDimensions.LabelFontSize,
            TextWrapping = TextWrapping.Wrap,
            VerticalAlignment = VerticalAlignment.Center
        };
        Brush? foreground = ToBrush(labelColor);
        if (foreground != null)
        {
            caption.Foreground = foreground;
        }
        if (position == PositionType.Up)
        {
            caption.Margin = new Thickness(0, 0, 0, UiDimensions.ElementMarginVertical);
            var column = new StackPanel { Margin = UiDimensions.RowMargin };
            column.Children.Add(caption);
            column.Children.Add(editor);
            return column;
        }
        // Example with ratio 30: a Left label gets weight 30 and the editor 70; a Right label
        // swaps sides, editor 70 then label 30, and only in that case are minimum widths set. Any
        // position other than None, Up and Right is drawn as Left.
        var row = new ProportionalRowPanel { Margin = UiDimensions.RowMargin };
        if (position == PositionType.Right)
        {
            caption.Margin = new Thickness(UiDimensions.InputLabelSpacing, 0, 0, 0);
            row.WeightLeft = 100 - ratio;
            row.WeightRight = ratio;
            row.MinWidthLeft = UiDimensions.InputMinWidth;
            row.MinWidthRight = UiDimensions.LabelMinWidth;
            row.Children.Add(editor);
            row.Children.Add(caption);
        }
        else
        {
            caption.Margin = new Thickness(0, 0, UiDimensions.InputLabelSpacing, 0);
            row.WeightLeft = ratio;
            row.WeightRight = 100 - ratio;
            row.Children.Add(caption);
            row.Children.Add(editor);
        }
        return row;
    }

    private static TextBlock CreatePlaceholder(string text, bool top)
    {
        // Not hit-testable, so clicks pass to the editor beneath it in the same grid cell;
        // top-aligned with a 4-pixel top margin for multiline boxes, otherwise centred.
        return new TextBlock
        {
            Text = text,
            Foreground = UiDimensions.PlaceholderBrush,
            FontStyle = UiDimensions.PlaceholderFontStyle,
            FontSize = UiDimensions.FontSize,
            IsHitTestVisible = false,
            VerticalAlignment = top ? VerticalAlignment.Top : VerticalAlignment.Center,
            Margin = new Thickness(6, top ? 4 : 0, 6, 0)
        };
    }

    /// <summary>
    /// Number and Decimal take digits only, Decimal one separator besides.
    /// </summary>
    private static void AcceptNumbersOnly(System.Windows.Controls.TextBox box, InputType type)
    {
        if (type != InputType.Number && type != InputType.Decimal)
        {
            return;
        }
        box.PreviewTextInput += (sender, args) =>
        {
            // The text as it would read after the input, with the selection replaced by the typed
            // characters. Example: "12.5" in a Decimal box plus "," gives two separators and is
            // rejected, and a Number box rejects any separator. Only 0-9, '.' and ',' pass, so a
            // sign cannot be typed.
            string text = box.Text.Remove(box.SelectionStart, box.SelectionLength).Insert(box.SelectionStart, args.Text);
            int separators = text.Count(ch => ch == '.' || ch == ',');
            args.Handled = !text.All(ch => char.IsAsciiDigit(ch) || ch == '.' || ch == ',') || separators > (type == InputType.Decimal ? 1 : 0);
        };
    }

    private FrameworkElement CreateInputBox(InputBox model)
    {
        // InputState collects the editor, placeholder and clearable box that the handlers below
        // share.
        var input = new InputState { Generator = this, Model = model };
        // The host grid stacks editor, placeholder and clear button in one cell, each later child
        // drawn over the earlier ones.
        var host = new Grid();
        bool empty = string.IsNullOrEmpty(model.Text);
        if (!string.IsNullOrEmpty(model.Placeholder))
        {
            input.Placeholder = CreatePlaceholder(model.Placeholder, model.Multiline);
            // Initial visibility only: the placeholder shows when the model has no text.
            input.Placeholder.Visibility = empty ? Visibility.Visible : Visibility.Collapsed;
        }
        // Password and Pin use a PasswordBox, which gets no digit filter and no clear button, and
        // TextEditor stays unset for it.
        if (model.InputType == InputType.Password || model.InputType == InputType.Pin)
        {
            var box = new PasswordBox
            {
                Tag = model.Id,
                Password = model.Text ?? string.Empty,
                MinHeight = UiDimensions.StandardControlHeight,
                FontSize = UiDimensions.FontSize,
                VerticalContentAlignment = VerticalAlignment.Center
            };
            input.Editor = box;
            host.Children.Add(box);
            if (input.Placeholder != null)
            {
                host.Children.Add(input.Placeholder);
            }
            // The initial password is assigned before PasswordChanged is hooked, so filling in the
            // model value reports nothing.
            var validation = new PasswordValidationState { Box = box, Suppress = true, Input = input };
            box.Loaded += validation.ScheduleReset;
            box.PasswordChanged += validation.OnPasswordChanged;
            if (model.SelectAll)
            {
                var select = new PasswordSelectState { Box = box };
                box.GotKeyboardFocus += select.OnGotKeyboardFocus;
                box.PreviewMouseLeftButtonDown += select.OnPreviewMouseDown;
            }
            if (model.TriggerChange)
            {
                var enter = new PasswordEnterState { Box = box, Input = input };
                box.KeyDown += enter.OnKeyDown;
            }
        }
        else
        {
            var box = new System.Windows.Controls.TextBox
            {
                Tag = model.Id,
                Text = model.Text ?? string.Empty,
                MinHeight = UiDimensions.StandardControlHeight,
                FontSize = UiDimensions.FontSize,
                VerticalContentAlignment = model.Multiline ? VerticalAlignment.Top : VerticalAlignment.Center
            };
            if (model.Multiline)
            {
                box.AcceptsReturn = true;
                box.TextWrapping = TextWrapping.Wrap;
                box.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                // A positive Lines fixes the height at exactly that many lines; none or zero lets
                // the box grow with its text.
                if (model.Lines is int lines && lines > 0)
                {
                    box.MinLines = lines;
                    box.MaxLines = lines;
                }
            }
            // Only Number and Decimal boxes get the digit filter; other input types are
            // unaffected.
            AcceptNumbersOnly(box, model.InputType);
            input.Editor = box;
            input.TextEditor = box;
            host.Children.Add(box);
            if (input.Placeholder != null)
            {
                host.Children.Add(input.Placeholder);
            }
            // As with the password box, the model text is set before TextChanged is hooked.
            var validation = new TextValidationState { Suppress = true, Input = input };
            box.Loaded += validation.ScheduleReset;
            box.TextChanged += validation.OnTextChanged;
            if (model.SelectAll)
            {
                var select = new TextSelectState { Box = box };
                box.GotKeyboardFocus += select.OnGotKeyboardFocus;
                box.PreviewMouseLeftButtonDown += select.OnPreviewMouseDown;
            }
            if (model.ClearButton)
            {
                input.ClearableText = box;
                // The reset button looks like the browse filter's and sits over the box's right
                // padding.
                box.Padding = new Thickness(box.Padding.Left, box.Padding.Top, 26, box.Padding.Bottom);
                // Not focusable, so Tab skips it and clicking it leaves focus in the box; it is
                // shown at first only when the box already has text.
                var clear = new System.Windows.Controls.Button
                {
                    Style = Application.Current?.FindResource(a.dq.bnz()) as Style,
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(0, 0, 4, 0),
                    Focusable = false,
                    Visibility = empty ? Visibility.Collapsed : Visibility.Visible
                };
                var clearState = new ClearButtonState { ClearButton = clear, Input = input };
                box.TextChanged += clearState.OnTextChanged;
                clear.Click += input.OnClearClick;
                host.Children.Add(clear);
            }
            if (model.TriggerChange)
            {
                var enter = new TextEnterState { Box = box, Input = input };
                box.KeyDown += enter.OnKeyDown;
            }
        }
        // PreviewKeyDown runs before the KeyDown handlers above, so InputState.OnKeyDown sees
        // every key first on either editor kind.
        input.Editor.PreviewKeyDown += input.OnKeyDown;
        if (!model.Valid)
        {
            // Invalid marks the editor itself, not the label row around it.
            AppTheme.SetIsInvalid(input.Editor, true);
        }
        FrameworkElement view = WithLabel(model.Label, model.LabelColor, model.LabelPosition, model.Ratio, host, out _);
        // Enabled is set on the whole view, so the label and clear button are disabled along with
        // the box.
        view.IsEnabled = model.Enabled;
        return view;
    }

    private FrameworkElement CreateLabel(LabelControl model)
    {
        var text = new TextBlock
        {
            Tag = model.Id,
            Text = model.Text ?? string.Empty,
            TextWrapping = TextWrapping.Wrap,
            FontSize = UiDimensions.FontSize,
            FontWeight = model.Bold ? FontWeights.Bold : FontWeights.Normal,
            FontStyle = model.Italic ? FontStyles.Italic : FontStyles.Normal,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = UiDimensions.RowMargin
        };
        // The colour passes through AdaptTextColor for the current dark mode, unlike colours made
        // by ToBrush.
        if (TryParseColor(model.TextColor, out Color color))
        {
            text.Foreground = new SolidColorBrush(AppTheme.AdaptTextColor(color, IsDarkMode()));
        }
        // Align takes TextAlignment names in any case, such as "center" or "Right"; Enum.TryParse
        // also accepts numeric text, and unreadable text keeps the default.
        if (Enum.TryParse(model.Align, true, out TextAlignment alignment))
        {
            text.TextAlignment = alignment;
        }
        return text;
    }

    /// <summary>
    /// A click on the label toggles the box too: on the label above it, on the label's row
    /// beside it at the left, on the whole row when it stands at the right.
    /// </summary>
    private FrameworkElement CreateCheckBox(CheckBox model)
    {
        var box = new System.Windows.Controls.CheckBox
        {
            Tag = model.Id,
            IsChecked = model.Checked,
            VerticalAlignment = VerticalAlignment.Center
        };
        // CheckBoxState ties view, model and generator together for the key handler and, with
        // TriggerChange, the click handler; the initial IsChecked is set before either is
        // attached, so it is not reported.
        var state = new CheckBoxState { View = box, Generator = this, Model = model };
        box.KeyDown += state.OnKeyDown;
        if (model.TriggerChange)
        {
            // Click comes only from the user on the box itself; the label clicks report their own
            // change, so Checked and Unchecked would report it twice.
            box.Click += state.OnCheckedChanged;
        }
        if (!model.Valid)
        {
            AppTheme.SetIsInvalid(box, true);
        }
        FrameworkElement view = WithLabel(model.Label, model.LabelColor, model.LabelPosition, model.Ratio, box, out TextBlock? caption);
        // caption is null when the position is None, and then only the box itself toggles.
        if (caption != null)
        {
            switch (model.LabelPosition)
            {
                case PositionType.Up:
                    var upLabelClick = new UpLabelCheckBoxClick { Box = box, Model = model, Generator = this };
                    caption.MouseLeftButtonDown += upLabelClick.OnClicked;
                    break;
                // A transparent background, unlike none, makes the caption's empty area
                // hit-testable as well.
                case PositionType.Left:
                    // The label spans its side of the row, so the whole side takes the click.
                    caption.Background = Brushes.Transparent;
                    var leftLabelClick = new LeftLabelCheckBoxClick { Box = box, Model = model, Generator = this };
                    caption.MouseLeftButtonDown += leftLabelClick.OnClicked;
                    break;
                // Right, or any other position besides None, Up and Left: the row panel from
                // WithLabel is made hit-testable and takes the click anywhere on it.
                default:
                    ((System.Windows.Controls.Panel)view).Background = Brushes.Transparent;
                    var rowClick = new RowCheckBoxClick { Box = box, Model = model, Generator = this };
                    view.MouseLeftButtonDown += rowClick.OnClicked;
                    break;
            }
        }
        view.IsEnabled = model.Enabled;
        return view;
    }

    private FrameworkElement CreateListBox(ListBox model)
    {
        var combo = new ComboBox
        {
            Tag = model.Id,
            MinHeight = UiDimensions.StandardControlHeight,
            FontSize = UiDimensions.FontSize,
            VerticalContentAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Stretch
        };
        // The controller is given do-nothing callbacks and is used here only to create the items.
        var navigation = new ComboBoxNavigationController(combo, StaticHandlers.Instance.DoNothing, _ => { });
        foreach (ListItem item in model.Items)
        {
            combo.Items.Add(navigation.CreateComboBoxItem(item.Text, item.Value));
        }
        // FindIndex gives the first item whose Value equals SelectedValue, so duplicates select
        // the first; no match gives -1 and leaves nothing selected.
        combo.SelectedIndex = model.Items.FindIndex(item => item.Value == model.SelectedValue);
        // Hooked after the preselection, so only a user's choice is reported.
        var state = new ListBoxState { Model = model, Combo = combo, Generator = this };
        combo.SelectionChanged += (sender, args) => state.NotifySelectionChanged();
        // The default ComboBox template does not draw the combo's BorderBrush, so an invalid list
        // box gets a red frame around it.
        FrameworkElement editor = model.Valid ? combo : new Border { BorderBrush = Brushes.Red, BorderThickness = new Thickness(1), Child = combo };
        // Label, margin and enabled state then apply as they do for input boxes.
        FrameworkElement view = WithLabel(model.Label, model.LabelColor, model.LabelPosition, model.Ratio, editor, out _);
        view.IsEnabled = model.Enabled;
        return view;
    }

    private FrameworkElement CreateBrowseView(Browse model)
    {
        // CreateBrowse returns object, so its result is cast to FrameworkElement here.
        var container = (FrameworkElement)CreateBrowse(model);
        // Only the container's immediate logical children are searched; a DataGrid nested deeper
        // gets no wheel forwarding.
        foreach (DataGrid grid in LogicalTreeHelper.GetChildren(container).OfType<DataGrid>())
        {
            grid.PreviewMouseWheel += StaticHandlers.Instance.ForwardDataGridMouseWheel;
        }
        return container;
    }

    /// <summary>
    /// The page is shown in a browser that stays hidden until it has settled; a page that never
    /// reports back is shown after a second. Its window takes the page colour and is clipped to
    /// the visible part of the form.
    /// </summary>
    private FrameworkElement CreateHtml(HtmlControl model)
    {
        // Hidden rather than Collapsed, so the browser keeps its layout size while the page loads.
        var browser = new WebBrowser { Visibility = Visibility.Hidden };
        var host = new Border { Tag = model.Id, Child = browser, Margin = UiDimensions.RowMargin };
        // theme is null when the listener is not an IThemeContext, and the seed colour then comes
        // from ThemeManager.
        var theme = actionListener as IThemeContext;
        if (!TryParseColor(model.BgColor, out Color background))
        {
            background = AppTheme.ColorsGen.SurfaceBackground(IsDarkMode(), theme?.SeedColor ?? ThemeManager.CurrentSeedColor);
        }
        // backgroundColorText drops the alpha channel: a colour with R 0x12, G 0x34 and B 0x56
        // gives "#123456".
        var page = new HtmlHostState
        {
            themeContext = theme!,
            browser = browser,
            htmlControl = model,
            host = host,
            hookedScrollers = new HashSet<ScrollViewer>(),
            revealTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) },
            backgroundColor = background,
            backgroundColorText = $"#{background.R:X2}{background.G:X2}{background.B:X2}"
        };
        page.scrollChangedHandler = page.OnScrollChanged;
        page.scaleChangedHandler = page.OnScaleChanged;
        page.revealTimer.Tick += page.OnRevealTimerTick;
        // Navigating goes to a shared handler, while the other browser and host events go to this
        // page's own state.
        browser.Navigating += StaticHandlers.Instance.OnBrowserNavigating;
        browser.Navigated += page.OnHtmlNavigated;
        browser.Navigated += page.OnBrowserNavigated;
        browser.LoadCompleted += page.OnLoadCompleted;
        host.Loaded += page.OnLoaded;
        host.Unloaded += page.OnUnloaded;
        host.SizeChanged += page.OnHostSizeChanged;
        // Empty content navigates nowhere, but the timer started below still runs its one-second
        // tick.
        if (!string.IsNullOrEmpty(model.Content))
        {
            browser.NavigateToString(model.Content);
        }
        page.revealTimer.Start();
        // Docked Fill, the host joins fillContainers with a two-control minimum height, which
        // Generate then counts as a fill area.
        if (model.Dock == DockType.Fill)
        {
            host.MinHeight = UiDimensions.GetTwoControlsMinHeight();
            fillContainers.Add(new FillLayoutInfo { Element = host, MinHeight = host.MinHeight, ApplyMode = limit => FillContainerDimension(host, limit) });
        }
        return host;
    }

    private FrameworkElement CreatePicture(Picture model)
    {
        var image = new Image { Stretch = Stretch.Uniform, StretchDirection = StretchDirection.DownOnly };
        try
        {
            // Base64 wins over Url; with neither the image stays empty.
            if (!string.IsNullOrWhiteSpace(model.Base64))
            {
                var bitmap = new BitmapImage();
                using var stream = new MemoryStream(Convert.FromBase64String(model.Base64));
                bitmap.BeginInit();
                // OnLoad reads the whole stream during EndInit, so disposing the stream at the end
                // of this block leaves the bitmap intact.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.StreamSource = stream;
                bitmap.EndInit();
                image.Source = bitmap;
            }
            else if (!string.IsNullOrWhiteSpace(model.Url))
            {
                // RelativeOrAbsolute accepts both kinds of address; a malformed one throws and is
                // caught below.
                image.Source = new BitmapImage(new Uri(model.Url, UriKind.RelativeOrAbsolute));
            }
        }
        catch
        {
            // A picture that cannot be read stays empty; the rest of the form is still drawn.
        }
        return new Border { Tag = model.Id, Child = image, Margin = UiDimensions.RowMargin };
    }

    private FrameworkElement CreateCanvas(CanvasControl model)
    {
        var canvas = new InkCanvas { Tag = model.Id, Margin = UiDimensions.RowMargin };
        // Width and height are fixed only when given; otherwise the canvas takes its size from
        // layout.
        if (model.Width is int width)
        {
            canvas.Width = width;
        }
        if (model.Height is int height)
        {
            canvas.Height = height;
        }
        var attributes = new DrawingAttributes();
        if (TryParseColor(model.LineColor, out Color color))
        {
            attributes.Color = color;
        }
        // The line width sets both stroke width and height, so a width of 3 draws 3-by-3 points;
        // zero or less, like an unreadable colour, keeps the default attribute.
        if (model.LineWidth is int lineWidth && lineWidth > 0)
        {
            attributes.Width = lineWidth;
            attributes.Height = lineWidth;
        }
        canvas.DefaultDrawingAttributes = attributes;
        return canvas;
    }

    /// <summary>
    /// The rich boxes one under the other in a scroller, each labelled as the group says; docked
    /// Fill, the scroller is limited to two controls' height while the form scrolls.
    /// </summary>
    private FrameworkElement CreateRichBoxes(RichBoxes model)
    {
        var list = new StackPanel();
        // Only RichBox children are built, each with the group's label position and its
        // Proportional value as label ratio, in place of the box's own.
        foreach (RichBox richBox in model.Children.OfType<RichBox>())
        {
            FrameworkElement element = CreateRichBox(richBox, model.LabelPosition, model.Proportional);
            // These boxes bypass CreateControl, so ApplyCommon is called for each of them here.
            ApplyCommon(richBox, element);
            list.Children.Add(element);
        }
        var scroller = new ScrollViewer
        {
            Tag = model.Id,
            Content = list,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Focusable = false
        };
        scroller.PreviewMouseWheel += StaticHandlers.Instance.ForwardScrollViewerMouseWheel;
        // Not docked Fill, the scroller adds no fill entry, and its row in Generate stays Auto
        // unless IsFillControl says otherwise.
        if (model.Dock == DockType.Fill)
        {
            var height = new ScrollHeightState { Scroller = scroller, FillHeight = UiDimensions.GetTwoControlsMinHeight() };
            fillContainers.Add(new FillLayoutInfo { Element = scroller, MinHeight = height.FillHeight, ApplyMode = height.ApplyMode });
        }
        return scroller;
    }

    /// <summary>
    /// A text box with its note under it and, at its right, the confirmed mark and the pin
    /// toggle; Enter reports the text.
    /// </summary>
    private FrameworkElement CreateRichBox(RichBox model, PositionType labelPosition, int ratio)
    {
        var box = new System.Windows.Controls.TextBox
        {
            Tag = model.Id,
            Text = model.Text ?? string.Empty,
            IsReadOnly = model.ReadOnly,
            TextWrapping = TextWrapping.Wrap,
            MinHeight = UiDimensions.StandardControlHeight,
            FontSize = UiDimensions.FontSize,
            VerticalContentAlignment = VerticalAlignment.Center
        };
        // The digit filter applies as for input boxes, even when the box is read-only.
        AcceptNumbersOnly(box, model.InputType);
        if (!model.Valid)
        {
            AppTheme.SetIsInvalid(box, true);
        }
        // RichBoxInputBinding holds box, model and placeholder for all the handlers below, and
        // starts with suppressInvalid set.
        var binding = new RichBoxInputBinding { generator = this, richBox = model, textBox = box, suppressInvalid = true };
        var host = new Grid();
        host.Children.Add(box);
        if (!string.IsNullOrEmpty(model.Placeholder))
        {
            binding.placeholder = CreatePlaceholder(model.Placeholder, false);
            binding.placeholder.Visibility = string.IsNullOrEmpty(box.Text) ? Visibility.Visible : Visibility.Collapsed;
            host.Children.Add(binding.placeholder);
        }
        // Handlers run in the order added, and once one marks the key handled WPF skips the next,
        // so arrow-key focus moves are settled before OnSourceKeyDown.
        box.PreviewKeyDown += binding.MoveFocusOnArrowKey;
        box.PreviewKeyDown += binding.OnSourceKeyDown;
        box.Loaded += binding.ScheduleSuppressionReset;
        box.TextChanged += binding.OnTextChanged;
        // Without text the box and its placeholder are collapsed, while the note, confirmed mark
        // and pin still show.
        if (!model.HasText)
        {
            host.Visibility = Visibility.Collapsed;
        }

        // DockPanel places children in the order added: the pin first at the far right, the mark
        // to its left, the note across the bottom, and the host, added last, fills what remains.
        var editor = new DockPanel();
        // A null Pinned shows no pin; true or false sets its initial state.
        if (model.Pinned.HasValue)
        {
            var pin = new ToggleButton
            {
                Content = "📌",
                IsChecked = model.Pinned.Value,
                Margin = new Thickness(UiDimensions.HorizontalGap, 0, 0, 0),
                MinWidth = UiDimensions.StandardControlHeight,
                VerticalAlignment = VerticalAlignment.Top
            };
            pin.Click += binding.NotifyPinChanged;
            DockPanel.SetDock(pin, Dock.Right);
            editor.Children.Add(pin);
        }
        if (model.Confirmed)
        {
            var mark = new TextBlock
            {
                Text = "✔",
                FontSize = UiDimensions.FontSize,
                Foreground = new SolidColorBrush(AppTheme.AdaptTextColor(Colors.Green, IsDarkMode())),
                Margin = new Thickness(UiDimensions.HorizontalGap, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            DockPanel.SetDock(mark, Dock.Right);
            editor.Children.Add(mark);
        }
        if (!string.IsNullOrEmpty(model.Note))
        {
            var note = new TextBlock
            {
                Text = model.Note,
                FontSize = UiDimensions.LabelFontSize,
                TextWrapping = TextWrapping.Wrap
            };
            Brush? noteColor = ToBrush(model.NoteColor);
            if (noteColor != null)
            {
                note.Foreground = noteColor;
            }
            DockPanel.SetDock(note, Dock.Bottom);
            editor.Children.Add(note);
        }
        editor.Children.Add(host);
        // Label position and ratio come from the caller, so a box inside RichBoxes follows the
        // group's settings.
        return WithLabel(model.Label, model.LabelColor, labelPosition, ratio, editor, out _);
    }
}
