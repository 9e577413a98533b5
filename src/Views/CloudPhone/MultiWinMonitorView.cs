/*
 * Forwards the phone monitor's user actions to a MultiWinMonitorViewModel, which it reads from
 * DataContext on Loaded, gives this view as View and starts; Unloaded stops it. Mouse handlers on
 * MainGrid drive a drag selection box over SelectionCanvas. Scroll handlers request further pages
 * when a list reaches its end. Toolbar, menu, group and row handlers call view model methods,
 * taking their arguments from each element's Tag or DataContext.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZalveLix.Foundation;
using ZalveLix.ViewModels.CloudPhone;

namespace ZalveLix.Views.CloudPhone
{
    public partial class MultiWinMonitorView : UserControl
    {
        /// <summary>
        /// Null until Loaded reads it from DataContext, which is why the mouse and key handlers use
        /// ?. and the toolbar and menu handlers assume it is set; the scroll handlers reassign it
        /// from DataContext.
        /// </summary>
        public MultiWinMonitorViewModel ViewModel { get; set; }

        public MultiWinMonitorView()
        {
            InitializeComponent();
            // WPF can raise Loaded and Unloaded more than once, and each pair adds then removes
            // the mouse handlers and starts then stops the view model.
            this.Loaded += MultiWinMonitorView_Loaded;
            this.Unloaded+= MultiWinMonitorView_Unloaded;
            this.SizeChanged += MultiWinMonitorView_SizeChanged;

            // The handlers are kept in fields so that Unloaded passes RemoveHandler the same
            // delegate instances that Loaded passed to AddHandler.
            leftDownHandler = MainGrid_MouseLeftButtonDown;

            leftUpHandler = MainGrid_MouseLeftButtonUp;

            moveHandler = MainGrid_MouseMove;

            leaveHandler = MainGrid_MouseLeave;
        }

        MouseButtonEventHandler leftDownHandler;

        MouseButtonEventHandler leftUpHandler;

        MouseEventHandler moveHandler;

        MouseEventHandler leaveHandler;

        private void MainGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A box starts only on empty space: the original source must be the scroll viewer
            // named SVPhoneMonitorItem or MainGrid itself, so presses whose deepest hit element is
            // anything else do not start one.
            if ((e.OriginalSource as ScrollViewer)?.Name == "SVPhoneMonitorItem" ||
                (e.OriginalSource as Grid)?.Name == "MainGrid")
            {
                ViewModel?.SelectionBoxMouseDown(e,SelectionCanvas);
            }
        }

        private void MainGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Up, move and leave are forwarded whatever the source, so a box begun on empty space
            // still gets its closing events while the pointer is over a child element.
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
            // handledEventsToo is true, so these handlers still run after a child control inside
            // MainGrid has marked the mouse event handled.
            MainGrid.AddHandler(UIElement.MouseLeftButtonDownEvent, leftDownHandler, true);
            MainGrid.AddHandler(UIElement.MouseLeftButtonUpEvent, leftUpHandler, true);
            MainGrid.AddHandler(UIElement.MouseMoveEvent, moveHandler, true);
            MainGrid.AddHandler(UIElement.MouseLeaveEvent, leaveHandler, true);

            // The ItemsControl's inner ScrollViewer exists only once the visual tree is built, so
            // it is looked up here rather than in the constructor.
            _ScrollViewer = this.VItemsControl.FindVisualChild<ScrollViewer>();
            ViewModel = this.DataContext as MultiWinMonitorViewModel;
            if (ViewModel != null)
            {
                // View is assigned first, so it is already available when the view model's Loaded
                // runs.
                ViewModel.View = this;
                ViewModel.Loaded();
            }
            // Keyboard events route from the focused element, so focusing the view lets
            // View_KeyDown and View_KeyUp receive keys without a prior click.
            Focus();
        }

        private void MultiWinMonitorView_Unloaded(object sender, RoutedEventArgs e)
        {
            // Removing the stored delegates keeps a later Loaded from attaching a second copy of
            // each handler.
            MainGrid.RemoveHandler(UIElement.MouseLeftButtonDownEvent, leftDownHandler);
            MainGrid.RemoveHandler(UIElement.MouseLeftButtonUpEvent, leftUpHandler);
            MainGrid.RemoveHandler(UIElement.MouseMoveEvent, moveHandler);
            MainGrid.RemoveHandler(UIElement.MouseLeaveEvent, leaveHandler);
            ViewModel?.Unloaded();

            // Runs a full collection, waits for pending finalizers, then collects again so that
            // objects released by those finalizers are reclaimed too.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }
        private ScrollViewer _ScrollViewer;

        private void PhoneList_ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // When V.IsBootomScrollView accepts the list's scroll viewer, the next page is loaded
            // only while RawVMListHasNext is true, so reaching the end of the last page does
            // nothing.
            if (V.IsBootomScrollView((ScrollViewer)sender))
            {
                ViewModel = (MultiWinMonitorViewModel)this.DataContext;
                if (!ViewModel.RawVMListHasNext) return;
                ViewModel.LoadRawVMListData();
            }
        }

        private void SearchPhoneList_ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Same paging pattern for search results, guarded by SearchVMListHasNext and loaded
            // through SearchPage.
            if (V.IsBootomScrollView((ScrollViewer)sender))
            {
                ViewModel = (MultiWinMonitorViewModel)this.DataContext;
                if (!ViewModel.SearchVMListHasNext) return;

                ViewModel.SearchPage();
            }
        }

        private void Group_ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Each group list scrolls on its own: the event goes to the group view model bound to
            // the sender, and scrolls from elements with any other DataContext are ignored.
            if ((sender as FrameworkElement)?.DataContext is MultiWinMonitorGroupViewModel vm)
            {
                vm.ScrollViewer_ScrollChanged(sender, e);
            }         
        }

        private void View_KeyDown(object sender, KeyEventArgs e) => ViewModel?.KeyDown(e);

        private void View_KeyUp(object sender, KeyEventArgs e) => ViewModel?.KeyUp(e);

        /// <summary>
        /// Ctx casts straight to T, so attaching a handler to an element whose DataContext has
        /// another type throws InvalidCastException.
        /// </summary>
        private static T Ctx<T>(object sender) => (T)((FrameworkElement)sender).DataContext;

        /// <summary>
        /// TagOf casts Tag to string; a null Tag yields null, which int.Parse in the order and
        /// multi-select handlers rejects, and a Tag of "3" gives PhoneListOrder(3).
        /// </summary>
        private static string TagOf(object sender) => (string)((FrameworkElement)sender).Tag;

        // toolbar
        private void ExpandGroupPanel_Click(object sender, RoutedEventArgs e) => ViewModel.ExpandGroupPanel();
        /// <summary>
        /// ShowItems receives the enum member's name as a string, "AllView" or "GroupView", so
        /// renaming those MonitorViewMode members changes the value passed.
        /// </summary>
        private void ModeAll_Click(object sender, RoutedEventArgs e) => ViewModel.ShowItems(nameof(MonitorViewMode.AllView));
        private void ModeGroup_Click(object sender, RoutedEventArgs e) => ViewModel.ShowItems(nameof(MonitorViewMode.GroupView));
        private void MultipleSearch_Click(object sender, RoutedEventArgs e) => ViewModel.OpenMultipleSearchWindow();
        private void Fault_Click(object sender, RoutedEventArgs e) => ViewModel.AllFaultSelectedState();
        private void Maintain_Click(object sender, RoutedEventArgs e) => ViewModel.AllMaintainState();
        private void Expiring_Click(object sender, RoutedEventArgs e) => ViewModel.AllExpireSelectedState();
        private void Order_Click(object sender, RoutedEventArgs e) => ViewModel.OpenListOrderPopup(OrderImage);
        private void OrderChoice_Click(object sender, RoutedEventArgs e) => ViewModel.PhoneListOrder(int.Parse(TagOf(sender)));
        private void ViewSize_Click(object sender, RoutedEventArgs e) => ViewModel.OpenViewSizePopup();
        private void SizeChoice_Click(object sender, RoutedEventArgs e) => ViewModel.ItemViewSizeChange(TagOf(sender));
        private void ViewMode_Click(object sender, RoutedEventArgs e) => ViewModel.OpenViewModePopup();
        private void Direction_Click(object sender, RoutedEventArgs e) => ViewModel.PhoneItemScreenDirectionChanged();
        private void BatchMode_Click(object sender, RoutedEventArgs e) => ViewModel.PhoneItemBatchMode();
        private void NoTips_Click(object sender, RoutedEventArgs e) => ViewModel.NoTips();
        private void SelectAll_Click(object sender, RoutedEventArgs e) => ViewModel.AllItemSelectedState();
        private void Invert_Click(object sender, RoutedEventArgs e) => ViewModel.InvertSelection();
        private void Multi_Click(object sender, RoutedEventArgs e) => ViewModel.OpenMulti();
        private void MultiChoice_Click(object sender, RoutedEventArgs e) => ViewModel.MultiSelect(int.Parse(TagOf(sender)));
        private void Refresh_Click(object sender, RoutedEventArgs e) => ViewModel.Refresh();
        private void Reload_Click(object sender, RoutedEventArgs e) => ViewModel.RefreshData();

        /// <summary>
        /// Turning sync on shows the sync tips first unless the user chose not to see them again.
        /// </summary>
        private void Sync_Click(object sender, RoutedEventArgs e)
        {
            // The tips check runs only while SyncOperateSelected is false, and it shows the tips
            // unless the tips row with id "1" has sync_op "1", which SyncOperaTipsView writes when
            // its checkbox is ticked; MultiControlStart runs in either case.
            if (!ViewModel.SyncOperateSelected && VSQLite.ExecuteScalar<string>("select sync_op from tips where id = ?", "1") != "1")
                VDialogPageView.ShowDialog(new SyncOperaTipsView());
            ViewModel.MultiControlStart();
        }

        // batch menus: the menu closes before its action runs (移动分组 keeps it for the group list)
        private void BatchOp_Click(object sender, RoutedEventArgs e) => ViewModel.OpenBatchOpPopup();
        private void FileTransfer_Click(object sender, RoutedEventArgs e) => ViewModel.OpenFileTransferPopup();
        private void DeviceMgr_Click(object sender, RoutedEventArgs e) => ViewModel.OpenBatchDeviceMgrPopup();

        private void ClosePopups_Click(object sender, RoutedEventArgs e) => ClosePopups();

        private void ClosePopups()
        {
            // Clears all five popup flags: batch operations, file transfer, device manager, single
            // device and move group.
            ViewModel.BatchOpPopup = ViewModel.FileTransferPopup = ViewModel.BatchDeviceMgrPopup = false;
            ViewModel.IsSingleDevicePopup = ViewModel.IsMoveGroupPopup = false;
        }

        private void Batch(Action action)
        {
            ClosePopups();
            action();
        }

        /// <summary>
        /// Method groups and lambdas both become the Action, and the lambdas close over sender, so
        /// the Tag is read only when Batch runs the action.
        /// </summary>
        private void BatchCopyId_Click(object sender, RoutedEventArgs e) => Batch(ViewModel.BatchCopyId);
        private void BatchRename_Click(object sender, RoutedEventArgs e) => Batch(() => ViewModel.BatchUpdateDiskName(TagOf(sender)));
        private void BatchApp_Click(object sender, RoutedEventArgs e) => Batch(() => ViewModel.BatchOperate(TagOf(sender)));
        private void BatchReboot_Click(object sender, RoutedEventArgs e) => Batch(ViewModel.BatchReboot);
        private void BatchRecovery_Click(object sender, RoutedEventArgs e) => Batch(ViewModel.BatchRecovery);
        private void BatchCutScreen_Click(object sender, RoutedEventArgs e) => Batch(ViewModel.BatchCutScreen);
        private void BatchStop_Click(object sender, RoutedEventArgs e) => Batch(ViewModel.BatchStop);
        private void BatchMoveGroup_Click(object sender, RoutedEventArgs e) => ViewModel.PhoneOpenGroupList(BatchMoveBorder);
        private void PushApk_Click(object sender, RoutedEventArgs e) => Batch(ViewModel.PushApk);
        private void PushFile_Click(object sender, RoutedEventArgs e) => Batch(ViewModel.PushFile);
        private void DeviceChange_Click(object sender, RoutedEventArgs e) => Batch(ViewModel.DeviceChange);
        private void DeviceTransfer_Click(object sender, RoutedEventArgs e) => Batch(ViewModel.DeviceTransfer);
        private void DeviceAuth_Click(object sender, RoutedEventArgs e) => Batch(ViewModel.ToDeviceAuth);

        // group panel
        private void AddGroup_Click(object sender, RoutedEventArgs e) => ViewModel.AddGroup();
        /// <summary>
        /// Group panel handlers take the group from the clicked element's DataContext, and batch
        /// rename also passes that element's Tag.
        /// </summary>
        private void GroupCheck_Click(object sender, RoutedEventArgs e) => ViewModel.GroupStateChanged(Ctx<MultiWinMonitorGroupViewModel>(sender));
        private void GroupRename_Click(object sender, RoutedEventArgs e) => ViewModel.UpdateGroupName(Ctx<MultiWinMonitorGroupViewModel>(sender));
        private void GroupRemove_Click(object sender, RoutedEventArgs e) => ViewModel.RemoveGroup(Ctx<MultiWinMonitorGroupViewModel>(sender));
        private void GroupCopyIds_Click(object sender, RoutedEventArgs e) => ViewModel.BatchCopyId(Ctx<MultiWinMonitorGroupViewModel>(sender));
        private void GroupBatchRename_Click(object sender, RoutedEventArgs e) => ViewModel.BatchUpdateDiskName(Ctx<MultiWinMonitorGroupViewModel>(sender), TagOf(sender));
        private void GroupTransfer_Click(object sender, RoutedEventArgs e) => ViewModel.ToDeviceTransfer(Ctx<MultiWinMonitorGroupViewModel>(sender));

        /// <summary>
        /// Dragging a group's name carries its view model to the group it is dropped on.
        /// </summary>
        private void GroupName_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                DragDrop.DoDragDrop((DependencyObject)sender, Ctx<MultiWinMonitorGroupViewModel>(sender), DragDropEffects.Move);
        }

        private void Group_Drop(object sender, DragEventArgs e)
        {
            // The dragged group is read back by its type, and the dragged group and the group
            // bound to the drop target both go to PhoneListItemDropHandler.Drop, reached through
            // DataContext rather than the ViewModel property.
            if (e.Data.GetData(typeof(MultiWinMonitorGroupViewModel)) is MultiWinMonitorGroupViewModel source)
                ((MultiWinMonitorViewModel)DataContext).PhoneListItemDropHandler.Drop(source, Ctx<MultiWinMonitorGroupViewModel>(sender));
        }

        // phone rows: a click opens the device menu, a double click opens the phone
        private void PhoneRow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // WPF raises this first with ClickCount 1 and again with ClickCount 2, so a double
            // click opens the device menu and then opens the phone.
            var vm = Ctx<PhoneItemViewModel>(sender);
            if (e.ClickCount >= 2)
                ViewModel.PhoneDoubleClickOpen(vm, e);
            else
                ViewModel.OpenSingleDevicePopup(vm, e);
        }

        // single device menu
        private PhoneItemViewModel PopupVM => ViewModel.PopupViewModel!;
        /// <summary>
        /// PopupVM reads PopupViewModel on every access, so each menu item acts on whichever row it
        /// holds at click time; the ! only suppresses the nullability warning.
        /// </summary>
        private void SingleCopyId_Click(object sender, RoutedEventArgs e) => ViewModel.PhoneCopyID(PopupVM);
        private void SingleRestart_Click(object sender, RoutedEventArgs e) => ViewModel.PhoneRestart(PopupVM);
        private void SingleOpen_MouseUp(object sender, MouseButtonEventArgs e) => ViewModel.PhoneOpen(PopupVM, e);
        private void SingleRename_Click(object sender, RoutedEventArgs e) => ViewModel.PhoneUpdateName(PopupVM);
        private void SingleChange_Click(object sender, RoutedEventArgs e) => ViewModel.PhoneChangeDevice(PopupVM);
        private void SingleAuth_Click(object sender, RoutedEventArgs e) => ViewModel.PhoneAuthDevice(PopupVM);
        private void SingleInstallApk_Click(object sender, RoutedEventArgs e) => ViewModel.PhoneInstallApk(PopupVM);
        private void SingleReset_Click(object sender, RoutedEventArgs e) => ViewModel.PhoneReset(PopupVM);
        private void SingleMoveGroup_Click(object sender, RoutedEventArgs e) => ViewModel.PhoneOpenGroupList(PopupVM, SingleMoveBorder);

        private void SingleParameter_Click(object sender, RoutedEventArgs e)
        {
            // The item is captured before IsSingleDevicePopup is cleared, and the parameter dialog
            // is then built from its Phone.userCardId.
            var vm = PopupVM;
            ViewModel.IsSingleDevicePopup = false;
            VDialogPageView.ShowDialog(new PhoneParameterView(new PhoneParameterViewModel(vm.Phone.userCardId)));
        }

        /// <summary>
        /// Acts as the group list's choice: the target group comes from the clicked element's
        /// DataContext.
        /// </summary>
        private void MoveTo_Click(object sender, RoutedEventArgs e) => ViewModel.MoveDeviceGroup(Ctx<MultiWinMonitorGroupViewModel>(sender));

    }
}
