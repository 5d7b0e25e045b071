using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Galdemex.Windows;

public class KeyboardWedgeScanResult
{
    public string Code { get; set; } = "";
    public string Symbology { get; set; } = "";
    public string RawData { get; set; } = "";
}

/// <summary>
/// Barcode skener v režimu emulace klávesnice (USB HID) pro WPF okno.
/// Poslouchá Window.PreviewKeyDown / PreviewTextInput, burst ukončuje Enter / Tab
/// s krátkým debounce, paršuje AIM symbologii přes BarcodeScannerWindow.ParseAimSymbology
/// a vyvolá ScanReceived.
/// </summary>
public class KeyboardWedgeScanner : IDisposable
{
    private Window? window;
    private readonly StringBuilder buffer = new();
    private long lastKeyMs;
    private DispatcherTimer? terminatorTimer;

    /// <summary>True, pokud poslední stisknutá klávesa byla číselná (D0–D9); následující text
    /// se pak může převést na tuto číslici.</summary>
    private bool digitPrefixActive;
    /// <summary>True, pokud byl při posledním stisku klávesy držen Shift; konverze se pak vypne.</summary>
    private bool currentShiftPressed;

    private char currentDigitPrefix;
    /// <summary>TextBox, který měl fokus na začátku burstu a do kterého se zapíše výsledek.</summary>
    private TextBox? targetTextBox;

    public bool IsEnabled { get; set; } = true;
    public int MaxKeyIntervalMs { get; set; } = 100;
    /// <summary>Prodleva po terminátoru (Enter / Tab), po které se scan dokončí.</summary>
    public int TerminatorDebounceMs { get; set; } = 60;
    public int MinBarcodeLength { get; set; } = 2;
    public bool ConvertCzechDiacriticsToDigits { get; set; } = true;

    public event Action<KeyboardWedgeScanResult>? ScanReceived;

    public void Attach(Window window)
    {
        // Attaching to a new window first unhooks the old one and clears any partial burst.
        if (this.window != null) Detach();
        this.window = window ?? throw new ArgumentNullException(nameof(window));
        this.window.PreviewKeyDown += OnPreviewKeyDown;
        this.window.PreviewTextInput += OnPreviewTextInput;
    }

    public void Detach()
    {
        if (this.window != null)
        {
            this.window.PreviewKeyDown -= OnPreviewKeyDown;
            this.window.PreviewTextInput -= OnPreviewTextInput;
            this.window = null;
        }
        CancelTerminatorTimer();
        buffer.Clear();
        targetTextBox = null;
    }

    private void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (!IsEnabled || window == null || !window.IsActive || !window.IsEnabled) return;
        long now = Environment.TickCount64;
        // Reset on every key press, so the digit conversion applies only to text produced by the
        // key pressed just before it.
        digitPrefixActive = false;
        currentShiftPressed = (Keyboard.Modifiers & ModifierKeys.Shift) != 0;

        var key = e.Key == Key.System ? e.SystemKey : e.Key;

        // Tab/Enter v burstu je terminátor. Číselné klávesy nastaví prefix pro
        // diacritic-to-digit konverzi. Po delší pauze se buffer zahodí.
        var idle = (buffer.Length > 0) && (now - lastKeyMs) > MaxKeyIntervalMs;
        // A gap longer than MaxKeyIntervalMs throws away what was collected. With the default of
        // 100 ms, keys at 0 ms and 150 ms start a new burst.
        if (idle)
        {
            buffer.Clear();
            targetTextBox = null;
        }
        // Any key cancels a pending finish. A Tab or Enter inside the data therefore does not end
        // the scan. The scan ends only once no key has arrived for TerminatorDebounceMs after a
        // terminator.
        CancelTerminatorTimer();

        if (key is >= Key.D0 and <= Key.D9)
        {
            digitPrefixActive = true;
            currentDigitPrefix = (char)('0' + (key - Key.D0));
        }

        if (key == Key.Enter || key == Key.Return)
        {
            // An Enter with an empty buffer is not handled, so it behaves as a normal key press.
            if (buffer.Length > 0)
            {
                e.Handled = true;
                buffer.Append('\n');
                StartTerminatorTimer();
                lastKeyMs = now;
                return;
            }
        }
        else if (key == Key.Tab)
        {
            if (buffer.Length > 0)
            {
                e.Handled = true;
                buffer.Append('\t');
                StartTerminatorTimer();
                lastKeyMs = now;
                return;
            }
        }
        else if (key == Key.Space && buffer.Length > 0 && Keyboard.FocusedElement is Button)
        {
            // Během burstu je mezera součástí scanovaných dat, ne aktivace fokusovaného tlačítka.
            e.Handled = true;
            buffer.Append(' ');
            lastKeyMs = now;
            return;
        }

        // The target is fixed at the first key of a burst, so focus moving during the scan does
        // not change where the result goes.
        if (buffer.Length == 0)
        {
            // Cílový TextBox se určí podle fokusu na začátku burstu.
            targetTextBox = Keyboard.FocusedElement as TextBox;
        }

        lastKeyMs = now;
    }

    private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        if (!IsEnabled || window == null || !window.IsActive || !window.IsEnabled) return;
        long now = Environment.TickCount64;
        // Text input applies the same idle rule as key presses, since either event may be the
        // first to see a pause.
        if (buffer.Length > 0 && (now - lastKeyMs) > MaxKeyIntervalMs)
        {
            buffer.Clear();
            targetTextBox = null;
        }
        lastKeyMs = now;
        if (string.IsNullOrEmpty(e.Text)) return;

        // Diacritic-to-digit konverze pro českou klávesnici: znak z číselné klávesy
        // se převede na číslici, pokud nebyl držen Shift.
        foreach (var ch in e.Text)
        {
            var converted = ch;
            if (digitPrefixActive && !currentShiftPressed && ConvertCzechDiacriticsToDigits)
                converted = ConvertDiacriticWithDigit(ch, currentDigitPrefix);

            buffer.Append(converted);
        }
    }

    /// <summary>Mapuje znak z číselné klávesy české klávesnice na číslici.
    /// Ostatní znaky nahradí <c>prefixDigit</c>, pokud je to číslice, jinak je vrátí beze změny.</summary>
    private static char ConvertDiacriticWithDigit(char ch, char prefixDigit)
    {
        return ch switch
        {
            '+' => '1', 'ě' => '2', 'š' => '3', 'č' => '4',
            'ř' => '5', 'ž' => '6', 'ý' => '7', 'á' => '8',
            'í' => '9', 'é' => '0',
            _ => prefixDigit >= '0' && prefixDigit <= '9' ? prefixDigit : ch,
        };
    }

    /// <summary>Spustí odložené dokončení scanu po terminátoru.</summary>
    private void StartTerminatorTimer()
    {
        CancelTerminatorTimer();
        // The timer runs on the window's dispatcher and falls back to the current thread's
        // dispatcher when there is no window.
        var dispatcher = (window as DispatcherObject)?.Dispatcher ?? Dispatcher.CurrentDispatcher;
        terminatorTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(TerminatorDebounceMs), DispatcherPriority.Normal, FinishBurst, dispatcher);
        terminatorTimer.Start();
    }

    private void CancelTerminatorTimer()
    {
        if (terminatorTimer != null)
        {
            terminatorTimer.Stop();
            terminatorTimer = null;
        }
    }

    private void FinishBurst(object? s, EventArgs e)
    {
        CancelTerminatorTimer();
        Final();
    }

    /// <summary>Parsuje buffer jako AIM payload, zapíše ho do targetTextBox
    /// a vyvolá ScanReceived.</summary>
    private void Final()
    {
        // Only trailing terminators are removed. A Tab or newline inside the data stays in RawData
        // and is passed to the parser.
        var raw = buffer.ToString().TrimEnd('\r', '\n', '\t');
        buffer.Clear();
        // The target is taken and cleared before the early return, so a rejected burst does not
        // carry it into the next scan.
        var snapshotTb = targetTextBox;
        targetTextBox = null;

        // The length is checked after trimming. A shorter burst is dropped without writing to the
        // TextBox or raising ScanReceived.
        if (raw.Length < MinBarcodeLength) return;

        var (symbology, _, payload) = BarcodeScannerWindow.ParseAimSymbology(raw);
        // Every '|' in the payload becomes the GS control character (0x1D).
        payload = payload.Replace('|', (char)0x1D);

        // The TextBox is written only while the window is still active when the timer fires.
        if (snapshotTb != null && window != null && window.IsActive)
        {
            try
            {
                snapshotTb.Text = payload;
                snapshotTb.CaretIndex = snapshotTb.Text.Length;
            }
            catch
            {
                // Selhání zápisu do TextBoxu se ignoruje, ScanReceived se vyvolá i tak.
            }
        }

        var result = new KeyboardWedgeScanResult { Code = payload, Symbology = symbology, RawData = raw };
        ScanReceived?.Invoke(result);
    }

    public void Dispose()
    {
        if (!disposed)
        {
            disposed = true;
            Detach();
        }
    }

    private bool disposed;
}
