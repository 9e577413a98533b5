/*
 * Holds a list of phone item view models for display, and closes the dialog page hosting its View
 * when one is found.
 */
using System.Collections.Generic;
using ZalveLix.ViewModels.CloudPhone;
using ZalveLix.Views;

namespace ZalveLix.ViewModels
{
    public class ClipboardDeviceListViewModel : ViewModelBase
    {
        public void Close()
        {
            VDialogPageView.Get(View)?.Close();
        }
      

        public List<PhoneItemViewModel> Items { get; init; } = new List<PhoneItemViewModel>();

      
    }


}
