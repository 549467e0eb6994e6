using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using connect_kiosk.Backend;
using Xunit;

namespace connect_kiosk.Tests
{
    public class CommandLineTests : KioskTest
    {
        private static string RunTool(params string[] args)
        {
            string exe = typeof(AppInfo).Assembly.Location;
            var start = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (Process tool = Process.Start(start))
            {
                string output = tool.StandardOutput.ReadToEnd();
                tool.WaitForExit();
                Assert.Equal(0, tool.ExitCode);
                return output.Trim();
            }
        }

        /// <summary>What Vantage reads with Vantage.Db set to value in its App.config.</summary>
        private string ReadWithConfig(string value)
        {
            string config = Path.Combine(DataHome, "vantage.config");
            Directory.CreateDirectory(DataHome);
            File.WriteAllText(config, "<configuration><appSettings><add key=\"Vantage.Db\" value=\"" + value + "\" /></appSettings></configuration>");

            AppDomain domain = AppDomain.CreateDomain("config", null,
                new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            try
            {
                domain.DoCallBack(ReadInDomain);
                return (string)domain.GetData("read");
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        private static void ReadInDomain()
        {
            AppDomain.CurrentDomain.SetData("read", SecureConfig.ReadConnectionString());
        }

        [Fact]
        public void ProtectSetVaultAndClearVaultStoreTheConnectionString()
        {
            string printed = RunTool("--protect", TestDb);
            Assert.StartsWith("Add this to App.config", printed);
            string value = printed.Split('\n').Last().Trim();
            Assert.DoesNotContain("vantage_test", value);

            Assert.Equal("Stored for this machine only. It takes precedence over the value in App.config.",
                RunTool("--set-vault", UnreachableDb));
            Assert.Equal(UnreachableDb, ReadWithConfig(value));

            Assert.Equal("Machine credential store cleared.", RunTool("--clear-vault"));
            Assert.Equal(TestDb, ReadWithConfig(value));

            // Nothing readable anywhere: no connection string at all.
            Assert.Null(ReadWithConfig("not a value that protect made"));
            Assert.Null(ReadWithConfig(""));
        }

        [Fact]
        public void ToolsWithoutTheirValueSayHowToUseThem()
        {
            Assert.Equal("Usage: --set-vault \"<connection string>\"", RunTool("--set-vault"));
            Assert.Equal(TestDb, SecureConfig.ReadConnectionString());
        }
    }
}
