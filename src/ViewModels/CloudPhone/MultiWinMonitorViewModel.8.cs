// SKELETON (monitor helper moves these where they belong)
namespace ZalveLix.ViewModels.CloudPhone;

public partial class MultiWinMonitorViewModel
{
    private void GetPhoneStatusCount() => CheckExpiringAsync();
}
