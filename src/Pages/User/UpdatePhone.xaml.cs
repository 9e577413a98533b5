/*
 * A dialog window for changing the account phone number. The user types a number of up to 11
 * digits and clicks the code label, which requests a verification code and starts a 60-second
 * countdown on that label. The user then enters a six-digit code. Input handlers keep the label
 * and the OK button enabled only while the phone number and code are well formed. OK makes two
 * requests in sequence, checking the code and then notifying the new "phone" field, and closes the
 * window only when the second one succeeds.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using ZalveLix.Entity;
using ZalveLix.WindowViews;

namespace ZalveLix.Pages.User;

/// <summary>
///     UpdatePhone.xaml 的交互逻辑
/// </summary>
public partial class UpdatePhone : Window
{
    /// <summary>
    ///     UI信息binding
    /// </summary>
    public PersonalInfoModel Personal = null!;

    public UpdatePhone()
    {
        InitializeComponent();
    }

    private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        DragMove();
    }

    private void btnCanel_Click(object sender, RoutedEventArgs e)
    {
        // Cancel reuses the close-image handler with null arguments; this works because that
        // handler ignores both arguments.
        Image_MouseLeftButtonDown(null, null);
    }

    private void Image_MouseLeftButtonDown(object? sender, MouseButtonEventArgs? e)
    {
        Close();
    }

    private async void vCode_MouseLeftButtonDown(object? sender, MouseButtonEventArgs? e)
    {
        // The 60-second countdown starts before the request is sent, so the label shows the wait
        // at once and is disabled so it cannot send twice; ms is shared with the timer callback.
        vCode.IsEnabled = false;
        var ms = 60;
        VTimer.Timer(1000, x =>
        {
            if (ms <= 0)
            {
                x.Stop();
                vCode.Content = "获取验证码";
                vCode.IsEnabled = true;
                vCode.Foreground = "#0886F5".Brush<SolidColorBrush>();
                return;
            }

            vCode.Content = $"{ms--}s后重新获取";
        });
        var result = (await Http.PostAsync(ApiUri.VCodePhone,
                new SendCodeRequest("modify_phone", txtPhone.Text).Json(), V.AuthorizationHeader)).Json<ApiResult>();

        if (result?.IsSuccess != true)
        {
            // Setting ms to zero makes the next timer tick stop the countdown and restore and
            // re-enable the label, so the user can retry almost at once.
            ms = 0;
            VToastBox.Show(this, result?.msg ?? "失败", 60, 170, 2000);
            return;
        }

        VToastBox.Show(this, "验证码已发送", 60, 170);
        // On success the label stays disabled; only the timer callback re-enables it, once ms
        // reaches zero.
        vCode.IsEnabled = false;
        vCode.Foreground = "#B4DCFF".Brush<SolidColorBrush>();
    }

    private async void btnOk_Click(object sender, RoutedEventArgs e)
    {
        var result = await Http.PostAsync<ApiResult>(ApiUri.VCodePhoneCheck,
            new PhoneCodeRequest("modify_phone", txtPhone.Text, txtCode.Text).Json(), V.AuthorizationHeader);
        if (!result.IsSuccess)
        {
            VToastBox.Show(result.msg, 60, 170, 2000);
            return;
        }

        // This call is reached only after the code check succeeds, and it records the new number
        // as the "phone" field.
        result = (await Http.PostAsync(ApiUri.UserNotify,
            new UserFieldRequest(txtPhone.Text, "phone").Json(), V.AuthorizationHeader)).Json<ApiResult>();
        VToastBox.Show(result?.msg ?? "失败", 60, 170, 2000);
        if (result?.IsSuccess == true) Close();
    }

    private void txtPhone_TextChanged(object? sender, TextChangedEventArgs? e)
    {
        // The label-text test keeps the label disabled while a countdown runs, for example while
        // it reads "42s后重新获取", even when the number is valid.
        if (txtPhone.Text.Length > 0 && txtPhone.Text.IsPhone() && vCode.Content.ToString() == "获取验证码")
        {
            vCode.IsEnabled = true;
            vCode.Foreground = "#0886F5".Brush<SolidColorBrush>();
        }
        else
        {
            vCode.IsEnabled = false;
            vCode.Foreground = "#B4DCFF".Brush<SolidColorBrush>();
        }
    }

    private void txtCode_TextChanged(object? sender, TextChangedEventArgs? e)
    {
        btnOk.IsEnabled = CheckCode();
    }

    private bool CheckCode()
    {
        // The match requires exactly six digits: "12345" and "1234567" fail, and "123456" passes.
        var pattern = new Regex("^" + @"\d{6}" + "$");
        return pattern.IsMatch(txtCode.Text);
    }

    private void txtPhone_PreviewTextInput(object? sender, TextCompositionEventArgs e)
    {
        // With 11 characters and nothing selected, further typing is rejected. With a selection,
        // the typed text replaces it, so the input is let through.
        if (string.IsNullOrWhiteSpace(txtPhone.SelectedText) && txtPhone.Text.Length == 11)
        {
            e.Handled = true;
            return;
        }

        if (!e.Text.IsNumber()) e.Handled = true;
    }
}
