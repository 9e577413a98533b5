/*
 * Keeps the multi-window phone monitor's visible and selected items in step with status filters,
 * text search, group checkboxes and mouse or keyboard selection. Every filter or search works out
 * a set of phone cards and hands it to ShowItems, which hides every monitor item, then uses
 * phoneItemMap to show the matching ones and refreshes the view. Loaded restores the saved display
 * options, loads the raw phone list and then the groups, and starts a five-minute expiry loop that
 * runs until the view unloads. Unloaded empties the shared collections and sets phoneItemMap to
 * null, so later calls find no monitor items. Box selection is stateful: a mouse-down creates
 * selectionBox, and a move, mouse-up or mouse-leave uses it and removes it.
 */
using System.Collections.Immutable;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using ZalveLix.Business;
using ZalveLix.Enums;
using ZalveLix.Extensions;
using ZalveLix.Foundation;
using ZalveLix.Models;
using ZalveLix.Views;
using ZalveLix.Views.CloudPhone;

namespace ZalveLix.ViewModels.CloudPhone
{
    public partial class MultiWinMonitorViewModel : ViewModelBase
    {
        async void ReGetPhoneName()
        {
            // An empty fetch returns before anything is changed or reordered.
            var rawPhoneData = await GetRawPhoneData();
            if (rawPhoneData.Count == 0) return;
            // Three maps keyed by phone id are filled so each fetched phone can reach its monitor
            // item, its card in the full list and its card in a group, all in one pass.
            var allDic = RawVMList.ToImmutableDictionary(x => x.Phone.id);
            Dictionary<long, PhoneItemViewModel> groupDic = new Dictionary<long, PhoneItemViewModel>();
            foreach (var group in PhoneGroupList)
            {
                // Each group's cards are merged into one lookup, and a group whose UserCards is
                // null adds nothing.
                groupDic = groupDic.Union(group.UserCards?.ToDictionary(x => x.Phone.id)
                    ?? new Dictionary<long, PhoneItemViewModel>()).ToDictionary(k => k.Key, v => v.Value);
            }
            rawPhoneData.ForEach(x =>
            {
                // phoneItemMap is null after Unloaded, so the monitor item is only updated while
                // the map exists.
                if (phoneItemMap != null && phoneItemMap.TryGetValue(x.id, out MachineMonitorItemViewModel? itemvm))
                    itemvm.PhoneVM.DiskName = itemvm.PhoneVM.Phone.diskName = x.diskName;
                if (allDic.TryGetValue(x.id, out PhoneItemViewModel? vm))
                    vm.DiskName = vm.Phone.diskName = x.diskName;
                if (groupDic.TryGetValue(x.id, out PhoneItemViewModel? gvm))
                    gvm.DiskName = gvm.Phone.diskName = x.diskName;
            });
            // Once the names are updated, the list is reordered from the models in RawVMList and
            // the order is refreshed.
            OrderPhone(RawVMList.Select(x => x.Phone).ToList());
            await RefreshOrder();
        }

        public async void Loaded()
        {
            // The saved option can only turn group mode on here and never turns it off.
            if (V.UserOptions.IsListMoreGroup)
                IsPhoneGroup = true;
            // A stored order above 5 falls back to 0 before the cast. For example, 7 becomes
            // PhoneItemOrder 0.
            phoneItemOrder = (PhoneItemOrder)(V.UserOptions.PhoneListOrder > 5 ? 0 : V.UserOptions.PhoneListOrder);
            // Only the flag that matches the restored order is set, and an order with no case sets
            // none.
            switch (phoneItemOrder)
            {
                case PhoneItemOrder.NameAsc:
                    IsNameAsc = true;
                    break;
                case PhoneItemOrder.NameDesc:
                    IsNameDesc = true;
                    break;
                case PhoneItemOrder.TimeAsc:
                    IsTimeAsc = true;
                    break;
                case PhoneItemOrder.TimeDesc:
                    IsTimeDesc = true;
                    break;
                case PhoneItemOrder.CreateTimeAsc:
                    IsCreateTimeAsc = true;
                    break;
                case PhoneItemOrder.CreateTimeDesc:
                    IsCreateTimeDesc = true;
                    break;
            }
            // Only the width and height from the size tuple are used, for the virtualized item
            // size.
            var (viewWidth, viewHeight, _, _, _, _) = GetItemViewSize(ItemViewSizeMode);
            VirItemWidth = viewWidth;
            VirItemHeight = viewHeight;
            // Groups load after the raw list. LoopPhoneTime is async void and keeps looping, so it
            // is started last.
            await LoadRawPhoneList();
            await LoadPhoneGroupList();
            LoopPhoneTime();
        }

        public void Unloaded()
        {
            // Every list is cleared and then replaced with a new empty one, and phoneItemMap is
            // set to null, which the null checks elsewhere in this class rely on.
            SyncOperateSelected = false;
            Self = null;
            MovePhoneList.Clear();
            PhoneList.Clear();
            RawVMList.Clear();
            PhoneGroupList.Clear();
            groupItemMap.Clear();
            MovePhoneList = [];
            PhoneList = [];
            RawVMList = [];
            PhoneGroupList = [];
            groupItemMap = [];
            phoneItemMap = null;
            HttpImage.ClearCache();
            // A generation-2 collection is requested in Optimized mode, so the runtime may decide
            // not to collect.
            GC.Collect(2, GCCollectionMode.Optimized);
        }
        /// <summary>
        /// 每5分钟获取服务器时间， 检查超期机器并设置超期状态
        /// </summary>
        public async void LoopPhoneTime()
        {
            // The loaded state is checked once per pass, so a pass already waiting on the delay
            // still finishes after the view unloads.
            while (View?.IsLoaded == true)
            {
                // Status counts are refreshed before each wait, so the first count happens at once
                // and the server time is first fetched five minutes later.
                GetPhoneStatusCount();
                await Task.Delay(TimeSpan.FromMinutes(5));
                V.ServerTime = await VLogic.GetServerSystemTime();
                foreach (var item in PhoneItemList)
                {
                    // Phones whose exceptTime cannot be parsed are skipped.
                    if (DateTime.TryParse(item.PhoneVM.Phone.exceptTime, out DateTime expectTime))
                    {
                        item.PhoneVM.OnExceptTimeStrChanged();
                        // Expiry is judged against the fetched server time, not the local clock.
                        // Overdue is only ever set to true here and is never cleared.
                        if (V.ServerTime > expectTime)
                        {
                            item.PhoneVM.Phone.overdue = true;
                            item.IsOverdue();
                        }
                    }
                }
            }
        }

        public void KeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.F5)
            {
                Refresh();
                e.Handled = true;
                return;
            }
            // Left Ctrl is consumed but keeps no state.
            if (e.Key is Key.LeftCtrl)
            {
                e.Handled = true;
                return;
            }
            // Only Left Shift is tracked. KeyUp clears isShift, so isShift is true only while the
            // key is held down.
            if (e.Key is Key.LeftShift)
            {
                isShift = true;
                e.Handled = true;
                return;
            }
        }

        public void KeyUp(KeyEventArgs e)
        {
            if (e.Key is Key.LeftCtrl)
            {
                e.Handled = true;
                return;
            }
            if (e.Key is Key.LeftShift)
            {
                isShift = false;
                e.Handled = true;
                return;
            }
        }
        public bool IsShiftState()
        {
            // Returns true only on the first call while Shift is held and batch mode is off, and
            // that call also turns batch mode on. Later calls return false.
            if (isShift && !BatchModeChecked)
            {
                BatchModeChecked = true;
                PhoneItemBatchMode();
                return true;
            }
            return false;
        }
        private void ShowPhoneStateList(Func<PhoneItemViewModel, bool>? condition = null)
        {
            // Filters the full list when IsPhoneAll is set, and otherwise filters the cards of
            // every group, then refreshes the matching collection views.
            if (IsPhoneAll)
            {
                if (condition is not null)
                {
                    // Matching cards are shown and passed on as an explicit set. The rest are
                    // collapsed, so ShowItems skips their monitor items.
                    var show = new List<PhoneItemViewModel>();
                    foreach (var vm in RawVMList)
                    {
                        if (condition(vm))
                        {
                            vm.Visible = Visibility.Visible;
                            show.Add(vm);
                        }
                        else
                            vm.Visible = Visibility.Collapsed;
                    }
                    ShowItems(show);
                }
                else
                {
                    foreach (var vm in RawVMList)
                        vm.Visible = Visibility.Visible;
                    // With no condition, every card is made visible and ShowItems falls back to
                    // its search, all or group scope.
                    ShowItems();
                }
                PhoneAllView.Refresh();
                return;
            }
            if (condition is not null)
            {
                var show = new List<PhoneItemViewModel>();
                foreach (var group in PhoneGroupList)
                {
                    foreach (var vm in group.UserCards)
                    {
                        if (condition(vm))
                        {
                            vm.Visible = Visibility.Visible;
                            show.Add(vm);
                        }
                        else
                            vm.Visible = Visibility.Collapsed;
                    }
                }
                ShowItems(show);
            }
            else
            {
                foreach (var group in PhoneGroupList)
                {
                    foreach (var vm in group.UserCards)
                    {
                        vm.Visible = Visibility.Visible;
                    }
                }
                ShowItems();
            }
            foreach (var group in PhoneGroupList)
            {
                group.GroupView.Refresh();
            }
        }
        public void AllFaultSelectedState()
        {
            // The fault, maintenance and expiring filters exclude one another, so turning one on
            // clears the other two flags before filtering.
            IsMaintain = false;
            IsExpiring = false;
            if (IsFault)
                ShowPhoneStateList(x => x.Phone.resourceStatus == 2);
            else
                ShowPhoneStateList(null);
        }
        public void AllMaintainState()
        {
            IsFault = false;
            IsExpiring = false;
            if (IsMaintain)
                ShowPhoneStateList(x => x.Phone.resourceStatus == 1);
            else
                ShowPhoneStateList(null);
        }

        public void AllExpireSelectedState()
        {
            IsFault = false;
            IsMaintain = false;
            if (IsExpiring)
                ShowPhoneStateList(x =>
                {
                    // Time left comes from residueTime in seconds when it is positive, and
                    // otherwise from exceptTime minus local now when validTime is positive. For
                    // example, residueTime 172800 gives 2 days, which passes the 3-day test.
                    var residueTime = TimeSpan.Zero;
                    if (x.Phone.residueTime > 0)
                        residueTime = TimeSpan.FromSeconds(x.Phone.residueTime);
                    else if (x.Phone.validTime > 0)
                    {
                        // A failed parse leaves MinValue, so the check below keeps the time left
                        // at zero, and such a phone counts as expiring.
                        DateTime.TryParse(x.Phone.exceptTime, out DateTime exceptTime);
                        if (exceptTime != DateTime.MinValue)
                            residueTime = exceptTime - DateTime.Now;
                    }
                    // A phone with neither residueTime nor validTime positive keeps zero days and
                    // matches when its other two conditions hold.
                    return residueTime.TotalDays <= 3 && x.Phone.authPhone == "0" && !x.Phone.IsTimePhone;
                });
            else
                ShowPhoneStateList(null);

        }


        public void ShowItems(string mode)
        {
            // The same mode twice is a no-op. A new mode is stored and the current scope is shown
            // again.
            if (mode == currentMode) return;
            currentMode = mode;
            ShowItems();
        }

        public void ShowItems(IEnumerable<PhoneItemViewModel>? phones = null)
        {
            // Every item is hidden first, so only the chosen source ends up visible.
            foreach (var item in PhoneItemList)
            {
                MonitorItemVisibility(item, false);
            }
            IEnumerable<MachineMonitorItemViewModel?> items;
            // Source priority is the explicit phones, then search results, then the full list,
            // then checked groups, and otherwise nothing. Phones with no monitor entry are
            // skipped.
            if (phones != null)
                items = phones.Where(x => phoneItemMap != null && phoneItemMap.ContainsKey(x.Phone.id))
                    .Select(x => phoneItemMap![x.Phone.id]);
            else if (IsSearchArea && SearchPhoneItemList is not null)
                items = SearchPhoneItemList.Where(x => phoneItemMap != null && phoneItemMap.ContainsKey(x.Phone.id))
                    .Select(x => phoneItemMap![x.Phone.id]);
            else if (IsPhoneAll && RawVMList is not null)
                items = RawVMList.Where(x => phoneItemMap != null && phoneItemMap.ContainsKey(x.Phone.id))
                    .Select(x => phoneItemMap![x.Phone.id]);
            else if (IsPhoneGroup && groupIds?.Count > 0)
                items = PhoneItemList.Where(x => groupIds.Contains(x.PhoneVM.Phone.groupId));
            else
                items = Enumerable.Empty<MachineMonitorItemViewModel>();
            foreach (var item in items)
            {
                if (item != null)
                    MonitorItemVisibility(item, true);
            }
            // The new-added item is shown whatever the filter.
            MonitorItemVisibility(NewAddedItemVM, true);
            PhoneMonitorItemView.Refresh();
        }

        public void GroupStateChanged(MultiWinMonitorGroupViewModel model)
        {
            // An empty or missing group is ignored, so its id never enters groupIds.
            if (model.UserCards == null || model.UserCards.Count == 0)
            {
                return;
            }
            // A false or null check removes the group and collapses it to 36 pixels. A check adds
            // it and sets the height to NaN, which auto-sizes it in WPF.
            if (model.IsChecked != true)
            {
                groupIds!.Remove(model.GroupId);
                model.IsExpand = false;
                model.StackPanelHeight = 36;
            }
            else
            {
                groupIds!.Add(model.GroupId);
                model.IsExpand = true;
                model.StackPanelHeight = double.NaN;
            }
            ShowItems();
        }

        public void Search(string search)
        {
            SearchPhoneList.Clear();
            // Blank text leaves search mode and shows the previous scope again.
            if (string.IsNullOrWhiteSpace(search))
            {
                IsSearchArea = false;
                ShowItems();
                return;
            }
            IsSearchArea = true;
            // The page index restarts at 1. The full result is kept in SearchPhoneItemList and
            // only its first page is loaded.
            SearchVMListVMIndex = 1;
            SearchPhoneItemList = SearchPhone([search.ToLower()]);
            SearchPage();
            ShowItems();
        }
        public void MultipleSearch(string[] search)
        {
            SearchPhoneList.Clear();
            // An empty array returns after clearing the page list and leaves IsSearchArea
            // unchanged.
            if (search.Length == 0) return;
            IsSearchArea = true;
            SearchVMListVMIndex = 1;
            SearchPhoneItemList = SearchPhone(search.Select(x => x.ToLower()).ToArray());
            SearchPage();
            ShowItems();
        }
        public void SearchPage()
        {
            // Paginate gets the page index and a page size of 40. Results are appended rather than
            // replaced, and the index moves forward, so each call loads the next page.
            var result = SearchPhoneItemList.Paginate(SearchVMListVMIndex, 40);
            SearchVMListHasNext = result.HasNext;
            foreach (var item in result.Data)
                SearchPhoneList.Add(item);
            SearchVMListVMIndex++;
        }
        public void OpenMultipleSearchWindow()
        {
            // With multiple search off, this clears the current search instead of opening the
            // window.
            if (!IsMultipleSearch)
            {
                Search("");
                return;
            }
            VDialogPageView.ShowDialog(new MultipleSearchView());
        }

        public void ExpandGroupPanel()
        {
            // The angle switches between 0 and 180. At 0 the panel is open at 280 pixels, and at
            // 180 its width is 0.
            GroupPanelAngle = GroupPanelAngle == 0 ? 180 : 0;
            if (GroupPanelAngle == 0)
                GroupPanelWidth = new GridLength(280);
            else
                GroupPanelWidth = new GridLength(0);
        }
        public void PhoneItemBatchMode()
        {
            if (BatchModeChecked)
            {
                // Entering batch mode shows the tip unless the user has turned it off.
                IsNoTipsPopup = !V.UserOptions.MultiWinSelectModeNoTips;
            }
            foreach (MachineMonitorItemViewModel vm in PhoneMonitorItemView)
                vm.IsSelectedMode = BatchModeChecked;
        }
        public void InvertSelection()
        {
            // AllItemSelectedChange is set while selections change and cleared afterwards.
            AllItemSelectedChange = true;
            foreach (MachineMonitorItemViewModel vm in PhoneMonitorItemView)
            {
                // The new-added item and hidden items keep their selection.
                if (vm.IsNewAdded != Visibility.Visible && vm.ItemVisibility == Visibility.Visible)
                    vm.Selected = !vm.Selected;
            }
            // The view holds one extra new-added item, hence Count - 1. With 10 phones in a view
            // of 11, 10 selected gives true, 4 gives null and 0 gives false.
            AllItemSelected = PhoneSelectedList.Count > 0 ? PhoneSelectedList.Count == PhoneMonitorItemView.Count - 1 ? true
                  : null : false;
            AllItemSelectedChange = false;
        }
        public void AllItemSelectedState()
        {
            AllItemSelectedChange = true;
            // When the list is selected but not every phone is, this selects all. Otherwise the
            // current value stays, with null turned into false.
            if (ItemListSelected && PhoneSelectedList.Count < PhoneMonitorItemView.Count - 1)
                AllItemSelected = true;
            else
                AllItemSelected ??= false;

            // Outside batch mode, everything is deselected.
            if (!BatchModeChecked)
                AllItemSelected = false;
            foreach (MachineMonitorItemViewModel vm in PhoneMonitorItemView)
                vm.Selected = AllItemSelected!.Value;
            AllItemSelectedChange = false;
        }

        public void OpenMulti()
        {
            IsMultiPopup = true;
        }
        public void MultiSelect(int count)
        {
            IsMultiPopup = false;
            // A count of -1 opens a dialog to enter a custom count.
            if (count == -1)
            {
                VDialogPageView.ShowDialog(new MultiSelectCountView());
                return;
            }
            // Items past count are deselected first, then the first count are selected. A count
            // larger than the list selects all of them.
            PhoneItemList.Skip(count).ToList().ForEach(x => x.Selected = false);
            foreach (MachineMonitorItemViewModel vm in PhoneItemList.Take(count))
                vm.Selected = true;
        }
        public void NoTips()
        {
            IsNoTipsPopup = false;
            V.UserOptions.MultiWinSelectModeNoTips = true;
            // Saves the setting through VSQLite, so the tip stays hidden after this view is
            // closed.
            VSQLite.Insert(V.UserOptions);
        }
        /// <summary>
        /// 框选活动开始
        /// </summary>
        public void SelectionBoxMouseDown(MouseButtonEventArgs e, Canvas selectionCanvas)
        {
            // Box selection works only in batch mode with SyncOperateAllEnabled.
            if (!BatchModeChecked || !SyncOperateAllEnabled)
                return;
            // 移除之前的框
            if (selectionBox != null)
            {
                selectionCanvas.Children.Remove(selectionBox);
                selectionBox = null;
            }
            // 创建新的 Rectangle 实例
            selectionBox = new Rectangle
            {
                Stroke = Brushes.Red,
                StrokeDashArray = [2, 2],
                StrokeThickness = 1,
                Fill = new SolidColorBrush(Colors.Blue) { Opacity = 0.2 } // 半透明矩形
            };
            // The start point is relative to the canvas, and the box starts with no size until the
            // mouse moves.
            selectionBoxStartPoint = e.GetPosition(selectionCanvas);
            // 将 Rectangle 添加到 Canvas 中
            Canvas.SetLeft(selectionBox, selectionBoxStartPoint.X);
            Canvas.SetTop(selectionBox, selectionBoxStartPoint.Y);
            selectionCanvas.Children.Add(selectionBox);
        }
        public void SelectionBoxMouseMove(MouseEventArgs e, Grid mainGrid, ScrollViewer? sv)
        {
            if (!BatchModeChecked || selectionBox is null || e.LeftButton != MouseButtonState.Pressed)
                return;
            var canvas = (Canvas)selectionBox.Parent;
            Point currentPoint = e.GetPosition(canvas);
            // The rectangle is normalized so dragging up or left works. Start (100,50) and current
            // (60,80) give x 60, y 50, width 40 and height 30.
            double x = Math.Min(currentPoint.X, selectionBoxStartPoint.X);
            double y = Math.Min(currentPoint.Y, selectionBoxStartPoint.Y);
            double width = Math.Abs(currentPoint.X - selectionBoxStartPoint.X);
            double height = Math.Abs(currentPoint.Y - selectionBoxStartPoint.Y);
            selectionBox.Width = width;
            selectionBox.Height = height;
            Canvas.SetLeft(selectionBox, x);
            Canvas.SetTop(selectionBox, y);
            // Going within 25 pixels of the right edge, or within 5 when no vertical scrollbar
            // shows, ends the selection as a release.
            if (sv is not null && sv.ComputedVerticalScrollBarVisibility == Visibility.Visible)
            {
                if (currentPoint.X > canvas.ActualWidth - 25)
                {
                    MouseRelease(e,canvas);
                    return;
                }
            }
            else if (currentPoint.X > canvas.ActualWidth - 5)
            {
                MouseRelease(e, canvas);
                return;
            }
        }
        public void SelectionBoxMouseUp(MouseButtonEventArgs e, Canvas selectionCanvas)
        {
            MouseRelease(e, selectionCanvas);
        }
        public void SelectionBoxMouseLeave(MouseEventArgs e, Canvas selectionCanvas)
        {
            MouseRelease(e, selectionCanvas);
        }
        private void MouseRelease(MouseEventArgs e, Canvas selectionCanvas)
        {
            if (!BatchModeChecked || selectionBox is null)
                return;
            var selectionEndPoint = e.GetPosition(selectionCanvas);
            // Rect built from two corners normalizes the order of the points, so the direction of
            // the drag does not matter.
            var selectionRect = new Rect(selectionBoxStartPoint, selectionEndPoint);
            selectionCanvas.Children.Remove(selectionBox);
            selectionBox = null;
            // Hit testing uses the canvas's parent Grid, and a canvas with any other parent
            // selects nothing.
            GetElementsWithinSelection(selectionCanvas.Parent as Grid, selectionRect);
        }
        private void GetElementsWithinSelection(Grid? mainGrid, Rect selectionRect)
        {
            if (mainGrid is null)
                return;
            var itemsControl = mainGrid.Children.OfType<ItemsControl>().FirstOrDefault();
            if (itemsControl is null)
                return;
            // The layout is updated so container positions are current. Containers that were not
            // generated return null and are skipped.
            itemsControl.UpdateLayout();
            for (int i = 0; i < itemsControl.Items.Count; i++)
            {
                if (itemsControl.ItemContainerGenerator.ContainerFromIndex(i) is FrameworkElement container)
                {
                    var viewBorder = V.FindVisualChild<MachineMonitorItemView>(container);
                    if (viewBorder is not null)
                    {
                        // Each item's bounds are mapped into the grid's coordinates for the
                        // intersection test.
                        Point elementPosition = viewBorder.TranslatePoint(new(0, 0), mainGrid);
                        Rect elementBounds = new Rect(elementPosition.X, elementPosition.Y, viewBorder.ActualWidth, viewBorder.ActualHeight);
                        if (selectionRect.IntersectsWith(elementBounds))
                        {
                            if (viewBorder.DataContext is MachineMonitorItemViewModel vm)
                                vm.Selected = !vm.Selected;
                        }
                    }
                }
            }
        }
        public void OpenListOrderPopup(Image e)
        {
            // The clicked image is kept as the placement target for the order popup.
            OrderTargetPopup = e;
            IsOrderPopup = true;
        }

    }
}
