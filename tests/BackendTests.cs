using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using connect_kiosk.Backend;
using Xunit;

namespace connect_kiosk.Tests
{
    public class BackendTests : KioskTest
    {
        [Fact]
        public async Task SignInAcceptsRefusesAndFailsApart()
        {
            Assert.Equal("Enter your username.", AuthService.ValidateInput("  ", Password));
            Assert.Equal("Enter your password.", AuthService.ValidateInput("Test.Kiosk", ""));
            Assert.Null(AuthService.ValidateInput("Test.Kiosk", Password));

            AuthResult accepted = await AuthService.SignInAsync("TEST.KIOSK", Password, CancellationToken.None);
            Assert.True(accepted.Success);
            Assert.Equal("Test.Kiosk", accepted.Username);
            Assert.Equal("Test Site", accepted.SiteLocation);
            Assert.Equal("/Dashboard.aspx", accepted.DashboardPath);

            AuthResult wrong = await AuthService.SignInAsync("Test.Kiosk", "wrong-password", CancellationToken.None);
            Assert.True(!wrong.Success && wrong.CredentialsRejected);

            AuthResult unlicensed = await AuthService.SignInAsync("Test.Unlicensed", Password, CancellationToken.None);
            Assert.True(!unlicensed.Success && unlicensed.CredentialsRejected);
            Assert.Contains("licensed", unlicensed.Message);

            // Not reaching the server is not a refusal, so an automatic open keeps trying.
            SecureConfig.WriteVault(UnreachableDb);
            AuthResult unreachable = await AuthService.SignInAsync("Test.Kiosk", Password, CancellationToken.None);
            Assert.True(!unreachable.Success && !unreachable.CredentialsRejected);

            SecureConfig.ClearVault();
            AuthResult unconfigured = await AuthService.SignInAsync("Test.Kiosk", Password, CancellationToken.None);
            Assert.True(!unconfigured.Success && !unconfigured.CredentialsRejected);
        }

        [Fact]
        public async Task ConnectionCheckReportsItsState()
        {
            LinkStatus online = await Connectivity.CheckAsync(CancellationToken.None);
            Assert.True(online.CanSignIn);

            SecureConfig.ClearVault();
            LinkStatus unconfigured = await Connectivity.CheckAsync(CancellationToken.None);
            Assert.Equal(ServerLinkState.NoInternet, unconfigured.State);
            Assert.False(unconfigured.CanSignIn);
            Assert.Contains("no PRINOVIO Connect server set up", unconfigured.Message);

            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => Connectivity.CheckAsync(new CancellationToken(true)));
        }

        [Fact]
        public void UnlockVerifierMatchesOnlyItsPassword()
        {
            string verifier = PasswordSecurity.Hash(Password);
            Assert.NotEqual(verifier, PasswordSecurity.Hash(Password));
            Assert.DoesNotContain(Password, verifier);

            Assert.True(PasswordSecurity.Matches(Password, verifier));
            Assert.False(PasswordSecurity.Matches("Right-password", verifier));
            Assert.False(PasswordSecurity.Matches("", verifier));
            Assert.False(PasswordSecurity.Matches(Password, null));
            Assert.False(PasswordSecurity.Matches(Password, "20000$not base64$!"));
        }

        [Fact]
        public void SettingsAndSavedLoginSurviveARestartAndFallBackWhenUnreadable()
        {
            LocalSettings defaults = LocalSettings.Load();
            Assert.Equal(45, defaults.DashboardSeconds);
            Assert.Equal(8, defaults.SignageImageSeconds);
            Assert.True(defaults.LockKioskExit && defaults.PreventSleep && defaults.SignageMuted);

            defaults.GraphSeconds = 33;
            defaults.SignageFit = "contain";
            defaults.Save();
            Assert.Equal(33, LocalSettings.Load().GraphSeconds);
            Assert.Equal("contain", LocalSettings.Load().SignageFit);

            File.WriteAllText(Path.Combine(AppInfo.DataDirectory, "settings.json"), "{ not json");
            Assert.Equal(20, LocalSettings.Load().GraphSeconds);

            string username, password;
            SavedLogin.Save("Test.Kiosk", Password);
            Assert.True(SavedLogin.TryLoad(out username, out password));
            Assert.Equal("Test.Kiosk", username);
            Assert.Equal(Password, password);
            Assert.DoesNotContain("Test.Kiosk", File.ReadAllText(Path.Combine(AppInfo.DataDirectory, "signin.bin")));

            File.WriteAllText(Path.Combine(AppInfo.DataDirectory, "signin.bin"), "tampered");
            Assert.False(SavedLogin.TryLoad(out username, out password));
            SavedLogin.Clear();
            Assert.False(SavedLogin.TryLoad(out username, out password));
        }

        [Fact]
        public void LogKeepsTheErrorAndNeverThrows()
        {
            Log.Write("Unhandled error", new InvalidOperationException("boom"));
            string logged = File.ReadAllText(Log.Path);
            Assert.Contains("Unhandled error", logged);
            Assert.Contains("InvalidOperationException: boom", logged);

            File.Delete(Log.Path);
            Directory.CreateDirectory(Log.Path);
            Log.Write("Nowhere to go");
        }

        [Fact]
        public void DashboardPathOpensOnTheConfiguredSite()
        {
            Assert.Equal("https://connect.prinovio.example/Dashboard.aspx", DashboardRouter.ToAbsolute("/Dashboard.aspx"));
            Assert.Equal("https://connect.prinovio.example/Sites/Flow.aspx?id=7", DashboardRouter.ToAbsolute("Sites/Flow.aspx?id=7"));
        }
    }
}
