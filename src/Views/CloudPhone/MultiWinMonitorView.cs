using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZalveLix.ViewModels.CloudPhone;

namespace ZalveLix.Views.CloudPhone
{
    public partial class MultiWinMonitorView : UserControl
    {
        public MultiWinMonitorViewModel ViewModel { get; set; }

        public MultiWinMonitorView()
        {
            InitializeComponent();
            this.Loaded += MultiWinMonitorView_Loaded;
            this.Unloaded+= MultiWinMonitorView_Unloaded;
            this.SizeChanged += MultiWinMonitorView_SizeChanged;

            // Handlers are held in fields so the same delegate instances can be passed to
            // RemoveHandler on unload.
            leftDownHandler = MainGrid_MouseLeftButtonDown;

            lefUpHandler = MainGrid_MouseLeftButtonUp;

            moveHandler = MainGrid_MouseMove;

            leaveHandler = MainGrid_MouseLeave;
        }

        MouseButtonEventHandler leftDownHandler;

        MouseButtonEventHandler lefUpHandler;

        MouseEventHandler moveHandler;

        MouseEventHandler leaveHandler;

        private void MainGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Box selection starts only when the press lands on empty space (the list's scroll
            // viewer or the grid itself), so clicks on phone items keep their own behaviour.
            if ((e.OriginalSource as ScrollViewer)?.Name == "SVPhoneMonitorItem" ||
                (e.OriginalSource as Grid)?.Name == "MainGrid")
            {
                ViewModel?.SelectionBoxMouseDown(e,SelectionCanvas);
            }
        }

        private void MainGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ViewModel?.SelectionBoxMouseUp(e,SelectionCanvas);
        }

        private void MainGrid_MouseMove(object sender, MouseEventArgs e)
        {
            ViewModel?.SelectionBoxMouseMove(e,MainGrid, _ScrollViewer);
        }

        private void MainGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            ViewModel?.SelectionBoxMouseLeave(e,SelectionCanvas);
        }

        private void MultiWinMonitorView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        private void MultiWinMonitorView_Loaded(object sender, RoutedEventArgs e)
        {
            // handledEventsToo is true so mouse events already handled by child controls still
            // reach the selection logic.
            MainGrid.AddHandler(UIElement.MouseLeftButtonDownEvent, leftDownHandler, true);
            MainGrid.AddHandler(UIElement.MouseLeftButtonUpEvent, lefUpHandler, true);
            MainGrid.AddHandler(UIElement.MouseMoveEvent, moveHandler, true);
            MainGrid.AddHandler(UIElement.MouseLeaveEvent, leaveHandler, true);

            // The scroll viewer is looked up after load because the visual tree of the items
            // control does not exist before then.
            _ScrollViewer = this.VItemsControl.FindVisualChild<ScrollViewer>();
            // DataContext may not be this view model type; the view link is set only when the cast
            // succeeds.
            ViewModel = this.DataContext as MultiWinMonitorViewModel;
            if (ViewModel != null)
            {
                ViewModel.View = this;
            }
        }

        private void MultiWinMonitorView_Unloaded(object sender, RoutedEventArgs e)
        {
            // Without these removals the grid keeps the handlers after unload, and reloading the
            // view would add a second set.
            MainGrid.RemoveHandler(UIElement.MouseLeftButtonDownEvent, leftDownHandler);
            MainGrid.RemoveHandler(UIElement.MouseLeftButtonUpEvent, lefUpHandler);
            MainGrid.RemoveHandler(UIElement.MouseMoveEvent, moveHandler);
            MainGrid.RemoveHandler(UIElement.MouseLeaveEvent, leaveHandler);

            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }
        private ScrollViewer _ScrollViewer;

        private void PhoneList_ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // At the bottom of the scroll, the next page loads only while the view model reports
            // more pages.
            bool b = V.IsBootomScrollView((ScrollViewer)sender);
            if (b)
            {
                ViewModel = (MultiWinMonitorViewModel)this.DataContext;
                if (!ViewModel.RawVMListHasNext) return;
                ViewModel.LoadRawVMListData();
            }
        }

        private void SearchPhoneList_ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            bool b = V.IsBootomScrollView((ScrollViewer)sender);

            if (b)
            {
                ViewModel = (MultiWinMonitorViewModel)this.DataContext;
                if (!ViewModel.SearchVMListHasNext) return;

                ViewModel.SearchPage();
            }
        }

        private void Group_ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Each group's scroll events go to the group view model bound to the sender, not to
            // the monitor view model.
            if ((sender as FrameworkElement)?.DataContext is MultiWinMonitorGroupViewModel vm)
            {
                vm.ScrollViewer_ScrollChanged(sender, e);
            }         
        }

    }
}
