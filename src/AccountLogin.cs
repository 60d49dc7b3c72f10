/*
 * Logs in without user input by sending a stored master token and a game license to the master
 * API, then turns the server's check result into a LogonResult for the caller's callback. The
 * request is asynchronous: Login returns at once, and the callback runs later from the response
 * handler. On an Ok check, the renewed token in the response is decoded and saved to the launcher
 * settings on the UI thread before Success is reported. Every other outcome reports an error value
 * and saves no token.
 */
using System;
using BelnoFen.CBND.Login.Api.ClientMasterApi.ApiInterface;
using BelnoFen.Launcher.Core.MasterServer;
using BelnoFen.Launcher.Core.MasterServer.DTO;

public static partial class AccountLogin
{
    /// <summary>
    /// Outcomes handed to the Login callback, mapped in Login from the server's token check result
    /// or from a failed request.
    /// </summary>
    public enum LogonResult
    {
        Success,
        ErrorWrongCredentials,
        ErrorConnectingToBackend,
        ErrorServerUnavailable,
        ErrorTooManyErrors,
        ErrorAccountNotActivated,
        ErrorAccountBlocked,
        ErrorOther
    }

    /// <summary>
    /// masterToken is sent as the serialized token with the fixed username "auto". Every path
    /// through the response handler ends in one call to callback.
    /// </summary>
    public static void Login(
        string masterToken,
        string license,
        Action<LogonResult> callback)
    {
        AppServices.GetLogger().Log("Silently logging in using a stored token", LogLevel.Important);

        MasterApiService.Instance.ExecuteRequest(
            ApiCommands.GetMasterToken,
            new GetMasterTokenRequest
            {
                Username = "auto",
                GameLicense = license,
                MasterTokenSerialized = masterToken
            },
            r =>
            {
                // A failed request stops here, before r.Response is read, and is reported as
                // ErrorConnectingToBackend.
                if (r.HasErrors)
                {
                    callback(LogonResult.ErrorConnectingToBackend);
                    return;
                }

                LogonResult result;
                // A failure while reading the response or decoding the renewed token gives a
                // generic ErrorOther, not an exception through the callback.
                try
                {
                    var response = r.Response;

                    switch (response.CheckResult)
                    {
                        case MasterTokenCheckResult.Ok:
                            // The returned token is decoded before anything is saved, so if
                            // decoding throws, the catch below reports ErrorOther and no token is
                            // stored.
                            var newMasterToken =
                                ExecutableLocator.AntitamperDeserialize(
                                    response.MasterTokenSerialized,
                                    "MASTER_TOKEN_SECRET_KEY_PLACEHOLDER",
                                    "MASTER_TOKEN_PASSWORD_PLACEHOLDER");

                            AppServices.GetLogger().Log(
                                "The stored token has been verified successfully",
                                LogLevel.Important);

                            // The new token is saved on the UI thread, apart from the response
                            // handling.
                            AppServices.GetDispatcher().InvokeOnUiThread(
                                () => LauncherSettingsService.Instance.SetValue(newMasterToken));

                            result = LogonResult.Success;
                            break;

                        case MasterTokenCheckResult.PasswordIncorrect:
                            result = LogonResult.ErrorWrongCredentials;
                            break;

                        case MasterTokenCheckResult.AccountBlocked:
                            result = LogonResult.ErrorAccountBlocked;
                            break;

                        case MasterTokenCheckResult.AccountNotActivated:
                            result = LogonResult.ErrorAccountNotActivated;
                            break;

                        // A missing username selection and a game the account does not own both
                        // become ErrorOther, so the caller cannot tell them apart from other
                        // failures.
                        case MasterTokenCheckResult.UsernameNotSelected:
                            result = LogonResult.ErrorOther;
                            break;

                        case MasterTokenCheckResult.GameNotOwn:
                            result = LogonResult.ErrorOther;
                            break;

                        // Any check result not listed above, including values added on the server
                        // later, maps to a generic ErrorOther.
                        default:
                            result = LogonResult.ErrorOther;
                            break;
                    }
                }
                catch (Exception ex)
                {
                    AppServices.GetLogger().LogException(ex, "Critical error when storing the master token data");
                    result = LogonResult.ErrorOther;
                }

                // This call is outside the try, so an exception thrown by the callback itself is
                // not turned into ErrorOther.
                callback(result);
            });
    }
}
