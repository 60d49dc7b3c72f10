using System.IO;
using System.Runtime.Serialization;
using BelnoFen.Launcher.Core.MasterServer.DTO;
using Xunit;

/// <summary>
/// Sign-in: the sign-in server's refusal comes back as wrong credentials. The sign-in screen
/// (LogonViewModel, a WPF type that does not load under Mono) sends its fields to Login as they
/// are, unset ones as empty strings, so empty fields take the same way. The server's answer goes
/// through the data contract serializer.
/// </summary>
public sealed class SignInTests
{
    public SignInTests()
    {
        TestEnvironment.Init();
    }

    [Theory]
    [InlineData("user@example.org", "secret")]
    [InlineData("", "")]
    public void Login_ReportsTheRefusalAsWrongCredentials(string email, string password)
    {
        AccountLogin.LogonResult? result = null;

        AccountLogin.Login(email, password, r => result = r);

        Assert.True(TestWait.Until(() => result.HasValue));
        Assert.Equal(AccountLogin.LogonResult.ErrorWrongCredentials, result.Value);
    }

    [Fact]
    public void TokenCheckResult_GoesThroughTheDataContractSerializer()
    {
        var serializer = new DataContractSerializer(typeof(GetMasterTokenResult));
        using (var stream = new MemoryStream())
        {
            serializer.WriteObject(stream, new GetMasterTokenResult(MasterTokenCheckResult.GameNotOwn, "token"));
            stream.Position = 0;

            Assert.Equal(MasterTokenCheckResult.GameNotOwn, ((GetMasterTokenResult)serializer.ReadObject(stream)).CheckResult);
        }
    }
}
