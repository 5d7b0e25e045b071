/*
 * Contracts for a control that reports its selection as one string, and for a listener that gets
 * callbacks for actions, value changes, browse events and tab selection, each naming the source
 * control.
 */
using System.Collections.Generic;

namespace Galdemex.Windows.DynamicUI;
public interface IBrowseControl
{
    string GetSelectedValues();
}
public interface IFormActionListener
{
    void OnControlAction(Control control, string actionId);
    void OnInputChanged(Control control, string value);
    void OnCheckBoxChanged(Control control, bool isChecked);
    void OnListBoxChanged(Control control, string value);
    void OnRichBoxChanged(Control control, string value);
    void OnRichBoxPinChanged(Control control);
    /// <summary>
    /// eventType names the browse event, and eventParams holds its named string arguments.
    /// </summary>
    void OnBrowseAction(Control control, string eventType, Dictionary<string, string> eventParams);
    void OnTabSelected(Control control, int tabIndex);
}
