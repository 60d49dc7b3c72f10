// Stand-in for the sign-in and licence server and its client library
// (BelnoFen.CBND.Login.Api.ClientMasterApi.ApiInterface). It always refuses: every request is
// answered, on a thread-pool thread, with MasterTokenCheckResult.PasswordIncorrect.
using System;
using System.Threading;
using BelnoFen.Launcher.Core.MasterServer.DTO;

namespace BelnoFen.CBND.Login.Api.ClientMasterApi.ApiInterface
{
    /// <summary>
    /// ExecuteRequest never reads its command or request, and the response it queues leaves
    /// HasErrors at its default, false.
    /// </summary>
    public enum ApiCommands
    {
        GetMasterToken
    }

    public sealed class GetMasterTokenRequest
    {
        public string Username { get; set; }

        public string GameLicense { get; set; }

        public string MasterTokenSerialized { get; set; }
    }

    public sealed class GetMasterTokenResponse
    {
        public GetMasterTokenResponse(GetMasterTokenResult response)
        {
            this.Response = response;
        }

        public bool HasErrors { get; private set; }

        public GetMasterTokenResult Response { get; private set; }
    }

    public sealed class MasterApiService
    {
        public static readonly MasterApiService Instance = new MasterApiService();

        public void ExecuteRequest(
            ApiCommands command,
            GetMasterTokenRequest request,
            Action<GetMasterTokenResponse> callback)
        {
            ThreadPool.QueueUserWorkItem(
                _ => callback(
                    new GetMasterTokenResponse(
                        new GetMasterTokenResult(MasterTokenCheckResult.PasswordIncorrect, null))));
        }
    }
}
