// Stand-in for the Infragistics WPF docking library (plain stand-in): the pane that shows one view.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Infragistics.Windows.DockManager.Events;

namespace Infragistics.Windows.DockManager
{
    /// <summary>
    /// A pane with a header that sits in a <see cref="TabGroupPane"/> or <see cref="SplitPane"/> of a
    /// <see cref="XamDockManager"/>; it can be activated and closed. It shows its content in all its room; its header
    /// (<see cref="TabHeader"/>) is shown by its tab. It becomes the active pane when the keyboard focus moves into it.
    /// </summary>
    public class ContentPane : HeaderedContentControl
    {
        /// <summary>The header of the pane's tab; while not set, the pane's Header.</summary>
        public static readonly DependencyProperty TabHeaderProperty =
            DependencyProperty.Register(nameof(TabHeader), typeof(object), typeof(ContentPane),
                new PropertyMetadata(null, null, (pane, value) => value ?? ((ContentPane)pane).Header));

        public static readonly DependencyProperty NavigatorTitleProperty =
            DependencyProperty.Register(nameof(NavigatorTitle), typeof(object), typeof(ContentPane));

        public static readonly DependencyProperty ImageProperty =
            DependencyProperty.Register(nameof(Image), typeof(ImageSource), typeof(ContentPane));

        public static readonly DependencyProperty IsPinnedProperty =
            DependencyProperty.Register(nameof(IsPinned), typeof(bool), typeof(ContentPane), new PropertyMetadata(true));

        public static readonly DependencyProperty AllowCloseProperty =
            DependencyProperty.Register(nameof(AllowClose), typeof(bool), typeof(ContentPane), new PropertyMetadata(true));

        public static readonly DependencyProperty CloseActionProperty =
            DependencyProperty.Register(nameof(CloseAction), typeof(PaneCloseAction), typeof(ContentPane));

        public static readonly DependencyProperty IsChannelProperty =
            DependencyProperty.Register(nameof(IsChannel), typeof(bool), typeof(ContentPane));

        public static readonly DependencyProperty CloseButtonVisibilityProperty =
            DependencyProperty.Register(nameof(CloseButtonVisibility), typeof(Visibility), typeof(ContentPane));

        public static readonly DependencyProperty AutoHideButtonVisibilityProperty =
            DependencyProperty.Register(nameof(AutoHideButtonVisibility), typeof(Visibility), typeof(ContentPane));

        public static readonly DependencyProperty MaximizeButtonVisibilityProperty =
            DependencyProperty.Register(nameof(MaximizeButtonVisibility), typeof(Visibility), typeof(ContentPane));

        public static readonly DependencyProperty TabItemStyleProperty =
            DependencyProperty.Register(nameof(TabItemStyle), typeof(Style), typeof(ContentPane));

        private static readonly DependencyPropertyKey IsActivePanePropertyKey =
            DependencyProperty.RegisterReadOnly(nameof(IsActivePane), typeof(bool), typeof(ContentPane), new PropertyMetadata(false));

        public static readonly DependencyProperty IsActivePaneProperty = IsActivePanePropertyKey.DependencyProperty;

        public static readonly RoutedEvent ClosedEvent =
            EventManager.RegisterRoutedEvent(nameof(Closed), RoutingStrategy.Direct, typeof(EventHandler<PaneClosedEventArgs>), typeof(ContentPane));

        private static readonly ControlTemplate ContentOnly = new(typeof(ContentPane));

        static ContentPane()
        {
            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            content.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(ContentProperty));
            ContentOnly.VisualTree = content;
            HeaderProperty.OverrideMetadata(typeof(ContentPane), new FrameworkPropertyMetadata((pane, _) => pane.CoerceValue(TabHeaderProperty)));

            // Asked to be brought into view (not for an element inside it), the pane is activated.
            EventManager.RegisterClassHandler(typeof(ContentPane), RequestBringIntoViewEvent, new RequestBringIntoViewEventHandler((sender, e) =>
            {
                if (e.TargetObject == sender)
                {
                    ((ContentPane)sender).Activate();
                }
            }));
        }

        public ContentPane()
        {
            Template = ContentOnly;
        }

        public object TabHeader
        {
            get => GetValue(TabHeaderProperty);
            set => SetValue(TabHeaderProperty, value);
        }

        public object NavigatorTitle
        {
            get => GetValue(NavigatorTitleProperty);
            set => SetValue(NavigatorTitleProperty, value);
        }

        public ImageSource Image
        {
            get => (ImageSource)GetValue(ImageProperty);
            set => SetValue(ImageProperty, value);
        }

        /// <summary>The pane image under the name the library views set it by.</summary>
        public ImageSource ImageSource
        {
            get => Image;
            set => Image = value;
        }

        public bool IsPinned
        {
            get => (bool)GetValue(IsPinnedProperty);
            set => SetValue(IsPinnedProperty, value);
        }

        public bool AllowClose
        {
            get => (bool)GetValue(AllowCloseProperty);
            set => SetValue(AllowCloseProperty, value);
        }

        public PaneCloseAction CloseAction
        {
            get => (PaneCloseAction)GetValue(CloseActionProperty);
            set => SetValue(CloseActionProperty, value);
        }

        public bool IsChannel
        {
            get => (bool)GetValue(IsChannelProperty);
            set => SetValue(IsChannelProperty, value);
        }

        public Visibility CloseButtonVisibility
        {
            get => (Visibility)GetValue(CloseButtonVisibilityProperty);
            set => SetValue(CloseButtonVisibilityProperty, value);
        }

        public Visibility AutoHideButtonVisibility
        {
            get => (Visibility)GetValue(AutoHideButtonVisibilityProperty);
            set => SetValue(AutoHideButtonVisibilityProperty, value);
        }

        public Visibility MaximizeButtonVisibility
        {
            get => (Visibility)GetValue(MaximizeButtonVisibilityProperty);
            set => SetValue(MaximizeButtonVisibilityProperty, value);
        }

        /// <summary>The style of the tab item that shows this pane in its tab group.</summary>
        public Style TabItemStyle
        {
            get => (Style)GetValue(TabItemStyleProperty);
            set => SetValue(TabItemStyleProperty, value);
        }

        public bool IsActivePane => (bool)GetValue(IsActivePaneProperty);

        /// <summary>True while this pane is the active pane and stands in the document area.</summary>
        public bool IsActiveDocument => IsActivePane && FindAncestor<DocumentContentHost>() != null;

        public event EventHandler<PaneClosedEventArgs> Closed
        {
            add => AddHandler(ClosedEvent, value);
            remove => RemoveHandler(ClosedEvent, value);
        }

        /// <summary>
        /// Shows this pane, selects its tab, makes it the active pane of its dock manager and gives it the keyboard focus
        /// (once its tab shows it) unless the focus is in it already.
        /// </summary>
        public void Activate()
        {
            Visibility = Visibility.Visible;
            if (LogicalTreeHelper.GetParent(this) is TabGroupPane group)
            {
                group.SelectedItem = this;
            }

            FindAncestor<XamDockManager>()?.SetActivePane(this);
            if (!IsKeyboardFocusWithin)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() => Focus()));
            }
        }

        /// <summary>Runs a pane command; returns false when the pane does not take it.</summary>
        public bool ExecuteCommand(RoutedCommand command)
        {
            if (command != ContentPaneCommands.Close || !AllowClose)
            {
                return false;
            }

            XamDockManager manager = FindAncestor<XamDockManager>();
            if (CloseAction == PaneCloseAction.RemovePane)
            {
                manager?.RemovePane(this);
                switch (LogicalTreeHelper.GetParent(this))
                {
                    case ItemsControl group:
                        group.Items.Remove(this);
                        break;
                    case ContentControl host:
                        host.Content = null;
                        break;
                }
            }
            else
            {
                Visibility = Visibility.Collapsed;
                if (manager?.ActivePane == this)
                {
                    manager.SetActivePane(null);
                }
            }

            RaiseEvent(new PaneClosedEventArgs(ClosedEvent, this));
            return true;
        }

        /// <summary>
        /// Gives the entries of the options menu that the pane's tab opens: Close, enabled while the pane may be closed. A
        /// pane may add or change entries.
        /// </summary>
        protected internal virtual void OnOptionsMenuOpening(PaneOptionsMenuOpeningEventArgs args)
        {
            var close = new MenuItem { Header = "Close", IsEnabled = AllowClose };
            close.Click += (_, _) => ExecuteCommand(ContentPaneCommands.Close);
            args.Items.Add(close);
        }

        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsKeyboardFocusWithinChanged(e);
            if ((bool)e.NewValue)
            {
                FindAncestor<XamDockManager>()?.SetActivePane(this);
            }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == VisibilityProperty)
            {
                SplitPane.ShowIfAnyShown(LogicalTreeHelper.GetParent(this));
            }
        }

        internal void SetIsActive(bool value) => SetValue(IsActivePanePropertyKey, value);

        private T FindAncestor<T>() where T : DependencyObject
        {
            DependencyObject current = LogicalTreeHelper.GetParent(this);
            while (current != null && current is not T)
            {
                current = LogicalTreeHelper.GetParent(current);
            }

            return (T)current;
        }
    }

    /// <summary>The commands a content pane takes through <see cref="ContentPane.ExecuteCommand"/>.</summary>
    public static class ContentPaneCommands
    {
        public static readonly RoutedCommand Close = new(nameof(Close), typeof(ContentPaneCommands));
    }
}
