/*
 * Attached properties that connect WPF controls to view models from XAML: run a command when an
 * element loads, drive the Facebook sign-in inside a WebBrowser, and mirror a PasswordBox's
 * password both ways. Each change callback hooks control events and keeps its state only in the
 * closures it creates. A converter at the end maps booleans to Visibility or bool, with an
 * inverting instance.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Zalmeto.Core.Models;
using Zalmeto.UI.ViewModels;

namespace Zalmeto
{
    // Attached properties the views use in place of event triggers.
    public static class Behaviors
    {
        // Runs the command each time the element is loaded.
        public static readonly DependencyProperty LoadedCommandProperty = DependencyProperty.RegisterAttached(
            "LoadedCommand", typeof(ICommand), typeof(Behaviors), new PropertyMetadata(null, OnLoadedCommandChanged));

        public static ICommand GetLoadedCommand(DependencyObject element)
        {
            return (ICommand)element.GetValue(LoadedCommandProperty);
        }

        public static void SetLoadedCommand(DependencyObject element, ICommand value)
        {
            element.SetValue(LoadedCommandProperty, value);
        }

        /// <summary>
        /// Hooks Loaded only on the first assignment, when the old value is null. Later changes
        /// need no new handler because the handler reads the current command at each load.
        /// </summary>
        private static void OnLoadedCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as FrameworkElement;
            // Only a FrameworkElement raises Loaded, so other targets are ignored.
            if (element == null || e.OldValue != null) return;
            element.Loaded += (s, a) =>
            {
                var command = GetLoadedCommand(element);
                // Runs with a null parameter, and only when CanExecute(null) allows it.
                if (command != null && command.CanExecute(null)) command.Execute(null);
            };
        }

        // Opens the view model's Url in the WebBrowser. The sign-in page ends on an address carrying the Zalmeto
        // token ("token" and "sessionid" in its query or fragment): that callback goes to OnLoginFinish. Closing
        // the window before it ends the sign-in as failed.
        public static readonly DependencyProperty FacebookLoginProperty = DependencyProperty.RegisterAttached(
            "FacebookLogin", typeof(FacebookLoginViewModel), typeof(Behaviors), new PropertyMetadata(null, OnFacebookLoginChanged));

        public static FacebookLoginViewModel GetFacebookLogin(DependencyObject element)
        {
            return (FacebookLoginViewModel)element.GetValue(FacebookLoginProperty);
        }

        public static void SetFacebookLogin(DependencyObject element, FacebookLoginViewModel value)
        {
            element.SetValue(FacebookLoginProperty, value);
        }

        private static void OnFacebookLoginChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var browser = d as WebBrowser;
            var login = e.NewValue as FacebookLoginViewModel;
            // Only a WebBrowser with a view model that has a Url starts the flow. The finished
            // flag is shared by both handlers, so OnLoginFinish runs once, whichever of the
            // callback or the unload comes first.
            if (browser == null || login == null || string.IsNullOrEmpty(login.Url)) return;
            var finished = false;
            browser.Navigated += async (s, a) =>
            {
                // Every navigation is checked, and pages without a token parameter are passed
                // over. An empty token means failure: ...?token=&sessionid=x gives Succeed false
                // with an empty Token.
                var token = a.Uri == null ? null : QueryValue(a.Uri, "token");
                if (finished || token == null) return;
                // Set before the await so that a further navigation during OnLoginFinish is
                // ignored.
                finished = true;
                await login.OnLoginFinish(new LoginResult { Succeed = token.Length > 0, Token = token }, QueryValue(a.Uri, "sessionid"));
            };
            browser.Unloaded += (s, a) =>
            {
                if (finished) return;
                finished = true;
                // Not awaited, since the Unloaded handler is synchronous. It passes a default
                // LoginResult and no session id.
                login.OnLoginFinish(new LoginResult(), null);
            };
            // Navigation starts only after both handlers are attached, so the first callback
            // cannot be missed.
            browser.Navigate(login.Url);
        }

        // PasswordBox.Password is no dependency property: this one mirrors it both ways. Its default is a value
        // no binding carries, so the first binding (even to null) hooks the box.
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.RegisterAttached(
            "Password", typeof(string), typeof(Behaviors),
            new FrameworkPropertyMetadata("\0", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPasswordChanged));

        public static string GetPassword(DependencyObject element)
        {
            return (string)element.GetValue(PasswordProperty);
        }

        public static void SetPassword(DependencyObject element, string value)
        {
            element.SetValue(PasswordProperty, value);
        }

        private static void OnPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = d as PasswordBox;
            if (box == null) return;
            // Detached while Password is set, so the box's own PasswordChanged does not write back
            // into the property mid-update. Removing the handler first also keeps it from being
            // attached twice on later changes.
            box.PasswordChanged -= OnPasswordBoxChanged;
            // A null value from the binding clears the box.
            var value = (string)e.NewValue ?? string.Empty;
            // Compared first, so a value that came from the box is not written back into it.
            if (box.Password != value) box.Password = value;
            box.PasswordChanged += OnPasswordBoxChanged;
        }

        private static void OnPasswordBoxChanged(object sender, RoutedEventArgs e)
        {
            var box = (PasswordBox)sender;
            // Goes through SetPassword, which runs OnPasswordChanged again. There the box already
            // holds the value, so nothing is set and the loop stops.
            SetPassword(box, box.Password);
        }

        /// <summary>
        /// Searches the query and the fragment together, case-insensitively, and the first match
        /// wins, query before fragment. For ...cb?a=1#token=abc the pieces are a=1 and token=abc,
        /// giving "abc". A missing name gives null, a piece without '=' is skipped, and "k=a=b"
        /// gives "a=b".
        /// </summary>
        private static string QueryValue(Uri uri, string name)
        {
            return (uri.Query.TrimStart('?') + "&" + uri.Fragment.TrimStart('#')).Split('&')
                .Select(p => p.Split(new[] { '=' }, 2))
                .Where(p => p.Length == 2 && string.Equals(p[0], name, StringComparison.OrdinalIgnoreCase))
                .Select(p => Uri.UnescapeDataString(p[1]))
                .FirstOrDefault();
        }
    }

    // bool -> Visibility (Collapsed when false) or bool; Not inverts.
    public class BoolConverter : IValueConverter
    {
        public static readonly BoolConverter Visible = new BoolConverter();
        public static readonly BoolConverter Not = new BoolConverter { Invert = true };

        public bool Invert { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not a true bool (null, false, another type) counts as false before
            // inversion. With Not, null gives true and so Visible.
            var result = (value is bool && (bool)value) != Invert;
            if (targetType == typeof(Visibility)) return result ? Visibility.Visible : Visibility.Collapsed;
            return result;
        }

        /// <summary>
        /// Accepts only bool. A Visibility value coming back is read as false and then inverted.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value is bool && (bool)value) != Invert;
        }
    }
}
