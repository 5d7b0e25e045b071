using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace Galdemex.Windows.DynamicUI;

/// <summary>
/// Keyboard handling of a combo box in a form, as on the login window: while the drop-down is
/// closed the arrow keys move focus to the neighbouring controls; Enter takes the highlighted item,
/// closes the drop-down and runs onEnter; Escape closes an open drop-down and runs onEscape, which
/// may mark the key handled.
/// </summary>
public sealed class ComboBoxNavigationController
{
    private readonly ComboBox comboBox;

    private readonly Action onEnter;

    private readonly Action<KeyEventArgs> onEscape;

    public ComboBoxNavigationController(ComboBox comboBox, Action onEnter, Action<KeyEventArgs> onEscape)
    {
        this.comboBox = comboBox;
        this.onEnter = onEnter;
        this.onEscape = onEscape;
        comboBox.PreviewKeyDown += OnPreviewKeyDown;
    }

    public ComboBoxItem CreateComboBoxItem(string text, object tag)
    {
        return new ComboBoxItem { Content = text, Tag = tag };
    }

    /// <summary>
    /// Called after the items or the selection were set in code: a list that has items but no
    /// selection shows its first item.
    /// </summary>
    public void UpdateSelectedItemDisplay()
    {
        if (comboBox.SelectedIndex < 0 && comboBox.Items.Count > 0)
        {
            comboBox.SelectedIndex = 0;
        }
    }

    private void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            e.Handled = true;
            if (comboBox.IsDropDownOpen)
            {
                // While the drop-down is open the item under the keyboard highlight is not
                // selected yet, so it is selected here before closing.
                for (int i = 0; i < comboBox.Items.Count; i++)
                {
                    if (comboBox.ItemContainerGenerator.ContainerFromIndex(i) is ComboBoxItem item && item.IsHighlighted)
                    {
                        comboBox.SelectedIndex = i;
                        break;
                    }
                }
                comboBox.IsDropDownOpen = false;
            }
            onEnter?.Invoke();
        }
        else if (e.Key == Key.Escape)
        {
            // Closing an open drop-down is all the key does beyond onEscape, so it does not reach
            // the window's own Escape handling.
            if (comboBox.IsDropDownOpen)
            {
                comboBox.IsDropDownOpen = false;
                e.Handled = true;
            }
            onEscape?.Invoke(e);
        }
        else if (!comboBox.IsDropDownOpen && (e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Left || e.Key == Key.Right))
        {
            e.Handled = true;
            var direction = e.Key == Key.Up ? FocusNavigationDirection.Up :
                            e.Key == Key.Down ? FocusNavigationDirection.Down :
                            e.Key == Key.Left ? FocusNavigationDirection.Left :
                            FocusNavigationDirection.Right;
            // With nothing in that direction, focus follows the tab order instead.
            var fallback = e.Key == Key.Up || e.Key == Key.Left ? FocusNavigationDirection.Previous : FocusNavigationDirection.Next;
            if (!comboBox.MoveFocus(new TraversalRequest(direction)))
            {
                comboBox.MoveFocus(new TraversalRequest(fallback));
            }
        }
    }
}
