/*
 * Hosts the cloud phone purchase area: it picks which tab starts selected and which page fills the
 * content area. Callers set the static ToPage, and optionally FromPhoneType and
 * FromAndroidVersion, before the view loads. Loaded reads ToPage once, resets it, then asks VLogic
 * whether batch buying is switched on. Each To* method swaps UCContent for a new page.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Serilog;
using ZalveLix.Business;
using ZalveLix.Pages.CloudPhone;
using ZalveLix.Views.CloudPhone;

namespace ZalveLix.ViewModels.CloudPhone
{
    public partial class BuyViewModel : ViewModelBase
    {
        /// <summary>
        /// Each To* method assigns a newly built page here, so switching tabs discards the previous
        /// page and its state.
        /// </summary>
        [ObservableProperty]
        private UserControl uCContent;
        [ObservableProperty]
        private bool buy;
        [ObservableProperty]
        private bool buyBatch;
        [ObservableProperty]
        private bool renewal;
        [ObservableProperty]
        private bool order;
        /// <summary>
        /// Stays collapsed unless the batch switch call returns data true; if that call throws, the
        /// current value is kept.
        /// </summary>
        [ObservableProperty]
        private Visibility buyBatchVisibility = Visibility.Collapsed;
        /// <summary>
        /// Tab selector read by Loaded: 0 picks Buy, 1 Renewal, 6 BuyBatch, and any other value
        /// Order.
        /// </summary>
        public static int ToPage;
        public static string FromPhoneType;
        public static string FromAndroidVersion;
        public async void Loaded()
        {
            if(ToPage == 0)
            {
                Buy = true;
            }
            else if(ToPage == 1)
            {
                Renewal = true;
            }else if(ToPage == 6){
                BuyBatch = true;
            }
            else
            {
                Order = true;
            }
            // Reset so the next load without a caller-set value opens the Buy tab.
            ToPage = 0;
            try
            {
                var phoneMealBatchSwitchResult = await VLogic.GetPhoneMealBatchSwitch();
                if(phoneMealBatchSwitchResult?.As<bool>("data") == true)
                {
                    BuyBatchVisibility = Visibility.Visible;
                }
                else
                {
                    BuyBatchVisibility = Visibility.Collapsed;
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "BuyViewModel.GetPhoneMealBatchSwitch");
            }
        }

        public void ToBuy()
        {
            UCContent = new BuyMP()
            {
                FromPhoneType = FromPhoneType,
                FromAndroidVersion = FromAndroidVersion
            };
        }

        public void ToBuyBatch()
        {
            UCContent = new BuyBatchView();
        }

        public void ToRenewal()
        {
            UCContent = new RenewalView();
        }

        public void ToOrder()
        {
            UCContent = new OrderRecord();
        }
    }
}
