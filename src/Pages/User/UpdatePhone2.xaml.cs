/*
 * A page, hosted in a window, for binding a new phone number, which reports problems through two
 * inline error labels and offers clear-field icons. The constructor installs paste, key and
 * text-input filters, so the phone box takes at most 11 typed digits and the code box takes only
 * digits. Text-changed handlers revalidate after each edit and then call UpdateLoginButton, which
 * enables the bind button only for a complete phone number that differs from the current one and a
 * six-digit code. The host window is looked up on Loaded; bind and cancel later set its
 * DialogResult and close it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ZalveLix;
using ZalveLix.Entity;
using ZalveLix.Enums;
using ZalveLix.Pages;
using ZalveLix.WindowViews;
using TextBox = System.Windows.Controls.TextBox;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using Clipboard = System.Windows.Clipboard;
using ContextMenu = System.Windows.Controls.ContextMenu;
using DataObject = System.Windows.DataObject;
using Image = System.Windows.Controls.Image;
using MenuItem = System.Windows.Controls.MenuItem;
using Page = System.Windows.Controls.Page;
using System;

namespace ZalveLix.Pages.User;

/// <summary>
///     UpdatePhone2.xaml 的交互逻辑
/// </summary>
public partial class UpdatePhone2 : Page
{
    /// <summary>
    /// This field is assigned in the Loaded handler and read by the bind and cancel handlers, so
    /// those handlers depend on the page having been loaded first.
    /// </summary>
    private Window PWindow = null!;

    public UpdatePhone2()
    {
        InitializeComponent();
        Loaded += UpdatePhone2_Loaded;
        //粘贴
        DataObject.AddPastingHandler(txtPhone, (s, e) =>
        {
            if (!e.DataObject.GetData(typeof(string)).ToString().IsPhone()) e.CancelCommand();
        });
        DataObject.AddPastingHandler(txtCode, (s, e) =>
        {
            // A paste into the code box is allowed only when the clipboard text is one to six
            // digits; "12a" or "1234567" is cancelled.
            if (!Regex.IsMatch(e.DataObject.GetData(typeof(string)).ToString(), "^[0-9]{1,6}$")) e.CancelCommand();
        });

        txtPhone.AddHandler(PreviewTextInputEvent, new TextCompositionEventHandler((s, e) =>
        {
            // This applies the same 11-character rule as typed input: once the box is full and
            // nothing is selected, more input is refused.
            if (string.IsNullOrWhiteSpace(txtPhone.SelectedText) && txtPhone.Text.Length == 11)
            {
                e.Handled = true;
                return;
            }

            if (!e.Text.IsNumber()) e.Handled = true;
        }));

        // The Space key is swallowed at key-down in both boxes, so no spaces can be entered.
        txtPhone.PreviewKeyDown += (sender, e) =>
        {
            if (e.Key == Key.Space)
                e.Handled = true;
        };
        txtCode.PreviewKeyDown += (sender, e) =>
        {
            if (e.Key == Key.Space)
                e.Handled = true;
        };

        txtCode.PreviewTextInput += (sender, e) =>
        {
            // Each text-input event must be exactly one digit.
            if (!Regex.IsMatch(e.Text, "^[0-9]$")) e.Handled = true;
        };
    }
    private void UpdatePhone2_Loaded(object sender, RoutedEventArgs e)
    {
        // The "as" cast leaves PWindow null when the tag is not a Window.
        PWindow = UI.GetTag(this) as Window;
    }
    private void Jump_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
    }

    private async void btnVCode_Click(object sender, MouseButtonEventArgs e)
    {
        txtPhone.BorderBrush = "#DCDCDC".Brush();
        txtCode.BorderBrush = "#DCDCDC".Brush();
        // For an invalid number the button is disabled and no request or countdown starts.
        if (!IsPhoneComplete())
        {
            btnVCode.IsEnabled = false;
            return;
        }

        var ms = 60;
        VTimer.Timer(1000, x =>
        {
            if (ms <= 0)
            {
                x.Stop();
                btnVCode.Text = "获取验证码";
                btnVCode.IsEnabled = true;
                btnVCode.Foreground = "#3666F2".Brush();
                return;
            }

            btnVCode.Text = $"{ms--}s后重试";
        });
        btnVCode.Foreground = "#999999".Brush();
        btnVCode.IsEnabled = false;
        var result = (await Http.PostAsync(ApiUri.VCodePhone,
                new SendCodeRequest("modify_phone", txtPhone.Text).Json(), V.AuthorizationHeader)).Json<
            ApiResult>();
        // On failure, ms is set to zero so the next tick restores the button. Messages containing
        // "隔" or "绑定" are shown under the phone field; every other message, including a null
        // result, is shown under the code field.
        if (result?.IsSuccess != true)
        {
            ms = 0;
            if (result?.msg?.Contains("隔") == true || result?.msg?.Contains("绑定") == true)
            {
                xError1.Visibility = Visibility.Visible;
                xError1.Content = result.msg;
                txtPhone.BorderBrush = "#F04646".Brush();
            }
            else
            {
                xError2.Visibility = Visibility.Visible;
                xError2.Content = result?.msg;
                txtCode.BorderBrush = "#F04646".Brush();
            }

            return;
        }

        VToastBox.Show(this, "验证码已发送", 60, 170, state: VToastState.Success);
        // The button stays disabled after a successful send until the countdown reaches zero.
        btnVCode.IsEnabled = false;
    }

    private void txtEmail_TextChanged(object sender, TextChangedEventArgs e)
    {
        ClearVisibility(txtPhone, true);
        // Computed before the error labels are reset; a failing IsPhoneChanged message overrides an
        // incomplete-number message because it is written second.
        var pass = IsPhoneComplete() && IsPhoneChanged();

        xError1.Visibility = Visibility.Collapsed;
        txtPhone.BorderBrush = "#DCDCDC".Brush();
        if (!IsPhoneComplete())
        {
            xError1.Visibility = Visibility.Visible;
            xError1.Content = "手机号输入不完整";
            btnVCode.IsEnabled = false;
            txtPhone.BorderBrush = "#F04646".Brush();
        }

        if (!IsPhoneChanged())
        {
            xError1.Visibility = Visibility.Visible;
            xError1.Content = "新的手机号和当前绑定手机号一致";
            txtPhone.BorderBrush = "#F04646".Brush();
        }

        // The button is enabled only when the number is valid and no countdown is running; for
        // example, while the text reads "59s后重试" it stays disabled.
        if (pass && btnVCode.Text.ToString() == "获取验证码")
            btnVCode.IsEnabled = true;
        else
            btnVCode.IsEnabled = false;

        UpdateLoginButton();
    }

    private void txtCode_TextChanged(object sender, TextChangedEventArgs e)
    {
        ClearVisibility(txtCode, true);
        UpdateLoginButton();
    }

    private bool IsPhoneChanged()
    {
        // The entered text is compared with V.User.phoneNumber, which is updated after a
        // successful bind.
        return txtPhone.Text != V.User.phoneNumber;
    }

    private bool IsPhoneComplete()
    {
        return txtPhone.Text.IsPhone();
    }

    private bool CheckCode()
    {
        var pattern = new Regex("^" + @"\d{6}" + "$");
        return pattern.IsMatch(txtCode.Text);
    }

    private void UpdateLoginButton()
    {
        // When all three checks pass, both error labels and borders are reset, so a stale server
        // error disappears once the input becomes valid.
        if (IsPhoneComplete() && IsPhoneChanged() && CheckCode())
        {
            xError1.Visibility = Visibility.Collapsed;
            xError2.Visibility = Visibility.Collapsed;
            txtPhone.BorderBrush = "#DCDCDC".Brush();
            txtCode.BorderBrush = "#DCDCDC".Brush();
            btnBind.IsEnabled = true;
        }
        else
        {
            btnBind.IsEnabled = false;
        }
    }

    private async void btnBind_Click(object sender, RoutedEventArgs e)
    {
        txtCode.BorderBrush = "#DCDCDC".Brush();
        ApiResult result;
        // Visitor logins post to UpdateUserPhone; every other login method posts the same request
        // to VCodePhoneCheck. Both paths then go through the same UserNotify step.
        if (V.LoginMethod == LoginMethod.Visitor)
            result = await Http.PostAsync<ApiResult>(ApiUri.UpdateUserPhone,
                new PhoneCodeRequest("modify_phone", txtPhone.Text, txtCode.Text).Json(),
                V.AuthorizationHeader);
        else
            result = await Http.PostAsync<ApiResult>(ApiUri.VCodePhoneCheck,
                new PhoneCodeRequest("modify_phone", txtPhone.Text, txtCode.Text).Json(),
                V.AuthorizationHeader);

        if (!result.IsSuccess)
        {
            xError2.Visibility = Visibility.Visible;
            xError2.Content = result.msg;
            txtCode.BorderBrush = "#F04646".Brush();
            return;
        }

        result = (await Http.PostAsync(ApiUri.UserNotify,
            new UserFieldRequest(txtPhone.Text, "phone").Json(), V.AuthorizationHeader)).Json<ApiResult>();

        if (result?.IsSuccess != true)
        {
            xError2.Visibility = Visibility.Visible;
            xError2.Content = result?.msg;
            txtCode.BorderBrush = "#F04646".Brush();
            return;
        }

        // The local number changes only after both requests succeed. After that, IsPhoneChanged
        // compares against the new number.
        V.User.phoneNumber = txtPhone.Text;
        V.MainWindow.VM.MyInformation();
        PWindow.DialogResult = true;
        PWindow?.Close();
        if (V.LoginMethod == LoginMethod.Visitor)
            VToastBox.Show(V.MainWindow, new BitmapImage(
                        new Uri("pack://application:,,,/Resource/Images/PhoneToastSuccess.png")), 244,
                    60);
    }

    private void Image_MouseLeftButtonDown_2(object sender, MouseButtonEventArgs e)
    {
        // The clear icon's Tag holds its TextBox. Setting Text to empty raises that box's
        // TextChanged event, so validation reruns.
        var img = (Image)sender;
        if (img.Tag is TextBox textBox) textBox.Text = "";
    }

    /// <summary>
    /// Shows a box's clear icon only when Vis is true and the box has text; otherwise the icon is
    /// Hidden, which keeps its layout space. sender.Tag must be an Image or the cast throws. A
    /// control that is not a TextBox counts as length zero, so its icon is always hidden.
    /// </summary>
    private void ClearVisibility(Control sender, bool Vis)
    {
        var length = 0;
        if (sender is TextBox textBox)
            length = textBox.Text.Length;
        var img = (Image)sender.Tag;
        if (length > 0 & Vis)
            img.Visibility = Visibility.Visible;
        else
            img.Visibility = Visibility.Hidden;
    }

    private void btnCancel_Click(object sender, RoutedEventArgs e)
    {
        // False tells the code that opened the window that no new number was bound.
        PWindow.DialogResult = false;
        PWindow?.Close();
    }

    private void txtPhone_GotFocus(object sender, RoutedEventArgs e)
    {
        // The focus handlers show the clear icon while the box has focus and text, and hide it on
        // blur.
        ClearVisibility(txtPhone, true);
    }

    private void txtPhone_LostFocus(object sender, RoutedEventArgs e)
    {
        ClearVisibility(txtPhone, false);
    }

    private void txtCode_GotFocus(object sender, RoutedEventArgs e)
    {
        ClearVisibility(txtCode, true);
    }

    private void txtCode_LostFocus(object sender, RoutedEventArgs e)
    {
        ClearVisibility(txtCode, false);
    }
}
