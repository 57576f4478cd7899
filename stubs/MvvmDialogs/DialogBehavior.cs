// Stand-in for the MvvmDialogs library: the attached property that shows a dialog whenever its
// view model is added to the bound collection (MainWindowViewModel.Dialogs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using MvvmDialogs.Presenters;
using MvvmDialogs.ViewModels;

namespace MvvmDialogs.Behaviors
{
    /// <summary>
    /// Attached to a window, DialogViewModels binds a collection of dialog view models. Adding a
    /// view model shows the application resource keyed by its type: a presenter is shown at once
    /// and the view model removed again when it returns; a window gets the view model as its
    /// DataContext and stays open until the view model is removed.
    /// </summary>
    public static class DialogBehavior
    {
        /// <summary>
        /// The collection of dialog view models that this window shows.
        /// </summary>
        public static readonly DependencyProperty DialogViewModelsProperty = DependencyProperty.RegisterAttached(
            "DialogViewModels", typeof(IList), typeof(DialogBehavior), new PropertyMetadata(null, OnDialogViewModelsChanged));

        private static readonly DependencyProperty HostProperty = DependencyProperty.RegisterAttached(
            "Host", typeof(DialogHost), typeof(DialogBehavior), new PropertyMetadata(null));

        /// <summary>
        /// Gets the bound collection of dialog view models.
        /// </summary>
        public static IList GetDialogViewModels(DependencyObject owner)
        {
            return (IList)owner.GetValue(DialogViewModelsProperty);
        }

        /// <summary>
        /// Sets the bound collection of dialog view models.
        /// </summary>
        public static void SetDialogViewModels(DependencyObject owner, IList value)
        {
            owner.SetValue(DialogViewModelsProperty, value);
        }

        private static void OnDialogViewModelsChanged(DependencyObject owner, DependencyPropertyChangedEventArgs e)
        {
            // A new collection replaces the old one; windows already open stay open.
            if (owner.GetValue(HostProperty) is DialogHost oldHost)
            {
                oldHost.Detach();
            }
            owner.SetValue(HostProperty, e.NewValue is IList collection ? new DialogHost(owner, collection) : null);
        }

        /// <summary>
        /// Follows one collection for one owner window and keeps the windows it opened.
        /// </summary>
        private sealed class DialogHost
        {
            private readonly DependencyObject owner;
            private readonly IList collection;
            private readonly Dictionary<IDialogViewModel, Window> windows = new Dictionary<IDialogViewModel, Window>();
            // Windows whose close is already under way, so they are not closed a second time.
            private readonly HashSet<Window> closing = new HashSet<Window>();

            public DialogHost(DependencyObject owner, IList collection)
            {
                this.owner = owner;
                this.collection = collection;
                if (collection is INotifyCollectionChanged notifying)
                {
                    notifying.CollectionChanged += OnCollectionChanged;
                }
            }

            public void Detach()
            {
                if (collection is INotifyCollectionChanged notifying)
                {
                    notifying.CollectionChanged -= OnCollectionChanged;
                }
            }

            private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
                // View models added from a worker thread are shown on the owner's thread, and the
                // worker waits until the dialog has been handled, so it can read the result.
                if (!owner.Dispatcher.CheckAccess())
                {
                    owner.Dispatcher.Invoke(() => OnCollectionChanged(sender, e));
                    return;
                }

                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        foreach (IDialogViewModel viewModel in e.NewItems)
                        {
                            AddDialog(viewModel);
                        }
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        foreach (IDialogViewModel viewModel in e.OldItems)
                        {
                            RemoveDialog(viewModel);
                        }
                        break;
                    case NotifyCollectionChangedAction.Reset:
                        foreach (IDialogViewModel viewModel in windows.Keys.ToList())
                        {
                            RemoveDialog(viewModel);
                        }
                        break;
                }
            }

            private void AddDialog(IDialogViewModel viewModel)
            {
                object resource = Application.Current.TryFindResource(viewModel.GetType());
                Type presenterType = typeof(IDialogBoxPresenter<>).MakeGenericType(viewModel.GetType());

                if (presenterType.IsInstanceOfType(resource))
                {
                    // The presenter returns when its dialog is closed, with the outcome stored in
                    // the view model.
                    presenterType.GetMethod(nameof(IDialogBoxPresenter<IDialogViewModel>.Show)).Invoke(resource, new object[] { viewModel });
                    collection.Remove(viewModel);
                }
                else if (resource is Window window && viewModel is IUserDialogViewModel userViewModel)
                {
                    window.DataContext = userViewModel;
                    window.Owner = Window.GetWindow(owner);
                    windows[userViewModel] = window;

                    EventHandler dialogClosing = (s, args) => collection.Remove(userViewModel);
                    userViewModel.DialogClosing += dialogClosing;
                    window.Closing += (s, args) =>
                    {
                        if (closing.Contains(window))
                        {
                            return;
                        }
                        // The user closed the window: the view model decides. If it agrees it
                        // raises DialogClosing, which removes it from the collection.
                        closing.Add(window);
                        userViewModel.RequestClose();
                        if (windows.ContainsKey(userViewModel))
                        {
                            args.Cancel = true;
                            closing.Remove(window);
                        }
                    };
                    window.Closed += (s, args) =>
                    {
                        userViewModel.DialogClosing -= dialogClosing;
                        windows.Remove(userViewModel);
                        closing.Remove(window);
                    };

                    if (userViewModel.IsModal)
                    {
                        window.ShowDialog();
                    }
                    else
                    {
                        window.Show();
                    }
                }
            }

            private void RemoveDialog(IDialogViewModel viewModel)
            {
                if (windows.TryGetValue(viewModel, out Window window))
                {
                    windows.Remove(viewModel);
                    if (closing.Add(window))
                    {
                        window.Close();
                    }
                }
            }
        }
    }
}
