/*
 * Describes a user interface as a tree of plain data objects. The abstract Control base holds the
 * fields every element shares: id, text, dock, visibility, weight and background colour. Its
 * Children list lets any control nest others, and each subclass adds the settings for one kind of
 * element. There is no logic apart from defaults and a few alias properties. In GroupPanel and
 * BoxControl, Proportional reads and writes Ratio, and TriggerInputChanged does the same for
 * TriggerChange.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Galdemex.Windows.DynamicUI;

public abstract class Control
{
    public string? Id { get; set; }
    public string? Text { get; set; }
    public DockType Dock { get; set; }
    public bool Invisible { get; set; } = false;
    public int Weight { get; set; } = 0;
    public string? BgColor { get; set; } = null;
    /// <summary>
    /// Children starts as an empty list, so any control can hold nested controls without a null
    /// check, not just panels.
    /// </summary>
    public List<Control> Children { get; set; } = new();
}


public class Form : Control
{
    public string? Title { get; set; }
    public string? Audio { get; set; }
    public int? Vibrate { get; set; }
    public bool TriggerCodeScanned { get; set; } = false;
    /// <summary>POST ステップで Focused が無いとき・クライアントへ返す、取得後にフォーカスすべき ID（Form の FocusedObjectId）。</summary>
    public string? FocusedObjectId { get; set; }
    public bool AutoGetPicture { get; set; }
    public PictureSourceType PictureSource { get; set; }
}

public class Panel : Control
{
    public string? Direction { get; set; }
    
    /// <summary>
    /// ウィンドウ幅に応じてDirectionを変更するかどうか
    /// </summary>
    public bool Responsive { get; set; } = false;
    
    /// <summary>
    /// Direction変更の閾値（ウィンドウ幅）
    /// </summary>
    public double? Breakpoint { get; set; } = null;
}

public class TabControl : Control
{
    public List<TabDefinition> Tabs { get; set; } = new();
    /// <summary>
    /// SelectedIndex defaults to 0, the first tab; nothing here checks it against Tabs.Count, so an
    /// empty Tabs list still reports index 0.
    /// </summary>
    public int SelectedIndex { get; set; } = 0;
}

public class TabDefinition
{
    public string? Id { get; set; }
    public string? Label { get; set; }
}

public class Buttons : Control
{
    public DirectionType Direction { get; set; }
}

public class Button : Control
{
    public string? Label { get; set; }
    public bool Enabled { get; set; }
    public ButtonAction Action { get; set; }
    public PictureSourceType PictureSource { get; set; }
}

public class GroupPanel : Control
{
    public PositionType LabelPosition { get; set; } = PositionType.Left;
    public int Ratio { get; set; } = 50;
    /// <summary>
    /// Proportional has no storage of its own: setting Proportional = 30 makes Ratio read 30, and
    /// the reverse also holds, with both starting at 50.
    /// </summary>
    public int Proportional { get => Ratio; set => Ratio = value; }
}

public abstract class BoxControl : Control
{
    public string? Label { get; set; }
    public bool Enabled { get; set; } = true;
    public bool Valid { get; set; } = true;
    public bool TriggerChange { get; set; } = false;
    /// <summary>
    /// TriggerInputChanged is an alias that reads and writes TriggerChange, so either name sets the
    /// one flag, which defaults to false.
    /// </summary>
    public bool TriggerInputChanged { get => TriggerChange; set => TriggerChange = value; }
    public PositionType LabelPosition { get; set; } = PositionType.Left;
    public string? LabelColor { get; set; }
    public int Ratio { get; set; } = 50;
    /// <summary>
    /// Same alias pattern as GroupPanel: Proportional and Ratio share one value, which defaults to
    /// 50.
    /// </summary>
    public int Proportional { get => Ratio; set => Ratio = value; }
}

public class InputBox : BoxControl
{
    public string? Placeholder { get; set; }
    public bool Multiline { get; set; } = false;
    /// <summary>複数行時の表示行数（指定があれば Height 用の行数として使う）。</summary>
    public int? Lines { get; set; }
    public bool SelectAll { get; set; } = false;
    public bool ClearButton { get; set; }
    public InputType InputType { get; set; }
}


public class CheckBox : BoxControl
{
    public bool Checked { get; set; } = false;
}

public class ListItem
{
    /// <summary>
    /// The parameterless constructor keeps these a.dq.bac() initial values, while the two-argument
    /// constructor overwrites both Value and Text.
    /// </summary>
    public string Value { get; set; } = a.dq.bac();
    public string Text { get; set; } = a.dq.bac();

    public ListItem() { }
    public ListItem(string value, string text)
    {
        Value = value;
        Text = text;
    }
}

public class ListBox : BoxControl
{
    public List<ListItem> Items { get; set; } = new();
    public string? SelectedValue { get; set; }
}

public class LabelControl : Control
{
    public bool Bold { get; set; } = false;
    public bool Italic { get; set; } = false;
    public string? TextColor { get; set; }
    public string? Align { get; set; }
}

public class Browse : Control
{
    public bool EnableSorting { get; set; } = true;
    public bool EnableSelecting { get; set; } = true;
    public bool MultiSelect { get; set; } = false;
    public bool SelectFirstRow { get; set; } = true;
    /// <summary>
    /// Filtering is off by default: RowFilter is false and FilterOperator is Undefined, even though
    /// FilterColumn already defaults to 1.
    /// </summary>
    public bool RowFilter { get; set; } = false;
    public int FilterColumn { get; set; } = 1;
    public FilterOperators FilterOperator { get; set; } = FilterOperators.Undefined;
    public string? FilterValue { get; set; }
    public bool ButtonOK { get; set; } = false;
    public bool ButtonCancel { get; set; } = false;
    public bool ButtonNew { get; set; } = false;
    public bool ButtonDelete { get; set; } = false;
    public bool ButtonCustom { get; set; } = false;
    public string? ButtonCustomLabel { get; set; }
    public bool NavPrev { get; set; } = false;
    public bool NavNext { get; set; } = false;
    public List<BrowseColumn> Columns { get; set; } = new();
    public List<BrowseRow> Rows { get; set; } = new();
}

public class BrowseColumn
{
    public string? Caption { get; set; }
    public string? DataType { get; set; }
    public bool Invisible { get; set; } = false;
    public string? Type { get; set; }
    public string? Sorting { get; set; }
}

public class BrowseRow
{
    /// <summary>
    /// Each cell is stored as a string whatever DataType its column declares.
    /// </summary>
    public List<string> Values { get; set; } = new();
}

public class HtmlControl : Control
{
    public string? Content { get; set; }
}

public class Picture : Control
{
    public string? Url { get; set; }
    /// <summary>
    /// Both Url and Base64 can be set at once; this class does not choose between them.
    /// </summary>
    public string? Base64 { get; set; }
}

public class CanvasControl : Control
{
    public int? Width { get; set; }
    public int? Height { get; set; }
    public string? LineColor { get; set; }
    public int? LineWidth { get; set; }
}

public class RichBoxes : Control
{
    public PositionType LabelPosition { get; set; } = PositionType.Left;
    /// <summary>
    /// Unlike GroupPanel and BoxControl, Proportional here is a standalone property with no Ratio
    /// alias, and it defaults to 70 rather than 50.
    /// </summary>
    public int Proportional { get; set; } = 70;

    /// <summary>
    /// The constructor sets Dock to Fill. An object initializer runs after the constructor, so new
    /// RichBoxes { Dock = X } still ends up with X.
    /// </summary>
    public RichBoxes() { Dock = DockType.Fill; }
}
