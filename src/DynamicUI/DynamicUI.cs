/*
 * Enumerations shared by the dynamic form code. None of them assigns explicit values, so each
 * member's underlying integer is its position in the declaration.
 */
using System.Windows.Controls;

using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Galdemex.Windows.Services;

namespace Galdemex.Windows.DynamicUI;

public enum PositionType { Up, Left, Right, None }
public enum DirectionType { Horizontal, Vertical }
public enum DockType { Top, Fill, Bottom, Unknown }
public enum InputType { Text, Number, Decimal, Password, Pin, Email }
/// <summary>
/// Undefined is last, so its value is 10, and inserting an operator anywhere before it shifts that
/// number.
/// </summary>
public enum FilterOperators { Equal, NotEqual, GreaterThan, GreaterThanOrEqual, LessThanOrEqual, LessThan, Contains, DoesNotContain, DoesNotStartWith, StartsWith, Undefined }
public enum ButtonAction { Default, GetPicture }
public enum PictureSourceType { Camera, FileStorage, All }
