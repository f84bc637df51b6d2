using System;
using System.Threading.Tasks;
using Cirrious.CrossCore;
using Xunit;
using Zalmeto.Core.Models;
using Zalmeto.Core.Plugins.LocalDB;
using Zalmeto.Core.Plugins.ZalmetoServiceCore;
using Zalmeto.UI.ViewModels;

namespace Zalmeto.Tests
{
    // Signing in from the sign-in screen of the started program.
    [Collection("LocalDB")]
    public class AuthenticateTests : IDisposable
    {
        private readonly StartedProgram _program = new StartedProgram();

        public void Dispose()
        {
            _program.Dispose();
        }

        [Fact]
        public async Task SigningInWithEmailSavesTheTokenTheNextStartReadsAndShowsTheMainView()
        {
            Assert.True(Mvx.Resolve<IZalmetoService>().CreateAccount("Ann", "ann@example.com", "secret1").Succeed);
            var screen = Mvx.Resolve<AuthenticateViewModel>();
            screen.Email = "ann@example.com";
            screen.Password = "secret1";

            await screen.SigninCommand.ExecuteAsync(null);

            Assert.Equal("MainViewModel", _program.Shown[_program.Shown.Count - 1].Name);
            var credential = Mvx.Resolve<ILocalDB>().FetchCredentialByType(LoginType.Zalmeto);
            Assert.True(Mvx.Resolve<IZalmetoService>().LoginWithToken(credential.Token).Succeed);
        }
    }
}
