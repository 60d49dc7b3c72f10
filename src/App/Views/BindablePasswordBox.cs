namespace App.Views {
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// A PasswordBox whose text is a dependency property, so it can be bound (two-way by default);
    /// PasswordBox.Password itself is not bindable.
    /// </summary>
    public sealed class BindablePasswordBox : Decorator {
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.Register("Password", typeof(string), typeof(BindablePasswordBox), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPasswordPropertyChanged));

        private readonly PasswordBox passwordBox = new PasswordBox();

        public BindablePasswordBox() {
            Child = passwordBox;
            passwordBox.PasswordChanged += OnPasswordBoxPasswordChanged;
        }

        public string Password {
            get {
                return (string)GetValue(PasswordProperty);
            }

            set {
                SetValue(PasswordProperty, value);
            }
        }

        private static void OnPasswordPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            var box = ((BindablePasswordBox)d).passwordBox;
            var value = (string)e.NewValue ?? string.Empty;
            // Only a change from the source is written back; the text the user typed is already
            // there, and rewriting it would move the caret.
            if (box.Password != value) {
                box.Password = value;
            }
        }

        private void OnPasswordBoxPasswordChanged(object sender, RoutedEventArgs e) {
            Password = passwordBox.Password;
        }
    }
}
