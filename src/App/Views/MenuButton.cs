/*
 * A templated content control whose main button opens a context menu built from the elements in
 * Menu. OnApplyTemplate finds the button and hooks its click. Each click builds a fresh
 * ContextMenu that shares the control's DataContext. When that menu closes, CloseMenu takes the
 * elements back out so the next click can reuse them.
 */
namespace App.Views {
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.ComponentModel;

    public sealed class MenuButton : ContentControl {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(MenuButton), new PropertyMetadata(null));

        /// <summary>
        /// Registered with a null default; the constructor gives each instance its own list,
        /// because a list set as the metadata default would be shared by every MenuButton.
        /// </summary>
        public static readonly DependencyProperty MenuProperty = DependencyProperty.Register("Menu", typeof(List<FrameworkElement>), typeof(MenuButton), new PropertyMetadata(null));

        static MenuButton() {
            // Makes the control look up its template in a style keyed by the MenuButton type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MenuButton), new FrameworkPropertyMetadata(typeof(MenuButton)));
        }

        public MenuButton() {
            Menu = new List<FrameworkElement>();
        }

        public ICommand Command {
            get {
                return (ICommand)GetValue(CommandProperty);
            }

            set {
                SetValue(CommandProperty, value);
            }
        }

        public List<FrameworkElement> Menu {
            get {
                return (List<FrameworkElement>)GetValue(MenuProperty);
            }

            set {
                SetValue(MenuProperty, value);
            }
        }

        public override void OnApplyTemplate() {
            base.OnApplyTemplate();
            // In the designer no template parts are looked up and no handler is attached.
            if (DesignerProperties.GetIsInDesignMode(this)) {
                return;
            }
            // The template must hold a Grid named PART_MainGrid that contains a Button named
            // PART_ButtonMain; if either is missing, the lookups fail with an exception.
            var mainGrid = (Grid)GetTemplateChild("PART_MainGrid");
            mainButton = (Button)mainGrid.FindName("PART_ButtonMain");
            mainButton.Click += OnMainButtonClick;
        }

        private void OnMainButtonClick(object sender, RoutedEventArgs e) {
            // With an empty Menu, the click only logs a message and no menu opens.
            if (Menu.Count == 0) {
                AppServices.GetLogger().Log("No commands available here for " + Content, LogLevel.Important);
                return;
            }
            // Detaches the elements from any previous menu first, since an element still held by
            // the old menu cannot be added to a new one.
            CloseMenu();
            // A context menu does not inherit DataContext from the control, so it is copied here
            // for the items' bindings.
            contextMenu = new ContextMenu { DataContext = DataContext };
            foreach (var element in Menu) {
                contextMenu.Items.Add(element);
            }
            contextMenu.Closed += OnMenuClosed;
            contextMenu.IsOpen = true;
        }

        private void CloseMenu() {
            if (contextMenu == null) {
                return;
            }
            var items = contextMenu.Items;
            foreach (var item in Menu) {
                items.Remove(item);
            }
            contextMenu.Closed -= OnMenuClosed;
            // A null menu means none is open, so a second CloseMenu call returns at once.
            contextMenu = null;
        }

        private Button mainButton;

        private ContextMenu contextMenu;

        private void OnMenuClosed(object sender, RoutedEventArgs e) {
            CloseMenu();
        }
    }
}
