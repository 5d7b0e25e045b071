/*
 * Shows a modal message dialog whose icon, colour, caption and extra buttons depend on the message
 * type, and offers static helpers to open it. The constructor attaches the owner, loads the XAML
 * and theme, then fills the texts and reveals the log, copy and detail controls when they apply.
 * Confirm and Show build the dialog inside a lambda that runs directly on the UI thread or is
 * marshalled there through the application dispatcher. When there is no application, a plain
 * MessageBox is shown instead. The button handlers set DialogResult and close, and Confirm turns
 * that result into a bool.
 */
namespace Galdemex.Windows
{
    using System;
    using System.Windows;

    /// <summary>Trida pro dialogove okno zobrazujici informace o stavu aplikace.</summary>
    public partial class MessageDialogWindow : Window
    {
        /// <summary>Konstruktor okna s nadpisem, typem zpravy a jeji nazvem.</summary>
        /// <param name="type">Typ zpravy.</param>
        /// <param name="title">Nazev dialogu a zkratka kratke zpravy.</param>
        /// <param name="shortMessage">Kratky text zpravy.</param>
        /// <param name="detailMessage">Text detail zpravy uzivateli.</param>
        /// <param name="owner">Rodicovske okno.</param>
        public MessageDialogWindow(MessageType type, string title, string shortMessage, string detailMessage = null, Window owner = null)
        {
            // Owner is assigned only to an owner that has loaded. An unloaded owner leaves Owner
            // null, which Show and Confirm later detect.
            if (owner != null && owner.IsLoaded)
            {
                Owner = owner;
            }

            InitializeComponent();
            ThemeManager.RegisterWindow(this);
            // The theme owner context is applied for any non-null owner, even one that is not
            // loaded and so was not made the Owner.
            if (owner != null)
            {
                ThemeManager.ApplyOwnerContext(this, owner);
            }

            // A null or empty title falls back to the enum name, so Warning with "" shows
            // "Warning".
            this.TextTitle.Text = string.IsNullOrEmpty(title) ? type.ToString() : title;
            this.TextMessage.Text = shortMessage;

            // Each known type sets a glyph code, a brush and a fixed caption. Any other value
            // keeps the XAML defaults.
            switch (type)
            {
                case MessageType.Error:
                    this.TextMessageType.Text = "\uE783";
                    this.TextMessageType.Foreground = System.Windows.Media.Brushes.Red;
                    this.Title = "Error message";
                    break;

                case MessageType.Warning:
                    this.TextMessageType.Text = "\uE7BA";
                    this.TextMessageType.Foreground = System.Windows.Media.Brushes.Orange;
                    this.Title = "Warning message";
                    break;

                case MessageType.Info:
                    this.TextMessageType.Text = "\uE946";
                    this.TextMessageType.Foreground = System.Windows.Media.Brushes.Blue;
                    this.Title = "Info message";
                    break;
            }

            // Only error dialogs show the button that opens the log folder.
            if (type == MessageType.Error)
            {
                this.ButtonExceptionLogOpen.Visibility = Visibility.Visible;
            }

            // A whitespace-only detail counts as none, so the expander and copy button keep their
            // XAML visibility and the detail box stays empty.
            if (!string.IsNullOrWhiteSpace(detailMessage))
            {
                this.ExpEmpty.Visibility = Visibility.Visible;
                this.ButtonCopyToClip.Visibility = Visibility.Visible;

                this.TextBoxMessage.Text = detailMessage;
            }
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult throws when the window was not shown modally. The empty catch
            // lets the same handler still close a modeless window.
            try
            {
                this.DialogResult = true;
            }
            catch
            {
            }

            try
            {
                // On a modal dialog, setting DialogResult already closes it. Any failure of this
                // extra Close is swallowed.
                this.Close();
            }
            catch
            {
            }
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Mirrors the OK handler with a false result.
            try
            {
                this.DialogResult = false;
            }
            catch
            {
            }

            try
            {
                this.Close();
            }
            catch
            {
            }
        }

        private void OpenLogs_Click(object sender, RoutedEventArgs e)
        {
            AppLogger.OpenLogsFolder();
        }

        private void ButtonCopyToClip_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Uses the same error labels for every message type and joins the lines with "\n".
                string content = $"[ERROR MESSAGE]\n" +
                                 $"ERROR:    {TextTitle.Text}\n" +
                                 $"MESSAGE:  {TextMessage.Text}\n" +
                                 $"DETAIL:   {TextBoxMessage.Text}";

                Clipboard.SetText(content);
                // If the clipboard call throws, the catch skips this confirmation and the failure
                // goes unreported.
                MessageBox.Show(this, "Error message copied to clipboard", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch
            {
            }
        }

        /// <summary>Dialog vracejici uzivatelska potvrzeni ANO / NE rezim true nebo false.</summary>
        /// <param name="owner">Rodicovske okno.</param>
        /// <param name="title">Titulek okna.</param>
        /// <param name="message">Zprava do okna.</param>
        /// <param name="okText">Text tlacitka OK bez zadani hodnoty se jmenuje OK.</param>
        /// <param name="cancelText">Text tlacitka Cancel bez zadani hodnoty se jmenuje Zrušit.</param>
        /// <returns>Vraci true, pokud stisknute OK nebo false pokud je Cancel.</returns>
        public static bool Confirm(System.Windows.Window owner, string title, string message, string okText = "OK", string cancelText = "Zrušit")
        {
            // Captured by the lambda. It stays false unless the dialog reports exactly true, so
            // closing from the title bar counts as cancel.
            bool lResult = false;
            Action showWindow = () =>
            {
                var dlg = new MessageDialogWindow(MessageType.Warning, title, message, null, owner);
                // The Cancel button is revealed only here, so Show dialogs offer OK alone.
                dlg.ButtonCancel.Visibility = Visibility.Visible;

                dlg.ButtonCancel.Content = cancelText;
                dlg.ButtonOK.Content = okText;

                // Owner is null here when owner was null or not yet loaded at construction. In
                // that case the dialog is centred on screen unless the owner has loaded since
                // then.
                if (dlg.Owner == null)
                {
                    if (owner != null && owner.IsLoaded)
                    {
                        dlg.Owner = owner;
                        ThemeManager.ApplyOwnerContext(dlg, owner);
                    }
                    else
                    {
                        dlg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                }

                lResult = dlg.ShowOwnerModal(owner) == true;
            };

            // Application.Current may be null outside a running WPF application. Invoke blocks the
            // calling thread until the dialog closes, so lResult is set before it is returned.
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher != null)
            {
                if (dispatcher.CheckAccess()) showWindow();
                else dispatcher.Invoke(showWindow);
            }
            else
            {
                // The fallback box ignores okText and cancelText and uses the standard OK and
                // Cancel buttons.
                System.Windows.MessageBoxResult result = System.Windows.MessageBox.Show(message, title,
                    System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Warning);
                lResult = (result == System.Windows.MessageBoxResult.OK);
            }
            return lResult;
        }

        /// <summary>Dialog vracejici uzivatelsku zpravu s Blue info, Warning, Error.</summary>
        /// <param name="owner">Rodicovske okno.</param>
        /// <param name="type">Typ zpravy.</param>
        /// <param name="title">Titulek okna.</param>
        /// <param name="message">Zprava do okna.</param>
        public static void Show(System.Windows.Window owner, MessageType type, string title, string message, string detail = null)
        {
            // Follows the same construction and threading path as Confirm but returns nothing.
            Action showWindow = () =>
            {
                var dlg = new MessageDialogWindow(type, title, message, detail, owner);
                
                if (dlg.Owner == null)
                {
                    if (owner != null && owner.IsLoaded)
                    {
                        dlg.Owner = owner;
                        ThemeManager.ApplyOwnerContext(dlg, owner);
                    }
                    else
                    {
                        dlg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                }

                dlg.ShowOwnerModal(owner);
            };

            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher != null)
            {
                if (dispatcher.CheckAccess()) showWindow();
                else dispatcher.Invoke(showWindow);
            }
            else
            {
                // The fallback always uses the Information icon. A null detail leaves the message
                // followed by two empty lines.
                System.Windows.MessageBox.Show(message + "\n\n" + detail, title, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
            }
        }
    }
}
