/*
 * Fixed strings for the form XML: OneTag names its elements and attributes, Lang adds further
 * attribute and value names, and CodeLang holds one more constant. All of them are const, so their
 * values are copied into every assembly that uses them at compile time, and a changed value needs
 * those assemblies rebuilt.
 */
namespace Galdemex.Windows.DynamicUI;

/// <summary>
/// Element and attribute names of the form XML that FormParser reads.
/// </summary>
public static class OneTag
{
    /// <summary>
    /// Each constant is the exact text matched in the XML; the C# name is only a label and can
    /// differ from that text, as several below do.
    /// </summary>
    public const string Form = "form";
    public const string Window = "window";
    public const string Panel = "panel";
    public const string Tab = "tab";
    public const string Page = "page";
    public const string Buttons = "buttons";
    public const string Button = "button";
    public const string Group = "group";
    public const string Inline = "inline";
    public const string InputBox = "inputbox";
    public const string Input = "input";
    public const string Label = "label";
    public const string CheckBox = "checkbox";
    public const string ListBox = "listbox";
    public const string Browse = "browse";
    public const string Html = "html";
    public const string HtmlView = "htmlview";
    public const string Picture = "picture";
    public const string Canvas = "canvas";
    public const string RichBoxes = "richboxes";
    public const string RichBox = "richbox";
    public const string Cols = "cols";
    public const string Column = "column";
    public const string Rows = "rows";
    public const string Row = "row";
    public const string Value = "value";
    public const string Item = "item";
    public const string AttId = "id";
    public const string AttTitle = "title";
    /// <summary>
    /// Same text as AttTitle, so both constants name one attribute.
    /// </summary>
    public const string TitleAttribute = "title";
    public const string AttBgcolor = "bgcolor";
    public const string AttInvisible = "invisible";
    public const string AttWeight = "weight";
    public const string AttDock = "dock";
    public const string AttAudio = "audio";
    public const string AttVibrate = "vibrate";
    public const string AttTriggerScanned = "triggerScanned";
    public const string AttFocusedObjectId = "focusedObjectId";
    public const string AttAutoGetPicture = "autoGetPicture";
    public const string AttPictureSource = "pictureSource";
    public const string AttResponsive = "responsive";
    public const string AttEnabled = "enabled";
    public const string AttValid = "valid";
    public const string AttPlaceholder = "placeholder";
    public const string AttMultiline = "multiline";
    public const string AttLines = "lines";
    public const string AttChecked = "checked";
    public const string AttSorting = "sorting";
    public const string AttUrl = "url";
    public const string PositionAttribute = "position";
    public const string RatioAttribute = "ratio";
    public const string ProportionalAttribute = "proportional";
    /// <summary>
    /// TriggerChangeShortAttribute holds different, shorter text than TriggerChangeAttribute, so
    /// the two are distinct attribute names.
    /// </summary>
    public const string TriggerChangeAttribute = "triggerChange";
    public const string TriggerChangeShortAttribute = "trigger";
    public const string ColorAttribute = "color";
    public const string TypeAttribute = "type";
    public const string InputTypeAttribute = "inputType";
    public const string SelectAllAttribute = "selectAll";
    public const string ClearButtonAttribute = "clearButton";
    /// <summary>
    /// The texts differ from the constant names here: BoldAttribute is "fontBold", ItalicAttribute
    /// "fontItalic" and AlignAttribute "textAlign".
    /// </summary>
    public const string BoldAttribute = "fontBold";
    public const string ItalicAttribute = "fontItalic";
    public const string TextColorAttribute = "textColor";
    /// <summary>
    /// TextColorAttribute and ForeColorAttribute are two different attribute texts.
    /// </summary>
    public const string ForeColorAttribute = "foreColor";
    public const string AlignAttribute = "textAlign";
    public const string SelectedValueAttribute = "selectedValue";
    public const string EnableSelectingAttribute = "enableSelecting";
    public const string MultiSelectAttribute = "multiSelect";
    public const string SelectFirstRowAttribute = "selectFirstRow";
    public const string RowFilterAttribute = "rowFilter";
    public const string FilterColumnAttribute = "filterColumn";
    public const string FilterOperatorAttribute = "filterOperator";
    public const string FilterValueAttribute = "filterValue";
    public const string ButtonOkAttribute = "buttonOk";
    public const string ButtonCancelAttribute = "buttonCancel";
    public const string ButtonNewAttribute = "buttonNew";
    public const string ButtonDeleteAttribute = "buttonDelete";
    public const string ButtonCustomAttribute = "buttonCustom";
    public const string ButtonCustomLabelAttribute = "buttonCustomLabel";
    public const string CaptionAttribute = "caption";
    public const string DataTypeAttribute = "dataType";
    public const string HtmlContentAttribute = "content";
    public const string WidthAttribute = "width";
    public const string HeightAttribute = "height";
    public const string LineColorAttribute = "lineColor";
    public const string LineWidthAttribute = "lineWidth";
    /// <summary>
    /// Horizontal and Vertical are direction values, not names; CreatePanel compares a panel's
    /// Direction with Vertical ignoring case, so any other value, Horizontal or none included, lays
    /// the children out in a row.
    /// </summary>
    public const string Horizontal = "Horizontal";
    public const string Vertical = "Vertical";
}

/// <summary>
/// Some names here overlap OneTag's under other spellings: Bold is "bold" where
/// OneTag.BoldAttribute is "fontBold", AttTextcolor is all lower case unlike "textColor", Color
/// holds "fontColor", and Value has the same text as OneTag.Value.
/// </summary>
public static class Lang
{
    public const string Align = "align";
    public const string AttTextcolor = "textcolor";
    public const string Bold = "bold";
    public const string Breakpoint = "breakpoint";
    public const string Color = "fontColor";
    public const string Confirmed = "confirmed";
    public const string Dir = "dir";
    public const string HasText = "hasText";
    public const string Index = "index";
    public const string Italic = "italic";
    public const string NavNext = "navNext";
    public const string NavPrev = "navPrev";
    public const string Note = "note";
    public const string NoteColor = "noteColor";
    public const string Pinned = "pinned";
    public const string Readonly = "readonly";
    public const string Sort = "sort";
    public const string Text = "text";
    public const string Value = "value";
    public const string Yes = "yes";
    public const string No = "no";
}

public static class CodeLang
{
    public const string Empty = "";
}
