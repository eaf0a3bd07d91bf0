// Stand-in for the Infragistics WPF docking library (plain stand-in): the pane that shows one view.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Infragistics.Windows.DockManager.Events;

namespace Infragistics.Windows.DockManager
{
    /// <summary>
    /// A pane with a header that sits in a <see cref="TabGroupPane"/> or <see cref="SplitPane"/> of a
    /// <see cref="XamDockManager"/>; it can be activated and closed.
    /// </summary>
    public class ContentPane : HeaderedContentControl
    {
        public static readonly DependencyProperty TabHeaderProperty =
            DependencyProperty.Register(nameof(TabHeader), typeof(object), typeof(ContentPane));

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

        /// <summary>Makes this pane the active pane of its dock manager.</summary>
        public void Activate()
        {
            FindAncestor<XamDockManager>()?.SetActivePane(this);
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

        /// <summary>Lets a pane add or change the entries of its options menu while it opens.</summary>
        protected virtual void OnOptionsMenuOpening(PaneOptionsMenuOpeningEventArgs args)
        {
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
