/*
 * Feeds XML form markup to FormParser.Parse and checks the Control tree it returns. The tests
 * cover the element-to-type mapping and the defaults filled in for missing attributes. They also
 * check which nested elements become model data (list items, browse columns and rows, tab pages,
 * html content) instead of children, how group and inline containers set the label layout of their
 * boxes, and that malformed markup gives null.
 */
using Galdemex.Windows.DynamicUI;
using Xunit;

namespace Galdemex.Windows.Tests;

public class FormParserTests
{
    private static Control Parse(string xml) => new FormParser().Parse(xml);

    [Fact]
    public void ServerFormBecomesModelTree()
    {
        var form = Assert.IsType<Form>(Parse("""
            <form id="start" title="Start">
              <label id="l1" title="Hello" bold="true" textcolor="#ff0000"/>
              <inputbox id="name" label="Name" placeholder="Type" clearButton="true" inputType="Decimal"/>
              <checkbox id="ok" label="Agree" checked="true"/>
              <listbox id="color" label="Color" selectedValue="g">
                <item value="r" title="Red"/>
                <item value="g" title="Green"/>
              </listbox>
              <buttons dir="Vertical"><button id="go" label="Go"/><button id="off" label="Off" enabled="false"/></buttons>
            </form>
            """));

        Assert.Equal("start", form.Id);
        Assert.Equal("Start", form.Title);
        // Neither attribute is in the markup, so these are defaults: scanning triggers an event
        // and pictures may come from any source.
        Assert.True(form.TriggerCodeScanned);
        Assert.Equal(PictureSourceType.All, form.PictureSource);
        Assert.Equal(5, form.Children.Count);

        var label = Assert.IsType<LabelControl>(form.Children[0]);
        Assert.Equal(("Hello", true, "#ff0000"), (label.Text, label.Bold, label.TextColor));

        var input = Assert.IsType<InputBox>(form.Children[1]);
        // A top-level inputbox triggers change events by default, and without position or ratio
        // its label sits Left at ratio 50.
        Assert.Equal(("Name", "Type", true, InputType.Decimal, true), (input.Label, input.Placeholder, input.ClearButton, input.InputType, input.TriggerChange));
        Assert.Equal((PositionType.Left, 50), (input.LabelPosition, input.Ratio));

        Assert.True(Assert.IsType<CheckBox>(form.Children[2]).Checked);

        var list = Assert.IsType<ListBox>(form.Children[3]);
        Assert.Equal("g", list.SelectedValue);
        Assert.Equal(new[] { ("r", "Red"), ("g", "Green") }, list.Items.Select(i => (i.Value, i.Text)));
        // List items go into Items, never into Children.
        Assert.Empty(list.Children);

        var buttons = Assert.IsType<Buttons>(form.Children[4]);
        Assert.Equal(DirectionType.Vertical, buttons.Direction);
        // Buttons are enabled unless enabled="false" is given.
        Assert.Equal(new[] { ("go", true), ("off", false) }, buttons.Children.Cast<Button>().Select(b => (b.Id, b.Enabled)));
    }

    [Fact]
    public void GroupAndInlineGiveTheirLabelRulesToBoxChildren()
    {
        var form = Parse("""
            <form>
              <group><input id="a" position="Up" ratio="30"/></group>
              <inline><input id="b"/></inline>
              <group position="Right" ratio="40"><checkbox id="c"/></group>
              <input id="d" position="Up"/>
            </form>
            """);

        var group = Assert.IsType<GroupPanel>(form.Children[0]);
        var a = Assert.IsType<InputBox>(Assert.Single(group.Children));
        // Inside a group, the box's own position="Up" ratio="30" is overridden by the group's
        // defaults of Left and 50, and change events are switched off.
        Assert.Equal((PositionType.Left, 50), (a.LabelPosition, a.Ratio));
        Assert.False(a.TriggerChange);

        var b = Assert.IsType<InputBox>(form.Children[1].Children[0]);
        // An inline container makes its boxes Up with ratio 100, and a top-level box with
        // position="Up" also gets ratio 100.
        Assert.Equal((PositionType.Up, 100), (b.LabelPosition, b.Ratio));

        var c = Assert.IsType<CheckBox>(form.Children[2].Children[0]);
        // A group's own position and ratio pass down to its boxes.
        Assert.Equal((PositionType.Right, 40), (c.LabelPosition, c.Ratio));

        var d = Assert.IsType<InputBox>(form.Children[3]);
        Assert.Equal((PositionType.Up, 100), (d.LabelPosition, d.Ratio));
    }

    [Fact]
    public void BrowseReadsColumnsRowsAndFilterDefaults()
    {
        var browse = Assert.IsType<Browse>(Parse("""
            <browse id="list" rowFilter="true" buttonOk="true" navNext="true">
              <cols><column caption="Key" dataType="string" invisible="true"/><column caption="Amount" dataType="number"/></cols>
              <rows><row><value>1</value><value>10.5</value></row><row><value>2</value><value>7</value></row></rows>
            </browse>
            """));

        Assert.Equal(new[] { ("Key", true), ("Amount", false) }, browse.Columns.Select(c => (c.Caption!, c.Invisible)));
        Assert.Equal(new[] { "2", "7" }, browse.Rows[1].Values);
        Assert.Empty(browse.Children);
        // With rowFilter on and no filterColumn, the filter starts on column 1 with an Undefined
        // operator. buttonCancel is absent, so it stays false.
        Assert.Equal((true, 1, FilterOperators.Undefined), (browse.RowFilter, browse.FilterColumn, browse.FilterOperator));
        Assert.Equal((true, false, true), (browse.ButtonOK, browse.ButtonCancel, browse.NavNext));

        // The lower-case operator text "contains" still maps to FilterOperators.Contains.
        var filtered = Assert.IsType<Browse>(Parse("""<browse filterColumn="2" filterOperator="contains" filterValue="x"/>"""));
        Assert.Equal((2, FilterOperators.Contains, "x"), (filtered.FilterColumn, filtered.FilterOperator, filtered.FilterValue));
    }

    [Fact]
    public void TabPagesBecomeDefinitionsNotChildren()
    {
        var tab = Assert.IsType<TabControl>(Parse("""
            <tab index="1">
              <page id="p1" label="One"><label title="ignored"/></page>
              <page id="p2" label="Two"/>
              <label id="shown" title="Page content"/>
            </tab>
            """));

        Assert.Equal(1, tab.SelectedIndex);
        Assert.Equal(new[] { ("p1", "One"), ("p2", "Two") }, tab.Tabs.Select(t => (t.Id!, t.Label!)));
        // Pages become tab definitions and their inner markup is dropped, while other elements
        // stay as children.
        Assert.Equal("shown", Assert.Single(tab.Children).Id);
    }

    [Fact]
    public void PanelDirectionAndResponsiveRules()
    {
        var plain = Assert.IsType<Panel>(Parse("<panel/>"));
        Assert.Equal((OneTag.Horizontal, false), (plain.Direction, plain.Responsive));

        var breakpoint = Assert.IsType<Panel>(Parse("""<panel responsive="false" breakpoint="600"/>"""));
        // A breakpoint turns Responsive on even with responsive="false" and makes the direction
        // Vertical.
        Assert.Equal((OneTag.Vertical, true, 600d), (breakpoint.Direction, breakpoint.Responsive, breakpoint.Breakpoint));

        var explicitDir = Assert.IsType<Panel>(Parse("""<panel responsive="yes" dir="Horizontal"/>"""));
        // Any responsive value other than "false", such as "yes", turns it on, and an explicit dir
        // wins over the breakpoint rule.
        Assert.Equal((OneTag.Horizontal, true), (explicitDir.Direction, explicitDir.Responsive));

        // An element name the parser does not know still yields a Panel.
        Assert.IsType<Panel>(Parse("<unknown id=\"u\"/>"));
    }

    [Fact]
    public void RichBoxesHtmlPictureAndCanvas()
    {
        var form = Parse("""
            <form>
              <richboxes id="rb"><richbox label="Note" pinned="false" confirmed="yes" hasText="false"/></richboxes>
              <html id="h"><b>bold</b></html>
              <picture id="p" url="http://localhost/x.png"/>
              <canvas id="c" width="200" height="100" lineColor="#000" lineWidth="3"/>
            </form>
            """);

        var boxes = Assert.IsType<RichBoxes>(form.Children[0]);
        // A richboxes container with no attributes docks Top, puts labels Left and uses 70 for
        // Proportional.
        Assert.Equal((DockType.Top, PositionType.Left, 70), (boxes.Dock, boxes.LabelPosition, boxes.Proportional));
        var box = Assert.IsType<RichBox>(Assert.Single(boxes.Children));
        // "yes" reads as true here, and a richbox defaults its label position to Up.
        Assert.Equal((false, true, false, PositionType.Up), (box.Pinned, box.Confirmed, box.HasText, box.LabelPosition));

        // The html element keeps its inner markup as text in Content and gets no child controls.
        Assert.Equal("<b>bold</b>", Assert.IsType<HtmlControl>(form.Children[1]).Content);
        Assert.Empty(form.Children[1].Children);
        Assert.Equal("http://localhost/x.png", Assert.IsType<Picture>(form.Children[2]).Url);
        var canvas = Assert.IsType<CanvasControl>(form.Children[3]);
        Assert.Equal((200, 100, "#000", 3), (canvas.Width, canvas.Height, canvas.LineColor, canvas.LineWidth));
    }

    [Fact]
    public void LabelTextAndHtmlTextFallBackWhenThereIsNoMarkup()
    {
        var form = Parse("""
            <form>
              <label id="a" text="Hi"/>
              <label id="b">Inner</label>
              <html id="h"><![CDATA[<b>Stock</b> low]]></html>
              <html id="e">&lt;b&gt;x&lt;/b&gt;</html>
            </form>
            """);

        // A label takes its text from the text attribute, or else from its inner text.
        Assert.Equal(new[] { "Hi", "Inner" }, form.Children.Take(2).Select(c => c.Text));
        Assert.Equal("<b>Stock</b> low", Assert.IsType<HtmlControl>(form.Children[2]).Content);
        // CDATA content is kept as given, and escaped entities come back decoded as markup.
        Assert.Equal("<b>x</b>", Assert.IsType<HtmlControl>(form.Children[3]).Content);
    }

    [Fact]
    public void MalformedXmlGivesNull()
    {
        Assert.Null(Parse("<form><label></form>"));
        // An unclosed element, or a boolean attribute the parser cannot read, makes the whole
        // parse return null rather than a partial form.
        Assert.Null(Parse("""<form><inputbox enabled="maybe"/></form>"""));
    }
}
