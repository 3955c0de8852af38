/*
 * Lets a PasswordBox, whose Password cannot be bound directly, take part in two-way binding
 * through attached properties. Setting BindEnabled true subscribes to PasswordChanged; typing then
 * copies Password into PasswordText, while a source-side change to PasswordText is written into
 * Password. ChangingPassword marks the first direction so the second does not echo the value back.
 * BindEnabled must already be true when PasswordText changes, or the new text is not applied to
 * the box.
 */
using System.Windows;
using System.Windows.Controls;

namespace BELRAVEL.Migration.Views
{
    /// <summary>
    /// Interaction logic for MigrationSelectionView.xaml
    /// </summary>
    public partial class MigrationSelectionView : UserControl
    {
        public static readonly DependencyProperty PasswordText = DependencyProperty.RegisterAttached(
            "PasswordText", typeof(string), typeof(MigrationSelectionView), new PropertyMetadata(string.Empty, OnPasswordChanged));

        public static readonly DependencyProperty BindEnabled = DependencyProperty.RegisterAttached(
            "BindEnabled", typeof(bool), typeof(MigrationSelectionView), new PropertyMetadata(false, OnBindEnabledChanged));

        /// <summary>
        /// Private flag, true only while PasswordChanged copies the typed value, so
        /// OnPasswordChanged can tell the change came from the box itself.
        /// </summary>
        private static readonly DependencyProperty ChangingPassword = DependencyProperty.RegisterAttached(
           "ChangingPassword", typeof(bool), typeof(MigrationSelectionView), new PropertyMetadata(false));
        public MigrationSelectionView()
        {
            InitializeComponent();
        }

        public static void SetBindEnabled(DependencyObject dependencyObject, bool val)
        {
            dependencyObject.SetValue(BindEnabled, val);
        }

        public static void SetPasswordText(DependencyObject dependencyObject, string val)
        {
            dependencyObject.SetValue(PasswordText, val);
        }

        private static void OnPasswordChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEvent)
        {
            if(dependencyObject is PasswordBox passwordBox && (bool)passwordBox.GetValue(BindEnabled))
            {
                // Unsubscribing around the write keeps the assignment to Password from raising
                // PasswordChanged and writing PasswordText again; the later += restores exactly
                // one subscription.
                passwordBox.PasswordChanged -= PasswordChanged;
                if(!(bool)passwordBox.GetValue(ChangingPassword))
                {
                    passwordBox.Password = (string)dependencyPropertyChangedEvent.NewValue;
                }
                passwordBox.PasswordChanged += PasswordChanged;
            }
        }

        private static void OnBindEnabledChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEvent)
        {
            if(dependencyObject is PasswordBox passwordBox)
            {
                // Removing on the old value and adding on the new keeps at most one handler
                // attached as the flag toggles.
                if((bool)dependencyPropertyChangedEvent.OldValue)
                {
                    passwordBox.PasswordChanged -= PasswordChanged;
                }
                if((bool)dependencyPropertyChangedEvent.NewValue)
                {
                    passwordBox.PasswordChanged += PasswordChanged;
                }
            }
        }

        private static void PasswordChanged(object sender, RoutedEventArgs routedEvent)
        {
            var passwordBox = sender as PasswordBox;
            // The flag brackets the PasswordText write, whose change callback runs synchronously
            // and then skips assigning the same text back into the box.
            passwordBox.SetValue(ChangingPassword, true);
            passwordBox.SetValue(PasswordText, passwordBox.Password);
            passwordBox.SetValue(ChangingPassword, false);
        }
    }
}
