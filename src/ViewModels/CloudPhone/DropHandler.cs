// SKELETON (monitor helper replaces)
namespace ZalveLix.ViewModels.CloudPhone
{
    public class DropHandler
    {
        public DropHandler(MultiWinMonitorViewModel vm) { }
    }
}
