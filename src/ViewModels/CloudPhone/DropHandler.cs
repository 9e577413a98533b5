namespace ZalveLix.ViewModels.CloudPhone
{
    /// <summary>
    /// Drop of one group onto another in the group panel: reorder, then save the order.
    /// </summary>
    public class DropHandler
    {
        private readonly MultiWinMonitorViewModel vm;

        public DropHandler(MultiWinMonitorViewModel vm) => this.vm = vm;

        public void Drop(MultiWinMonitorGroupViewModel source, MultiWinMonitorGroupViewModel target)
        {
            vm.ReorderGroups(source, target);
            vm.SaveGroupOrder();
        }
    }
}
