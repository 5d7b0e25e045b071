/*
 * Turns an XML form description into a tree of Control objects. Parse reads the text and hands the
 * root element to ParseElement, which picks a tag-specific parser by the element's local name,
 * then applies the attributes every control shares and recurses into child elements for tags whose
 * parser does not walk its own children. The group and list box parsers walk their children
 * themselves. Tab, Browse and ListBox read page, column, row and item elements as data rather than
 * controls, and Html keeps nested markup as text. Missing or unparsable enum and string attributes
 * fall back to per-control defaults, but any exception thrown while parsing makes the whole result
 * null.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Media;
using System.Xml.Linq;

namespace Galdemex.Windows.DynamicUI
{
    /// <summary>
    /// Holds no fields, so one instance can parse any number of documents in turn.
    /// </summary>
    public class FormParser
    {
        /// <summary>
        /// Returns the control built from the root element, or null when the text is not
        /// well-formed XML or when building the tree throws.
        /// </summary>
        public Control Parse(string xmlString)
        {
            try
            {
                XDocument doc = XDocument.Parse(xmlString);
                return ParseElement(doc.Root);
            }
            catch
            {
                // The catch also covers ParseElement and the parsers it calls, so a single bad
                // value anywhere in the tree discards the whole form. For example, weight="abc" on
                // a nested control makes the (int?) cast throw, and Parse returns null.
                return null;
            }
        }

        /// <summary>
        /// Recursive step: builds one control, overlays the shared attributes, then adds parsed
        /// children. A null child result is skipped, so the Children lists hold no nulls.
        /// </summary>
        private Control ParseElement(XElement e)
        {
            if (e == null)
                return null;

            // Matching uses the local name only, so a namespace prefix on a tag does not change
            // its parser. An unknown tag becomes a bare Panel, built without ParsePanel, and its
            // children are still parsed into it.
            Control control = e.Name.LocalName switch
            {
                OneTag.Form => ParseForm(e),
                OneTag.Window => ParseForm(e),
                OneTag.Panel => ParsePanel(e),
                OneTag.Tab => ParseTab(e),
                OneTag.Buttons => ParseButtons(e),
                OneTag.Button => ParseButton(e),
                OneTag.Group => ParseGroup(e, true),
                OneTag.Inline => ParseGroup(e, false),
                OneTag.InputBox => ParseInputBox(e, true),
                OneTag.Input => ParseInputBox(e, false),
                OneTag.Label => ParseLabel(e),
                OneTag.CheckBox => ParseCheckBox(e),
                OneTag.ListBox => ParseListBox(e),
                OneTag.Browse => ParseBrowse(e),
                OneTag.Html => ParseHtml(e),
                OneTag.HtmlView => ParseHtml(e),
                OneTag.Picture => ParsePicture(e),
                OneTag.Canvas => ParseCanvas(e),
                OneTag.RichBoxes => ParseMdText(e),
                OneTag.RichBox => ParseRichBox(e),
                _ => new Panel()
            };

            // The shared attributes are applied after the tag-specific parser has run. They
            // overwrite whatever that parser set for Id, BgColor, Invisible and Weight; Text keeps
            // the parser's value when there is no title.
            control.Id = (string)e.Attribute(OneTag.AttId);
            control.Text = (string)e.Attribute(OneTag.AttTitle) ?? control.Text;
            control.BgColor = (string)e.Attribute(OneTag.AttBgcolor);
            // The (bool?) and (int?) casts go through XmlConvert. They accept only forms such as
            // "true", "false", "1" and "0" for booleans and plain integers for numbers; any other
            // value throws and ends the whole parse.
            control.Invisible = (bool?)e.Attribute(OneTag.AttInvisible) ?? false;
            control.Weight = (int?)e.Attribute(OneTag.AttWeight) ?? 0;

            // Enum.TryParse fails on a missing attribute, so Dock keeps whatever the tag parser
            // set, such as Top for RichBoxes. It matches names without regard to case and also
            // accepts numeric strings.
            if (Enum.TryParse<DockType>((string)e.Attribute(OneTag.AttDock), true, out var dock))
                control.Dock = dock;

            // These tags are excluded because their parsers already handle what is inside. Group
            // and ListBox add their own children, so the generic loop would add them twice. Html
            // keeps inner markup as content, which should not also become controls.
            if (
                e.Name.LocalName != OneTag.Html
                && e.Name.LocalName != OneTag.HtmlView
                && e.Name.LocalName != OneTag.Group
                && e.Name.LocalName != OneTag.Inline
                && e.Name.LocalName != OneTag.ListBox
            )
            {
                foreach (var child in e.Elements())
                {
                    // Cols, Rows and Item elements are data for Browse and ListBox, not controls,
                    // so they never become children here.
                    if (
                        child.Name.LocalName != OneTag.Cols
                        && child.Name.LocalName != OneTag.Rows
                        && child.Name.LocalName != OneTag.Item
                    )
                    {
                        // Under a Tab, Page elements were already turned into tab definitions by
                        // ParseTab and are skipped. Elements nested inside a page are not visited
                        // by any method here. A Page under any other parent falls to the default
                        // case and becomes a Panel.
                        if (
                            e.Name.LocalName != OneTag.Tab
                            || child.Name.LocalName != OneTag.Page
                        )
                        {
                            var childControl = ParseElement(child);
                            if (childControl != null)
                                control.Children.Add(childControl);
                        }
                    }
                }
            }

            return control;
        }

        /// <summary>
        /// Defaults when an attribute is absent: TriggerCodeScanned true, AutoGetPicture false, and
        /// PictureSource All, which is also used when the value names no member. Title is a
        /// separate property from Text, which ParseElement fills from the shared title attribute.
        /// </summary>
        private Form ParseForm(XElement e) => new()
        {
            Title = (string)e.Attribute(OneTag.TitleAttribute),
            Audio = (string)e.Attribute(OneTag.AttAudio),
            Vibrate = (int?)e.Attribute(OneTag.AttVibrate),
            TriggerCodeScanned = (bool?)e.Attribute(OneTag.AttTriggerScanned) ?? true,
            FocusedObjectId = (string)e.Attribute(OneTag.AttFocusedObjectId),
            AutoGetPicture = (bool?)e.Attribute(OneTag.AttAutoGetPicture) ?? false,
            PictureSource = Enum.TryParse<PictureSourceType>((string)e.Attribute(OneTag.AttPictureSource), true, out var source)
                ? source
                : PictureSourceType.All
        };

        private Panel ParsePanel(XElement e)
        {
            var panel = new Panel();

            // The exact attribute name is tried first. Failing that, any attribute whose local
            // name matches without regard to case is used, so Dir, DIR or a namespaced dir are
            // also found.
            string dirValue = (string)(e.Attribute(Lang.Dir) ?? e.Attributes().FirstOrDefault(a => a.Name.LocalName.Equals(Lang.Dir, StringComparison.OrdinalIgnoreCase)));
            // Direction is kept as a trimmed string and is not checked against known values; blank
            // or absent means Horizontal for now.
            panel.Direction = !string.IsNullOrWhiteSpace(dirValue) ? dirValue.Trim() : OneTag.Horizontal;

            panel.Responsive = ReadBool(e, OneTag.AttResponsive) ?? false;

            var bpAttr = (string)(e.Attribute(Lang.Breakpoint) ?? e.Attributes().FirstOrDefault(a => a.Name.LocalName.Equals(Lang.Breakpoint, StringComparison.OrdinalIgnoreCase)));
            // NumberStyles.Any with the invariant culture accepts forms such as " 1,200 " as 1200.
            // A value that parses forces Responsive on even when the responsive attribute says
            // false.
            if (!string.IsNullOrWhiteSpace(bpAttr) && double.TryParse(bpAttr, NumberStyles.Any, CultureInfo.InvariantCulture, out double bpValue))
            {
                panel.Breakpoint = bpValue;
                panel.Responsive = true;
            }

            // A responsive panel without an explicit direction stacks vertically. For example,
            // breakpoint="600" alone gives Breakpoint 600, Responsive true and Direction Vertical,
            // while adding dir="Horizontal" keeps Horizontal.
            if (panel.Responsive && string.IsNullOrWhiteSpace(dirValue))
                panel.Direction = OneTag.Vertical;

            return panel;
        }

        private Buttons ParseButtons(XElement e)
        {
            // Unlike ParsePanel, the direction here is parsed into an enum; a missing or
            // unrecognised value gives Horizontal.
            var dirAttr = (string)(e.Attribute(Lang.Dir) ?? e.Attributes().FirstOrDefault(a => a.Name.LocalName.Equals(Lang.Dir, StringComparison.OrdinalIgnoreCase)));
            return new Buttons
            {
                Direction = !string.IsNullOrEmpty(dirAttr) && Enum.TryParse<DirectionType>(dirAttr, true, out var dir)
                    ? dir
                    : DirectionType.Horizontal
            };
        }

        /// <summary>
        /// The label comes from an attribute named by the same constant as the Label tag. Enabled
        /// defaults to true.
        /// </summary>
        private Button ParseButton(XElement e) => new()
        {
            Label = (string)e.Attribute(OneTag.Label),
            Enabled = (bool?)e.Attribute(OneTag.AttEnabled) ?? true
        };

        /// <summary>
        /// Serves both Group (labelsLeft true, default position Left) and Inline (labelsLeft false,
        /// default position Up).
        /// </summary>
        private GroupPanel ParseGroup(XElement e, bool labelsLeft)
        {
            string positionString = (string)e.Attribute(OneTag.PositionAttribute);
            var labelPosition = !string.IsNullOrEmpty(positionString) && Enum.TryParse<PositionType>(positionString, true, out var pos)
                ? pos
                : labelsLeft
                    ? PositionType.Left
                    : PositionType.Up;

            // The proportional attribute is read only when the ratio attribute is absent. A ratio
            // attribute that is present but invalid does not fall through to it.
            string ratioString = (string)(e.Attribute(OneTag.RatioAttribute) ?? e.Attribute(OneTag.ProportionalAttribute));
            int ratio = (int.TryParse(ratioString, out var rVal) ? rVal : 0);
            // A missing, unparsable, zero or negative ratio becomes 50 for side labels and 100
            // otherwise. For example, an Inline with no attributes gets Up and 100, and
            // position="Right" with ratio="0" gets 50.
            int finalRatio = (ratio > 0) ? ratio : ((labelPosition == PositionType.Left || labelPosition == PositionType.Right) ? 50 : 100);

            var group = new GroupPanel
            {
                LabelPosition = labelPosition,
                Ratio = finalRatio,
            };

            foreach (var child in e.Elements())
            {
                if (
                    child.Name.LocalName != OneTag.Cols
                    && child.Name.LocalName != OneTag.Rows
                    && child.Name.LocalName != OneTag.Item
                )
                {
                    var childControl = ParseElement(child);
                    if (childControl != null)
                    {
                        // The group's position and ratio overwrite whatever the box child set from
                        // its own attributes, because ParseElement has already run on it. Non-box
                        // children keep their own settings.
                        if (childControl is BoxControl boxChild)
                        {
                            boxChild.Ratio = finalRatio;
                            boxChild.LabelPosition = labelPosition;
                        }
                        group.Children.Add(childControl);
                    }
                }
            }

            return group;
        }

        /// <summary>
        /// Lenient boolean read. It finds the attribute by exact name and then by local name
        /// without regard to case. Blank values return defaultValue. bool.TryParse accepts any
        /// casing of true and false, but "1" and "0" fall through to the Lang.Yes and Lang.No
        /// comparisons and otherwise yield defaultValue.
        /// </summary>
        private static bool? ReadBool(XElement e, string attrName, bool? defaultValue = null)
        {
            var attr = e.Attribute(attrName)
                ?? e.Attributes().FirstOrDefault(x => x.Name.LocalName.Equals(attrName, StringComparison.OrdinalIgnoreCase));

            if (attr == null || string.IsNullOrWhiteSpace(attr.Value))
                return defaultValue;

            string val = attr.Value.Trim();
            if (bool.TryParse(val, out bool boolResult))
                return boolResult;

            // These comparisons are exact and case-sensitive, unlike bool.TryParse above.
            if (val == Lang.Yes)
                return true;

            if (val == Lang.No)
                return false;

            return defaultValue;
        }

        /// <summary>
        /// Reads the attributes shared by InputBox, CheckBox and ListBox. Callers deconstruct the
        /// tuple by position, so its order must stay in step with every call site. No caller
        /// overrides defaultPosition or defaultRatio.
        /// </summary>
        private (string, bool, bool, bool, PositionType, string, int)
        ParseBox(XElement e, bool defaultTrigger, PositionType defaultPosition = PositionType.Left, int defaultRatio = 50)
        {
            string label = (string)e.Attribute(OneTag.Label);
            bool enabled = (bool?)e.Attribute(OneTag.AttEnabled) ?? true;
            bool valid = ReadBool(e, OneTag.AttValid, true) ?? true;

            // The long attribute name wins when present. Only a value bool.TryParse accepts
            // overrides defaultTrigger, so triggerchange="yes" keeps the default: true for
            // InputBox, CheckBox and ListBox, false for Input.
            var triggerAttr = (string)e.Attribute(OneTag.TriggerChangeAttribute) ?? (string)e.Attribute(OneTag.TriggerChangeShortAttribute);
            bool triggerChange = !string.IsNullOrEmpty(triggerAttr) && bool.TryParse(triggerAttr, out bool tVal) ? tVal : defaultTrigger;

            string positionString = (string)e.Attribute(OneTag.PositionAttribute);
            var labelPosition = !string.IsNullOrEmpty(positionString) && Enum.TryParse<PositionType>(positionString, true, out var pos) ? pos : defaultPosition;

            string labelColor = (string)e.Attribute(OneTag.ColorAttribute);

            string ratioString = (string)(e.Attribute(OneTag.RatioAttribute) ?? e.Attribute(OneTag.ProportionalAttribute));
            int ratio = (int.TryParse(ratioString, out var rVal) ? rVal : 0);
            // Same fallback as ParseGroup but with defaultRatio. For example, position="Up" with
            // no ratio gives 100, position="Right" with ratio="30" gives 30, and ratio="-5" with
            // the default Left position gives 50.
            int finalRatio = (ratio > 0) ? ratio : ((labelPosition == PositionType.Left || labelPosition == PositionType.Right) ? defaultRatio : 100);

            return (label, enabled, valid, triggerChange, labelPosition, labelColor, finalRatio);
        }

        private InputBox ParseInputBox(XElement e, bool defaultTrigger)
        {
            // If this box sits in a group, ParseGroup later replaces labelPosition and ratio with
            // the group's values.
            var (label, enabled, valid, triggerChange, labelPosition, labelColor, ratio) = ParseBox(e, defaultTrigger);

            InputType inType = InputType.Text;
            // The type attribute takes precedence over the input type attribute, and only its
            // presence decides which one is read.
            var typeStr = (string)(e.Attribute(OneTag.TypeAttribute) ?? e.Attribute(OneTag.InputTypeAttribute));
            if (!string.IsNullOrEmpty(typeStr)) Enum.TryParse<InputType>(typeStr, true, out inType);

            return new InputBox
            {
                Label = label,
                Enabled = enabled,
                Valid = valid,
                TriggerChange = triggerChange,
                LabelPosition = labelPosition,
                LabelColor = labelColor,
                Ratio = ratio,
                Placeholder = (string)e.Attribute(OneTag.AttPlaceholder),
                Multiline = (bool?)e.Attribute(OneTag.AttMultiline) ?? false,
                Lines = (int?)e.Attribute(OneTag.AttLines),
                SelectAll = (bool?)e.Attribute(OneTag.SelectAllAttribute) ?? false,
                ClearButton = (bool?)e.Attribute(OneTag.ClearButtonAttribute) ?? false,
                InputType = inType,
            };
        }

        private LabelControl ParseLabel(XElement e)
        {
            // The title wins, then the text attribute, then the element's text, which is the
            // concatenated text of all descendants. ParseElement applies the title again
            // afterwards, with the same result.
            var label = new LabelControl
            {
                Text = (string)e.Attribute(OneTag.AttTitle) ?? (string)e.Attribute(Lang.Text) ?? e.Value
            };

            bool? boldValue = (bool?)e.Attribute(Lang.Bold);
            // Each Lang attribute is checked before its OneTag counterpart. Both go through
            // XmlConvert, so a value such as "yes" throws rather than falling back.
            label.Bold = boldValue ?? (bool?)e.Attribute(OneTag.BoldAttribute) ?? false;
            bool? italicValue = (bool?)e.Attribute(Lang.Italic);
            label.Italic = italicValue ?? (bool?)e.Attribute(OneTag.ItalicAttribute) ?? false;

            // The first attribute present wins, even one with an empty value, which then stops the
            // chain.
            label.TextColor = (string)e.Attribute(Lang.AttTextcolor)
                ?? (string)e.Attribute(OneTag.TextColorAttribute)
                ?? (string)e.Attribute(Lang.Color)
                ?? (string)e.Attribute(OneTag.ForeColorAttribute)
                ?? (string)e.Attribute(OneTag.ColorAttribute);

            label.Align = (string)e.Attribute(Lang.Align)
                ?? (string)e.Attribute(OneTag.AlignAttribute);

            return label;
        }

        private CheckBox ParseCheckBox(XElement e)
        {
            // Defaults to raising change notifications, and the checkbox starts unchecked unless
            // the checked attribute says otherwise.
            var (label, enabled, valid, triggerChange, labelPosition, labelColor, ratio) = ParseBox(e, true);

            return new CheckBox
            {
                Label = label,
                Enabled = enabled,
                Valid = valid,
                TriggerChange = triggerChange,
                LabelPosition = labelPosition,
                LabelColor = labelColor,
                Ratio = ratio,
                Checked = (bool?)e.Attribute(OneTag.AttChecked) ?? false
            };
        }

        /// <summary>
        /// This parser walks its own children, which is why ParseElement skips its generic
        /// recursion for ListBox.
        /// </summary>
        private ListBox ParseListBox(XElement e)
        {
            var (label, enabled, valid, triggerChange, labelPosition, labelColor, ratio) = ParseBox(e, true);

            var listBox = new ListBox
            {
                Label = label,
                Enabled = enabled,
                Valid = valid,
                TriggerChange = triggerChange,
                LabelPosition = labelPosition,
                LabelColor = labelColor,
                Ratio = ratio,
                SelectedValue = (string)e.Attribute(OneTag.SelectedValueAttribute)
            };

            foreach (var child in e.Elements())
            {
                // Item elements become list entries whose missing value or title is replaced with
                // CodeLang.Empty, not null. Every other child element is parsed as a control.
                if (child.Name.LocalName == OneTag.Item)
                {
                    listBox.Items.Add(new ListItem
                    {
                        Value = (string)child.Attribute(Lang.Value) ?? CodeLang.Empty,
                        Text = (string)child.Attribute(OneTag.AttTitle) ?? CodeLang.Empty
                    });
                }
                else
                {
                    var childControl = ParseElement(child);
                    if (childControl != null)
                        listBox.Children.Add(childControl);
                }
            }

            return listBox;
        }


        /// <summary>
        /// Defaults when an attribute is absent: sorting, selecting and first-row selection on;
        /// multi-select, row filter, all buttons and both navigation flags off; filter column 1;
        /// filter operator Undefined.
        /// </summary>
        private Browse ParseBrowse(XElement e)
        {
            var browse = new Browse()
            {
                EnableSorting = (bool?)e.Attribute(Lang.Sort) ?? true,
                EnableSelecting = (bool?)e.Attribute(OneTag.EnableSelectingAttribute) ?? true,
                MultiSelect = (bool?)e.Attribute(OneTag.MultiSelectAttribute) ?? false,
                SelectFirstRow = (bool?)e.Attribute(OneTag.SelectFirstRowAttribute) ?? true,
                RowFilter = (bool?)e.Attribute(OneTag.RowFilterAttribute) ?? false,
                FilterColumn = (int?)e.Attribute(OneTag.FilterColumnAttribute) ?? 1,
                FilterOperator = Enum.TryParse<FilterOperators>((string)e.Attribute(OneTag.FilterOperatorAttribute), true, out var filterOp) ? filterOp : FilterOperators.Undefined,
                FilterValue = (string)e.Attribute(OneTag.FilterValueAttribute),
                ButtonOK = (bool?)e.Attribute(OneTag.ButtonOkAttribute) ?? false,
                ButtonCancel = (bool?)e.Attribute(OneTag.ButtonCancelAttribute) ?? false,
                ButtonNew = (bool?)e.Attribute(OneTag.ButtonNewAttribute) ?? false,
                ButtonDelete = (bool?)e.Attribute(OneTag.ButtonDeleteAttribute) ?? false,
                ButtonCustom = (bool?)e.Attribute(OneTag.ButtonCustomAttribute) ?? false,
                ButtonCustomLabel = (string)e.Attribute(OneTag.ButtonCustomLabelAttribute),
                NavPrev = (bool?)e.Attribute(Lang.NavPrev) ?? false,
                NavNext = (bool?)e.Attribute(Lang.NavNext) ?? false
            };

            // Element(string) matches a name in no namespace, unlike the local-name checks in
            // ParseElement. Only the first Cols element is read, and only its Column children
            // become columns.
            var colsElement = e.Element(OneTag.Cols);
            if (colsElement != null)
            {
                foreach (var col in colsElement.Elements(OneTag.Column))
                {
                    browse.Columns.Add(new BrowseColumn
                    {
                        Caption = (string)col.Attribute(OneTag.CaptionAttribute),
                        DataType = (string)col.Attribute(OneTag.DataTypeAttribute),
                        Invisible = (bool?)col.Attribute(OneTag.AttInvisible) ?? false,
                        Type = (string)col.Attribute(OneTag.TypeAttribute),
                        Sorting = (string)col.Attribute(OneTag.AttSorting),
                    });
                }
            }

            var rowsElement = e.Element(OneTag.Rows);
            if (rowsElement != null)
            {
                foreach (var row in rowsElement.Elements(OneTag.Row))
                {
                    var newRow = new BrowseRow();
                    // Cell values are taken in document order as raw text. Nothing checks a row's
                    // count against the number of columns, so rows may be ragged.
                    foreach (var value in row.Elements(OneTag.Value))
                    {
                        newRow.Values.Add(value.Value);
                    }
                    browse.Rows.Add(newRow);
                }
            }

            return browse;
        }

        private TabControl ParseTab(XElement e)
        {
            var tabs = new TabControl
            {
                SelectedIndex = (int?)e.Attribute(Lang.Index) ?? 0
            };

            // Only direct Page children are read, and only their id and label. Anything nested in
            // a page stays unparsed.
            foreach (var pageElement in e.Elements(OneTag.Page))
            {
                tabs.Tabs.Add(new TabDefinition
                {
                    Id = (string)pageElement.Attribute(OneTag.AttId),
                    Label = (string)pageElement.Attribute(OneTag.Label)
                });
            }
            return tabs;
        }

        /// <summary>
        /// The content attribute is found by local name without regard to case. When it is absent
        /// or empty, the element body is used instead.
        /// </summary>
        private HtmlControl ParseHtml(XElement e)
        {
            string content = e.Attributes()
                .FirstOrDefault(x => x.Name.LocalName.Equals(OneTag.HtmlContentAttribute, StringComparison.OrdinalIgnoreCase))?.Value;

            if (string.IsNullOrEmpty(content))
            {
                using var reader = e.CreateReader();
                reader.MoveToContent();
                // MoveToContent places the reader on the element so ReadInnerXml returns its inner
                // markup. For example, a body with a bold tag around x yields that markup as a
                // string, while plain text yields just the text.
                content = e.HasElements ? reader.ReadInnerXml() : e.Value;
            }

            return new HtmlControl { Content = content ?? CodeLang.Empty };
        }

        /// <summary>
        /// Both a URL and inline data can be set. Base64 is the element's text and is an empty
        /// string, not null, when there is none.
        /// </summary>
        private Picture ParsePicture(XElement e)
        {
            return new Picture
            {
                Url = (string)e.Attribute(OneTag.AttUrl),
                Base64 = e.Value
            };
        }

        /// <summary>
        /// Every size and line setting stays null when its attribute is absent.
        /// </summary>
        private CanvasControl ParseCanvas(XElement e) => new()
        {
            Width = (int?)e.Attribute(OneTag.WidthAttribute),
            Height = (int?)e.Attribute(OneTag.HeightAttribute),
            LineColor = (string)e.Attribute(OneTag.LineColorAttribute),
            LineWidth = (int?)e.Attribute(OneTag.LineWidthAttribute)
        };

        /// <summary>
        /// Container for rich boxes. Dock defaults to Top, position to Left and proportional to 70,
        /// and its children are parsed by the generic loop in ParseElement.
        /// </summary>
        private RichBoxes ParseMdText(XElement e) => new()
        {

            Dock = Enum.TryParse<DockType>((string)e.Attribute(OneTag.AttDock), true, out var dock)
                ? dock
                : DockType.Top,

            LabelPosition = Enum.TryParse<PositionType>((string)e.Attribute(OneTag.PositionAttribute), true, out var pos)
                ? pos
                : PositionType.Left,

            Proportional = (int?)e.Attribute(OneTag.ProportionalAttribute) ?? 70
        };

        /// <summary>
        /// HasText is true when the attribute is missing or empty, or when it parses as true.
        /// Values such as "false" or "yes" give false. Proportional defaults to 0 here, unlike 70
        /// on the container. Valid and Confirmed use the lenient ReadBool, while ReadOnly and
        /// Pinned use strict XmlConvert casts, and Pinned stays null when absent.
        /// </summary>
        private RichBox ParseRichBox(XElement e)
        {
            string hasText = (string)e.Attribute(Lang.HasText);

            return new RichBox
            {
                HasText = (string.IsNullOrEmpty(hasText)) || (bool.TryParse(hasText, out var b) && b),
                Label = (string)e.Attribute(OneTag.Label),
                LabelColor = (string)e.Attribute(OneTag.ColorAttribute),
                LabelPosition = Enum.TryParse<PositionType>((string)e.Attribute(OneTag.PositionAttribute), true, out var pos)
                    ? pos
                    : PositionType.Up,
                Proportional = (int?)e.Attribute(OneTag.ProportionalAttribute) ?? 0,
                Note = (string)e.Attribute(Lang.Note),
                NoteColor = (string)e.Attribute(Lang.NoteColor),
                ReadOnly = (bool?)e.Attribute(Lang.Readonly) ?? false,
                Placeholder = (string)e.Attribute(OneTag.AttPlaceholder),
                Valid = ReadBool(e, OneTag.AttValid, true) ?? true,
                Pinned = (bool?)e.Attribute(Lang.Pinned),
                Confirmed = ReadBool(e, Lang.Confirmed, false) ?? false,
                InputType = Enum.TryParse<InputType>((string)e.Attribute(OneTag.TypeAttribute) ?? (string)e.Attribute(OneTag.InputTypeAttribute), true, out var ipt)
                    ? ipt
                    : InputType.Text
            };
        }
    }
}
