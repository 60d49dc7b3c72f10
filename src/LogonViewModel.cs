/*
 * Backs the sign-in screen. Email and Password are bound input. CommandLogon raises the loading
 * indicator and passes both values to AccountLogin.Login with UserLoginCallback, and CommandQuit
 * shuts the application down. The callback moves onto the UI thread, hides the indicator and, on
 * any failure, maps the result to a localized message shown in a dialog; success shows nothing
 * here. The register and reset-password addresses are read once, from Localizations.General, in
 * the constructor.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using App.Views;
using Microsoft.Expression.Interactivity.Core;

#pragma warning disable

public sealed class LogonViewModel : DependencyObject, INotifyPropertyChanged
{
    private string _email;

    private bool _isLoadingVisible;

    private string _password;

    private Visibility _loadingVisibility = Visibility.Collapsed;

    public LogonViewModel()
    {
        this.UrlRegister = Localizations.General.UrlRegister;
        this.UrlResetPassword = Localizations.General.UrlResetPassword;
        this.CommandQuit = new ActionCommand(() => Application.Current.Shutdown());
        this.CommandLogon = new RelayCommand(
            () =>
            {
                // The indicator goes up before Login is called; only UserLoginCallback brings it
                // down again.
                this.IsLoadingVisible = true;

                // Both values are read through their getters, so a null field arrives as an empty
                // string.
                AccountLogin.Login(this.Email, this.Password, this.UserLoginCallback);
            });
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public ICommand CommandLogon { get; private set; }

    public ICommand CommandQuit { get; private set; }

    public string Email
    {
        get
        {
            // The getter turns null into an empty string, but the setter compares against the raw
            // field. Assigning "" while the field is null therefore still raises Email, even
            // though the getter's value does not change.
            return this._email ?? string.Empty;
        }

        set
        {
            if (value == this._email)
            {
                return;
            }

            this._email = value;
            this.OnPropertyChanged("Email");
        }
    }

    public bool IsLoadingVisible
    {
        get { return this._isLoadingVisible; }
        // There is no change check and no notification for this property itself. Each assignment
        // recomputes LoadingVisibility, and only a change there reaches listeners.
        set
        {
            this._isLoadingVisible = value;
            this.LoadingVisibility = value ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    public Visibility LoadingVisibility
    {
        get { return this._loadingVisibility; }
        // The setter is private, so IsLoadingVisible is the only way this value changes.
        private set
        {
            if (value == this._loadingVisibility)
            {
                return;
            }

            this._loadingVisibility = value;
            this.OnPropertyChanged("LoadingVisibility");
        }
    }

    public string Password
    {
        get
        {
            // Follows the same null-to-empty rule as Email, with the same mismatch against the raw
            // field in the setter.
            return this._password ?? string.Empty;
        }

        set
        {
            if (value == this._password)
            {
                return;
            }

            this._password = value;
            this.OnPropertyChanged("Password");
        }
    }

    public string UrlRegister { get; private set; }

    public string UrlResetPassword { get; private set; }

    protected void OnPropertyChanged(string propertyName)
    {
        var handler = this.PropertyChanged;
        if (handler == null)
        {
            return;
        }

        handler(this, new PropertyChangedEventArgs(propertyName));
    }

    private void UserLoginCallback(AccountLogin.LogonResult result)
    {
        // The handling runs through the dispatcher on the UI thread, because it sets a bound
        // property and opens a dialog.
        AppServices.GetDispatcher().InvokeOnUiThread(() =>
                                   {
                                       // The indicator is hidden first, so it clears for every
                                       // result, including success and an unlisted value.
                                       this.IsLoadingVisible = false;

                                       string message;
                                       switch (result)
                                       {
                                           // Success returns before the dialog call, so no message
                                           // is shown for it.
                                           case AccountLogin.LogonResult.Success:
                                               return;

                                           case AccountLogin.LogonResult.ErrorWrongCredentials:
                                               message = LocalizedStrings.LocalizedText67();
                                               break;

                                           case AccountLogin.LogonResult.ErrorConnectingToBackend:
                                               message = LocalizedStrings.LocalizedText62();
                                               break;

                                           case AccountLogin.LogonResult.ErrorServerUnavailable:
                                               message = LocalizedStrings.LocalizedText66();
                                               break;

                                           case AccountLogin.LogonResult.ErrorTooManyErrors:
                                               message = LocalizedStrings.LocalizedText63();
                                               break;

                                           case AccountLogin.LogonResult.ErrorAccountNotActivated:
                                               message = LocalizedStrings.LocalizedText61();
                                               break;

                                           case AccountLogin.LogonResult.ErrorAccountBlocked:
                                               message = LocalizedStrings.LocalizedText60();
                                               break;

                                           case AccountLogin.LogonResult.ErrorOther:
                                               message = LocalizedStrings.LocalizedText64();
                                               break;

                                           // Any result outside the listed cases throws
                                           // ArgumentOutOfRangeException after the indicator is
                                           // already hidden, and no dialog is shown.
                                           default:
                                               throw new ArgumentOutOfRangeException("result");
                                       }

                                       // Every failure shares one title and the close button "LoginError";
                                       // only the message text differs.
                                       AppServices.GetDialogs().ShowMessage(
                                                          LocalizedStrings.LocalizedText65(),
                                                          message,
                                                          null,
                                                          "LoginError",
                                                          false);
                                   });
    }
}
