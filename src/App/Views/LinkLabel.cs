/*
 * A clickable text label for binding. Text, TextDecorations (underlined by default) and Url are
 * dependency properties. Mouse overrides move the control between the Normal, Hover and Pressed
 * visual states defined in its XAML. A left click passes Url to Process.Start. On any failure it
 * logs the error and shows a message with the address in a TextBox.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace App.Views
{
    public sealed partial class LinkLabel : UserControl
    {
        //Create three dependency properties to bind Text, TextDecorations and URL

        public static readonly DependencyProperty TextDecorationsProperty =
            DependencyProperty.Register("TextDecorations", typeof(TextDecorationCollection), typeof(LinkLabel),
                new PropertyMetadata(System.Windows.TextDecorations.Underline));

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(LinkLabel), new PropertyMetadata(null));

        /// <summary>
        /// The value is passed unchanged to Process.Start on a left click, with no check for null
        /// or format.
        /// </summary>
        public static readonly DependencyProperty UrlProperty =
            DependencyProperty.Register("Url", typeof(String), typeof(LinkLabel), new PropertyMetadata(null));

        public LinkLabel()
        {
            this.InitializeComponent();
        }

        public string Text
        {
            get => (string)this.GetValue(TextProperty);

            set => this.SetValue(TextProperty, value);
        }

        public TextDecorationCollection TextDecorations
        {
            get => (TextDecorationCollection)this.GetValue(TextDecorationsProperty);

            set => this.SetValue(TextDecorationsProperty, value);
        }

        public string Url
        {
            get => (string)this.GetValue(UrlProperty);

            set => this.SetValue(UrlProperty, value);
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);

            VisualStateManager.GoToState(this, this.HoverState.Name, true);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            VisualStateManager.GoToState(this, this.NormalState.Name, true);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            try
            {
                // Any exception from the launch, whatever its type, is caught below and reported
                // instead of propagating.
                Process.Start(this.Url);
            }
            catch (Exception ex)
            {
                AppServices.GetLogger().LogException(ex, "Error: Couldn't open - " + this.Url);
                var panel = new StackPanel();
                panel.Children.Add(new TextBlock { Text = "Can't open link - " + Environment.NewLine + "Your Default application for web -" });
                // A TextBox rather than a TextBlock, so the address can be selected and copied.
                panel.Children.Add(new TextBox { Text = this.Url });

                AppServices.GetDialogs().ShowMessage("Can't open link", panel, null, ResourceStrings.Get(-2135200687));
            }

            // Pressed is entered after the launch attempt, whether it succeeded or failed;
            // mouse-up then returns to Hover.
            VisualStateManager.GoToState(this, this.PressedState.Name, true);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);

            VisualStateManager.GoToState(this, this.HoverState.Name, true);
        }
    }
}
