/*
 * Offers a renewal path when a cloud phone's time has run out. The renewal command opens the
 * purchase area on its Renewal tab, closes this window, then calls the DownlineTime endpoint with
 * the phone's id as userCardId.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using CommunityToolkit.Mvvm.Input;
using ZalveLix.Models;
using ZalveLix.Views;

namespace ZalveLix.ViewModels.CloudPhone
{
    public class CloudPhoneTimeExpiredViewModel : ViewModelBase
    {
        private Window Window => View.Get();

        public RelayCommand TimeExpiredCommand { get; set; }

        public RelayCommand CloseWindowCommand { get; set; }

        public CloudPhoneTimeExpiredViewModel(CloudPhoneModel phoneObj)
        {
            TimeExpiredCommand = new RelayCommand(async() =>
            {
                // Set before ToBuy so that BuyViewModel.Loaded, which reads ToPage, selects
                // Renewal.
                BuyViewModel.ToPage = 1;
                V.MainWindow.VM.ToBuy();
                Window.Close();
                await Http.GetAsync($"{ApiUri.DownlineTime}?userCardId={phoneObj.id}", V.AuthorizationHeader);
            });
            CloseWindowCommand = new RelayCommand(() =>
            {
                Window.Close();
            });
        }
    }
}
