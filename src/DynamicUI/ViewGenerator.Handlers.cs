/*
 * Holds the event handlers and small per-control state objects that wire generated WPF views to
 * the generator and its actionListener. Mouse-wheel handlers pass a wheel event up to the visual
 * parent when an inner ScrollViewer or DataGrid cannot scroll further that way. FillLayoutState
 * measures the height left in the form's scroller after header and footer, then switches every
 * fill container and the scrollbar between a fitted mode and a scrolling mode. Keyboard handlers
 * turn arrow keys into focus moves with a Previous/Next fallback. Input handlers select text on
 * focus, track validity and report Enter, clicks and changes to the listener. Each state object
 * reads fields that must be assigned before its handlers are attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Galdemex.Windows.DynamicUI;

public partial class ViewGenerator
{
	private sealed partial class StaticHandlers
	{
		/// <summary>
		/// The class has no fields, so this one shared instance can serve as handler target for any
		/// number of controls.
		/// </summary>
		internal static readonly StaticHandlers Instance = new();

		/// <summary>
		/// Hands the wheel to the parent in three cases: no scrollable height at all, wheel down
		/// (negative delta) within half a pixel of the bottom, or wheel up within half a pixel of
		/// the top. With ScrollableHeight 200, VerticalOffset 199.6 and Delta -120, 199.6 &gt;=
		/// 199.5, so the event is forwarded. In every other case the viewer scrolls itself.
		/// </summary>
		internal void ForwardScrollViewerMouseWheel(object sender, MouseWheelEventArgs args)
		{
			ScrollViewer viewer = (ScrollViewer)sender;
			if (viewer.ScrollableHeight <= 0.0)
			{
				// Marking the original handled stops this viewer from consuming it. A new event
				// with the same device, timestamp and delta is raised on the parent, so an outer
				// scroller can react. If the parent is not a UIElement, the wheel is dropped.
				args.Handled = true;
				var forwarded = new MouseWheelEventArgs(args.MouseDevice, args.Timestamp, args.Delta)
				{
					RoutedEvent = UIElement.MouseWheelEvent,
					Source = sender
				};
				(VisualTreeHelper.GetParent(viewer) as UIElement)?.RaiseEvent(forwarded);
			}
			else if (args.Delta < 0 && viewer.VerticalOffset >= viewer.ScrollableHeight - 0.5)
			{
				args.Handled = true;
				var forwarded = new MouseWheelEventArgs(args.MouseDevice, args.Timestamp, args.Delta)
				{
					RoutedEvent = UIElement.MouseWheelEvent,
					Source = sender
				};
				(VisualTreeHelper.GetParent(viewer) as UIElement)?.RaiseEvent(forwarded);
			}
			else if (args.Delta > 0 && viewer.VerticalOffset <= 0.5)
			{
				args.Handled = true;
				var forwarded = new MouseWheelEventArgs(args.MouseDevice, args.Timestamp, args.Delta)
				{
					RoutedEvent = UIElement.MouseWheelEvent,
					Source = sender
				};
				(VisualTreeHelper.GetParent(viewer) as UIElement)?.RaiseEvent(forwarded);
			}
		}

		internal double GetFillMinHeight(FillLayoutInfo info)
		{
			return info.MinHeight;
		}

		/// <summary>
		/// A control counts as fill when it is docked Fill or has a positive Weight. Any other dock
		/// with Weight 0 or less does not.
		/// </summary>
		internal bool IsFillControl(Control control)
		{
			return control.Dock == DockType.Fill || control.Weight > 0;
		}

		internal bool IsBottomDocked(Control control)
		{
			return control.Dock == DockType.Bottom;
		}

		internal bool IsBottomDockedFooter(Control control)
		{
			return control.Dock == DockType.Bottom;
		}

		internal bool IsButtonEnabled(System.Windows.Controls.Button button)
		{
			return button.IsEnabled;
		}

		internal void DoNothing()
		{
		}

		/// <summary>
		/// Keeps an entry only when its key differs from all four reserved keys. The comparison is
		/// ordinal string equality, so a key that differs only in letter case is kept.
		/// </summary>
		internal bool IsNotReservedKey((string Key, string Label) entry)
		{
			return entry.Key != a.dq.boz() && entry.Key != a.dq.bpb() && entry.Key != a.dq.bpd() && entry.Key != a.dq.bpf();
		}

		/// <summary>
		/// Does the same forwarding for a DataGrid, using the ScrollViewer found in its visual
		/// tree. If no viewer is found, the event is left alone. The top test is an exact zero and
		/// the bottom test has no half-pixel tolerance. When ScrollableHeight is 0, both flags are
		/// true and either direction is forwarded.
		/// </summary>
		internal void ForwardDataGridMouseWheel(object sender, MouseWheelEventArgs args)
		{
			DataGrid grid = sender as DataGrid;
			ScrollViewer viewer = GetVisualChild<ScrollViewer>(grid);
			if (viewer != null)
			{
				bool atTop = viewer.VerticalOffset == 0.0;
				bool atBottom = viewer.VerticalOffset >= viewer.ScrollableHeight;
				if (args.Delta > 0 & atTop || args.Delta < 0 & atBottom)
				{
					args.Handled = true;
					var forwarded = new MouseWheelEventArgs(args.MouseDevice, args.Timestamp, args.Delta)
					{
						RoutedEvent = UIElement.MouseWheelEvent,
						Source = sender
					};
					(VisualTreeHelper.GetParent(grid) as UIElement)?.RaiseEvent(forwarded);
				}
			}
		}

		internal int SelectIndex(int index)
		{
			return index;
		}

		internal int SelectValue(int value)
		{
			return value;
		}

		internal string IndexToString(int index)
		{
			return index.ToString();
		}

		/// <summary>
		/// Cancels any browser navigation whose URI does not start with the a.dq.byd() prefix,
		/// compared case-insensitively. A null Uri passes through untouched. After cancelling, only
		/// absolute http, https or mailto links are opened, through the shell's default handler.
		/// Other links are simply blocked.
		/// </summary>
		internal void OnBrowserNavigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs args)
		{
			if (args.Uri != null && !args.Uri.ToString().StartsWith(a.dq.byd(), System.StringComparison.OrdinalIgnoreCase))
			{
				args.Cancel = true;
				if (!IsExternalLink(args.Uri))
				{
					return;
				}
				// A failure to launch the shell handler is swallowed. The navigation stays
				// cancelled and no error reaches the UI.
				try
				{
					System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(args.Uri.AbsoluteUri)
					{
						UseShellExecute = true
					});
				}
				catch
				{
				}

			}
		}

		private static bool IsExternalLink(Uri uri)
		{
			// IsAbsoluteUri is tested first because Uri.Scheme throws for a relative URI. The
			// scheme comparisons ignore case.
			return uri.IsAbsoluteUri
				&& (string.Equals(uri.Scheme, Uri.UriSchemeHttp, StringComparison.OrdinalIgnoreCase)
					|| string.Equals(uri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase)
					|| string.Equals(uri.Scheme, Uri.UriSchemeMailto, StringComparison.OrdinalIgnoreCase));
		}
	}

	/// <summary>
	/// Shared references to the parts of one generated form. FillLayoutState reads the scroller,
	/// header and footer through this object.
	/// </summary>
	private sealed class FormLayoutState
	{
		public FormLayoutGrid LayoutGrid;

		public ViewGenerator Generator;

		public ScrollViewer Scroller;

		public StackPanel HeaderPanel;

		public StackPanel FooterPanel;

		internal void OnSizeChanged(object sender, SizeChangedEventArgs args)
		{
			// Only width changes remeasure the layout grid. A height-only resize leaves it alone.
			if (args.WidthChanged)
			{
				LayoutGrid.InvalidateMeasure();
			}
		}

		internal void OnLoaded(object sender, RoutedEventArgs args)
		{
			// Each load starts the form scrolled to the top.
			Scroller.ScrollToTop();
		}
	}

	private sealed class FillLayoutState
	{
		/// <summary>
		/// Reentrancy guard. Changing scrollbar visibility or container heights can raise
		/// SizeChanged again, which calls Update. While this flag is true, the nested call returns
		/// at once. It is true only inside ApplyFillLayout.
		/// </summary>
		public bool IsUpdating;

		/// <summary>
		/// Delegate that the size and load handlers call. It is assigned by whoever creates this
		/// state.
		/// </summary>
		public Action Update;

		public FormLayoutState Form;

		internal void ApplyFillLayout()
		{
			if (IsUpdating)
			{
				return;
			}
			if (Form.Generator.fillContainers.Count == 0)
			{
				return;
			}
			// Uses the viewport height once the scroller has measured. Before that, it uses
			// ActualHeight minus vertical padding, clamped at zero. If the result is zero, the
			// method does nothing, so an unmeasured form is not switched to scrolling.
			double available = ((Form.Scroller.ViewportHeight > 0.0) ? Form.Scroller.ViewportHeight : Math.Max(0.0, Form.Scroller.ActualHeight - Form.Scroller.Padding.Top - Form.Scroller.Padding.Bottom));
			if (!(available <= 0.0))
			{
				IsUpdating = true;
				try
				{
					double headerHeight = 0.0;
					if (Form.HeaderPanel != null)
					{
						// Uses ActualHeight once the panel has been arranged, otherwise the
						// DesiredSize from its last measure. A first pass before rendering
						// therefore still subtracts a sensible header height.
						headerHeight = ((Form.HeaderPanel.ActualHeight > 0.0) ? Form.HeaderPanel.ActualHeight : Form.HeaderPanel.DesiredSize.Height);
					}
					double footerHeight = 0.0;
					if (Form.FooterPanel != null)
					{
						footerHeight = ((Form.FooterPanel.ActualHeight > 0.0) ? Form.FooterPanel.ActualHeight : Form.FooterPanel.DesiredSize.Height);
					}
					double minimum = Form.Generator.fillContainers.Sum((FillLayoutInfo item) => item.MinHeight);
					double space = available - headerHeight - footerHeight;
					// While the scrollbar is Auto, entering fitted mode needs 10 extra pixels.
					// Once it is Disabled, only the sum of minimums is needed. Example: viewport
					// 600, header 80, footer 40 gives space 480, and minimums 200 + 250 give 450.
					// Under Auto, required is 460, so 480 fits and the form switches to fitted
					// mode. With space 455 it stays scrolling under Auto, but 455 would keep an
					// already fitted form fitted.
					double required = ((Form.Scroller.VerticalScrollBarVisibility == ScrollBarVisibility.Auto) ? (minimum + 10.0) : minimum);
					if (space >= required)
					{
						foreach (FillLayoutInfo info in Form.Generator.fillContainers)
						{
							info.ApplyMode(false);
						}
						// The visibility is written only when it differs, which avoids extra
						// layout passes. Scrolling to the top after disabling keeps content from
						// staying at an earlier offset that the user can no longer scroll back
						// from.
						if (Form.Scroller.VerticalScrollBarVisibility != ScrollBarVisibility.Disabled)
						{
							Form.Scroller.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
							Form.Scroller.ScrollToTop();
						}
					}
					else
					{
						foreach (FillLayoutInfo info in Form.Generator.fillContainers)
						{
							info.ApplyMode(true);
						}
						// Not enough room: fill containers take their limited mode and the
						// scrollbar returns to Auto so the form can scroll.
						if (Form.Scroller.VerticalScrollBarVisibility != ScrollBarVisibility.Auto)
						{
							Form.Scroller.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
						}
					}
				}
				finally
				{
					// The guard is cleared even if ApplyMode throws, so later size changes still
					// run the layout.
					IsUpdating = false;
				}
			}
		}

		internal void OnScrollerSizeChanged(object sender, SizeChangedEventArgs args)
		{
			Update();
		}

		internal void OnHeaderSizeChanged(object sender, SizeChangedEventArgs args)
		{
			Update();
		}

		internal void OnFooterSizeChanged(object sender, SizeChangedEventArgs args)
		{
			Update();
		}

		internal void OnLoaded(object sender, RoutedEventArgs args)
		{
			Form.Scroller.ScrollToTop();
			// Update is queued at Loaded priority so it runs after pending higher-priority layout
			// work, when viewport and header/footer sizes are available.
			Form.Scroller.Dispatcher.BeginInvoke(new Action(Update.Invoke), System.Windows.Threading.DispatcherPriority.Loaded);
		}
	}

	private sealed class TabState
	{
		public ViewGenerator Generator;

		public TabControl Tabs;

		public Border HeaderBorder;

		internal bool TakesFullTab(Control control)
		{
			// A control takes the full tab when IsFillControl accepts it, when it is a Browse, or
			// when it is an HtmlControl docked to the bottom. Any other HtmlControl dock, or dock
			// value 0, does not.
			if (!Generator.IsFillControl(control) && !(control is Browse))
			{
				HtmlControl html = control as HtmlControl;
				if (html != null && html.Dock != 0)
				{
					return html.Dock == DockType.Bottom;
				}
				return false;
			}
			return true;
		}

		internal void OnLoaded(object sender, RoutedEventArgs args)
		{
			// Scrolls enclosing scrollers so the tab header border is visible after load.
			HeaderBorder.BringIntoView();
		}
	}

	private sealed class TabHeaderState
	{
		public Border Header;

		public int Index;

		public TabState Tab;

		internal void OnMouseEnter(object sender, MouseEventArgs args)
		{
			// A resource reference, rather than a fixed brush, lets the hover background follow
			// theme changes while applied.
			Header.SetResourceReference(Border.BackgroundProperty, a.dq.bcd());
		}

		internal void OnMouseLeave(object sender, MouseEventArgs args)
		{
			Header.SetResourceReference(Border.BackgroundProperty, a.dq.bbx());
		}

		/// <summary>
		/// Clicking the tab that is already selected does nothing. For any other tab, only the
		/// listener is told the index; this handler does not change SelectedIndex itself. With no
		/// listener, the click has no effect here.
		/// </summary>
		internal void OnMouseDown(object sender, MouseButtonEventArgs args)
		{
			if (Tab.Tabs.SelectedIndex != Index)
			{
				Tab.Generator.actionListener?.OnTabSelected(Tab.Tabs, Index);
			}
		}
	}

	private sealed class ScrollHeightState
	{
		public ScrollViewer Scroller;

		public double FillHeight;

		internal void ApplyMode(bool limit)
		{
			// Limited mode caps the scroller at FillHeight. Otherwise, positive infinity removes
			// the cap.
			Scroller.MaxHeight = (limit ? FillHeight : double.PositiveInfinity);
		}
	}

	private sealed class UpLabelCheckBoxClick
	{
		public System.Windows.Controls.CheckBox Box;

		public CheckBox Model;

		public ViewGenerator Generator;

		/// <summary>
		/// Toggles the box from its label. A null (indeterminate) state reads as false, so it
		/// becomes checked. The listener hears of it only when the model's TriggerChange is set.
		/// </summary>
		internal void OnClicked(object sender, MouseButtonEventArgs args)
		{
			Box.IsChecked = !Box.IsChecked.GetValueOrDefault();
			if (Model.TriggerChange)
			{
				Generator.actionListener?.OnCheckBoxChanged(Model, Box.IsChecked.GetValueOrDefault());
			}
		}
	}

	private sealed class LeftLabelCheckBoxClick
	{
		public System.Windows.Controls.CheckBox Box;

		public CheckBox Model;

		public ViewGenerator Generator;

		internal void OnClicked(object sender, MouseButtonEventArgs args)
		{
			// Same toggle as the other label handlers: null counts as unchecked, and the listener
			// is told only if TriggerChange is set.
			Box.IsChecked = !Box.IsChecked.GetValueOrDefault();
			if (Model.TriggerChange)
			{
				Generator.actionListener?.OnCheckBoxChanged(Model, Box.IsChecked.GetValueOrDefault());
			}
		}
	}

	private sealed class RowCheckBoxClick
	{
		public System.Windows.Controls.CheckBox Box;

		public CheckBox Model;

		public ViewGenerator Generator;

		internal void OnClicked(object sender, MouseButtonEventArgs args)
		{
			// Row variant of the label toggle with the same null-as-false rule and TriggerChange
			// gate.
			Box.IsChecked = !Box.IsChecked.GetValueOrDefault();
			if (Model.TriggerChange)
			{
				Generator.actionListener?.OnCheckBoxChanged(Model, Box.IsChecked.GetValueOrDefault());
			}
		}
	}

	private sealed class ButtonState
	{
		public System.Windows.Controls.Button View;

		public ViewGenerator Generator;

		public Button Model;

		internal void OnKeyDown(object sender, KeyEventArgs args)
		{
			// Arrow keys are handled here so the button does not act on them. Focus moves
			// spatially in the arrow's direction. If nothing lies that way, Left and Up fall back
			// to Previous and Right and Down to Next. All other keys pass through.
			if (args.Key == Key.Left || args.Key == Key.Up || args.Key == Key.Right || args.Key == Key.Down)
			{
				args.Handled = true;
				FocusNavigationDirection direction;
				FocusNavigationDirection fallback;
				FocusNavigationDirection mapped;
				switch (args.Key)
				{
					case Key.Left:
						mapped = FocusNavigationDirection.Left;
						break;
					case Key.Up:
						mapped = FocusNavigationDirection.Up;
						break;
					case Key.Right:
						mapped = FocusNavigationDirection.Right;
						break;
					case Key.Down:
						mapped = FocusNavigationDirection.Down;
						break;
					default:
						mapped = FocusNavigationDirection.Next;
						break;
				}
				direction = mapped;
				fallback = ((args.Key == Key.Left || args.Key == Key.Up) ? FocusNavigationDirection.Previous : FocusNavigationDirection.Next);
				if (!View.MoveFocus(new TraversalRequest(direction)))
				{
					View.MoveFocus(new TraversalRequest(fallback));
				}
			}
		}

		internal void OnClick(object sender, RoutedEventArgs args)
		{
			// Reports the click with the model and its Id. Nothing happens if no listener is set.
			Generator.actionListener?.OnControlAction(Model, Model.Id);
		}
	}

	private sealed class TextSelectState
	{
		public System.Windows.Controls.TextBox Box;

		public Action FocusCallback;

		public Action ClickCallback;

		internal void OnGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs args)
		{
			// Selects at once, then again after pending input has been processed at Input
			// priority, since that input can reset the selection. The deferred step skips empty
			// text. The callback is created once and reused.
			Box.SelectAll();
			Box.Dispatcher.BeginInvoke(FocusCallback ?? (FocusCallback = SelectAllIfFocused), System.Windows.Threading.DispatcherPriority.Input);
		}

		internal void SelectAllIfFocused()
		{
			if (Box.IsKeyboardFocused && !string.IsNullOrEmpty(Box.Text))
			{
				Box.SelectAll();
			}
		}

		internal void OnPreviewMouseDown(object sender, MouseButtonEventArgs args)
		{
			// Only the first click into an unfocused box is swallowed, so it cannot place the
			// caret. The box is focused and fully selected instead. Once focus is inside, clicks
			// behave normally.
			if (!Box.IsKeyboardFocusWithin)
			{
				args.Handled = true;
				Box.Focus();
				Box.SelectAll();
				Box.Dispatcher.BeginInvoke(ClickCallback ?? (ClickCallback = SelectAllAfterClick), System.Windows.Threading.DispatcherPriority.Input);
			}
		}

		internal void SelectAllAfterClick()
		{
			if (Box.IsKeyboardFocused && !string.IsNullOrEmpty(Box.Text))
			{
				Box.SelectAll();
			}
		}
	}

	private sealed class PasswordSelectState
	{
		public PasswordBox Box;

		public Action FocusCallback;

		public Action ClickCallback;

		internal void OnGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs args)
		{
			// Same select-on-focus scheme as TextSelectState, using Password for the emptiness
			// check.
			Box.SelectAll();
			Box.Dispatcher.BeginInvoke(FocusCallback ?? (FocusCallback = SelectAllIfFocused), System.Windows.Threading.DispatcherPriority.Input);
		}

		internal void SelectAllIfFocused()
		{
			if (Box.IsKeyboardFocused && !string.IsNullOrEmpty(Box.Password))
			{
				Box.SelectAll();
			}
		}

		internal void OnPreviewMouseDown(object sender, MouseButtonEventArgs args)
		{
			// First click into an unfocused password box is swallowed and turned into focus plus
			// select all, with a deferred repeat.
			if (!Box.IsKeyboardFocusWithin)
			{
				args.Handled = true;
				Box.Focus();
				Box.SelectAll();
				Box.Dispatcher.BeginInvoke(ClickCallback ?? (ClickCallback = SelectAllAfterClick), System.Windows.Threading.DispatcherPriority.Input);
			}
		}

		internal void SelectAllAfterClick()
		{
			if (Box.IsKeyboardFocused && !string.IsNullOrEmpty(Box.Password))
			{
				Box.SelectAll();
			}
		}
	}

	private sealed class InputState
	{
		public ViewGenerator Generator;

		public InputBox Model;

		public FrameworkElement Editor;

		public System.Windows.Controls.TextBox TextEditor;

		public TextBlock Placeholder;

		public System.Windows.Controls.TextBox ClearableText;

		internal void OnKeyDown(object sender, KeyEventArgs args)
		{
			// Up and Down always leave the editor, falling back to Previous or Next when no
			// element lies in that direction.
			if (args.Key == Key.Up)
			{
				args.Handled = true;
				if (!Editor.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up)))
				{
					Editor.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
				}
				return;
			}
			if (args.Key == Key.Down)
			{
				args.Handled = true;
				if (!Editor.MoveFocus(new TraversalRequest(FocusNavigationDirection.Down)))
				{
					Editor.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
				}
				return;
			}
			if (args.Key == Key.Left)
			{
				if (Editor is System.Windows.Controls.TextBox textBox)
				{
					// Left leaves a TextBox only when everything is selected, the caret is at 0,
					// or the text is empty. With text "abc" and caret at 2, Left just moves the
					// caret; at caret 0, it moves focus. A PasswordBox always moves focus, and
					// other editor types ignore Left.
					if (textBox.SelectionLength == textBox.Text.Length || textBox.CaretIndex == 0 || string.IsNullOrEmpty(textBox.Text))
					{
						args.Handled = true;
						if (!Editor.MoveFocus(new TraversalRequest(FocusNavigationDirection.Left)))
						{
							Editor.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
						}
					}
				}
				else if (Editor is System.Windows.Controls.PasswordBox)
				{
					args.Handled = true;
					if (!Editor.MoveFocus(new TraversalRequest(FocusNavigationDirection.Left)))
					{
						Editor.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
					}
				}
			}
			else
			{
				if (args.Key != Key.Right)
				{
					return;
				}
				if (Editor is System.Windows.Controls.TextBox textBox)
				{
					// Right leaves a TextBox when everything is selected, the caret is at or past
					// the end, or the text is empty. Otherwise the caret moves normally.
					if (textBox.SelectionLength == textBox.Text.Length || textBox.CaretIndex >= textBox.Text.Length || string.IsNullOrEmpty(textBox.Text))
					{
						args.Handled = true;
						if (!Editor.MoveFocus(new TraversalRequest(FocusNavigationDirection.Right)))
						{
							Editor.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
						}
					}
				}
				else if (Editor is System.Windows.Controls.PasswordBox)
				{
					args.Handled = true;
					if (!Editor.MoveFocus(new TraversalRequest(FocusNavigationDirection.Right)))
					{
						Editor.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
					}
				}
			}
		}

		internal void OnClearClick(object sender, RoutedEventArgs args)
		{
			// Clears the text and returns focus to the box so typing can continue.
			ClearableText.Text = a.dq.bac();
			ClearableText.Focus();
		}
	}

	private sealed class PasswordEnterState
	{
		public PasswordBox Box;

		public InputState Input;

		internal void OnKeyDown(object sender, KeyEventArgs args)
		{
			// Enter submits the current password to the listener. Marking it handled stops further
			// processing of the key.
			if (args.Key == Key.Return)
			{
				Input.Generator.actionListener?.OnInputChanged(Input.Model, Box.Password);
				args.Handled = true;
			}
		}
	}

	private sealed class TextEnterState
	{
		public System.Windows.Controls.TextBox Box;

		public InputState Input;

		internal void OnKeyDown(object sender, KeyEventArgs args)
		{
			if (args.Key == Key.Return)
			{
				// Enter submits the current text to the listener and is marked handled.
				Input.Generator.actionListener?.OnInputChanged(Input.Model, Box.Text);
				args.Handled = true;
			}
		}
	}

	private sealed class TextValidationState
	{
		/// <summary>
		/// While true, text changes are not treated as user edits. ScheduleReset clears it at
		/// Loaded priority, after pending higher-priority work.
		/// </summary>
		public bool Suppress;

		public InputState Input;

		public Action ResetCallback;

		internal void ScheduleReset(object sender, RoutedEventArgs args)
		{
			Input.TextEditor.Dispatcher.BeginInvoke(ResetCallback ?? (ResetCallback = ResetSuppress), System.Windows.Threading.DispatcherPriority.Loaded);
		}

		internal void ResetSuppress()
		{
			Suppress = false;
		}

		internal void OnTextChanged(object sender, TextChangedEventArgs args)
		{
			if (Input.Placeholder != null)
			{
				// The placeholder shows only while the text is empty.
				Input.Placeholder.Visibility = ((!string.IsNullOrEmpty(Input.TextEditor.Text)) ? Visibility.Collapsed : Visibility.Visible);
			}
			// Only a change made while the editor has keyboard focus marks the model invalid. Once
			// Valid is false, later changes skip this block until something sets it true again.
			if (!Suppress && (Input.TextEditor.IsKeyboardFocused || Input.TextEditor.IsKeyboardFocusWithin) && Input.Model.Valid)
			{
				Input.Model.Valid = false;
				AppTheme.SetIsInvalid(Input.TextEditor, value: true);
			}
		}
	}

	private sealed class PasswordValidationState
	{
		public PasswordBox Box;

		public bool Suppress;

		public InputState Input;

		public Action ResetCallback;

		internal void ScheduleReset(object sender, RoutedEventArgs args)
		{
			Box.Dispatcher.BeginInvoke(ResetCallback ?? (ResetCallback = ResetSuppress), System.Windows.Threading.DispatcherPriority.Loaded);
		}

		internal void ResetSuppress()
		{
			Suppress = false;
		}

		internal void OnPasswordChanged(object sender, RoutedEventArgs args)
		{
			if (Input.Placeholder != null)
			{
				// The placeholder shows only while the password is empty.
				Input.Placeholder.Visibility = ((!string.IsNullOrEmpty(Box.Password)) ? Visibility.Collapsed : Visibility.Visible);
			}
			// Same rule as for text: a focused edit outside the suppress window flips Valid to
			// false once and sets the theme's invalid flag on the box.
			if (!Suppress && (Box.IsKeyboardFocused || Box.IsKeyboardFocusWithin) && Input.Model.Valid)
			{
				Input.Model.Valid = false;
				AppTheme.SetIsInvalid(Box, value: true);
			}
		}
	}

	private sealed class ClearButtonState
	{
		public System.Windows.Controls.Button ClearButton;

		public InputState Input;

		internal void OnTextChanged(object sender, TextChangedEventArgs args)
		{
			// The clear button is collapsed whenever the clearable text is empty.
			ClearButton.Visibility = (string.IsNullOrEmpty(Input.ClearableText.Text) ? Visibility.Collapsed : Visibility.Visible);
		}
	}

	private sealed class CheckBoxState
	{
		public System.Windows.Controls.CheckBox View;

		public ViewGenerator Generator;

		public CheckBox Model;

		internal void OnKeyDown(object sender, KeyEventArgs args)
		{
			// Same arrow-to-focus mapping as ButtonState, with Previous or Next as the fallback.
			if (args.Key == Key.Left || args.Key == Key.Up || args.Key == Key.Right || args.Key == Key.Down)
			{
				args.Handled = true;
				FocusNavigationDirection direction;
				FocusNavigationDirection fallback;
				FocusNavigationDirection mapped;
				switch (args.Key)
				{
					case Key.Left:
						mapped = FocusNavigationDirection.Left;
						break;
					case Key.Up:
						mapped = FocusNavigationDirection.Up;
						break;
					case Key.Right:
						mapped = FocusNavigationDirection.Right;
						break;
					case Key.Down:
						mapped = FocusNavigationDirection.Down;
						break;
					default:
						mapped = FocusNavigationDirection.Next;
						break;
				}
				direction = mapped;
				fallback = ((args.Key == Key.Left || args.Key == Key.Up) ? FocusNavigationDirection.Previous : FocusNavigationDirection.Next);
				if (!View.MoveFocus(new TraversalRequest(direction)))
				{
					View.MoveFocus(new TraversalRequest(fallback));
				}
			}
		}

		internal void OnCheckedChanged(object sender, RoutedEventArgs args)
		{
			// Reports every checked change, with null read as false. Unlike the label click
			// handlers, this does not check TriggerChange.
			Generator.actionListener?.OnCheckBoxChanged(Model, View.IsChecked.GetValueOrDefault());
		}
	}

	private sealed class ListBoxState
	{
		public ListBox Model;

		public System.Windows.Controls.ComboBox Combo;

		public ViewGenerator Generator;

		/// <summary>
		/// Runs only when TriggerChange is set. The value comes from the selected ComboBoxItem's
		/// Tag, otherwise from SelectedValue, otherwise the a.dq.bac() value. An item with a null
		/// Tag falls through to SelectedValue.
		/// </summary>
		internal void NotifySelectionChanged()
		{
			if (Model.TriggerChange)
			{
				string value = a.dq.bac();
				if (Combo.SelectedItem is System.Windows.Controls.ComboBoxItem item && item.Tag != null)
				{
					value = item.Tag.ToString() ?? a.dq.bac();
				}
				else if (Combo.SelectedValue != null)
				{
					value = Combo.SelectedValue.ToString() ?? a.dq.bac();
				}
				Generator.actionListener?.OnListBoxChanged(Model, value);
			}
		}
	}

	private sealed partial class BrowseState
	{
		public List<System.Windows.Controls.Button> PageButtons;

		public System.Windows.Controls.Button PreviousPageButton;

		public System.Windows.Controls.Button NextPageButton;

		public BrowseContainer Container;

		/// <summary>
		/// Each entry pairs a column index with its column definition.
		/// </summary>
		public List<(int Idx, BrowseColumn Col)> SearchColumns;

		public System.Windows.Controls.ComboBox OperatorSelector;

		public DataGrid Grid;

		public Action<int> ShowPage;

		public Browse Model;

		public System.Windows.Controls.ComboBox ColumnSelector;

		public System.Windows.Controls.TextBox SearchText;

		public ViewGenerator Generator;

		public DataGrid ResultGrid;

		/// <summary>
		/// A set, so each row index can be recorded at most once.
		/// </summary>
		public HashSet<int> SelectedRows;

		public int FocusedRow;

		public int RowColorIndex;

		public bool IsDark;

		public Color AccentColor;

		public Brush RowBackground;

		public Brush AlternateRowBackground;

		public Brush SelectedFocusedRowBackground;

		public Brush SelectedRowForeground;

		public Brush FocusBorderBrush;

		public Brush SelectedRowBackground;

		public Brush RowForeground;

		public System.Windows.Controls.Button SelectButton;

		public Action<string> ApplySearch;

		public List<System.Windows.Controls.Button> ActionButtons;

		public double LimitedContainerHeight;

		public double LimitedGridHeight;

		/// <summary>
		/// Delegate stored for the browse handlers to call. It is assigned by whoever builds this
		/// state.
		/// </summary>
		public Action Reload;
	}
}
