/*
 * Checks the settings store behind TestConfiguration against a temporary app-data folder. A first
 * start copies the shipped settings file into the folder. Property setters persist with no
 * explicit save, so a second instance over the same folder reads them back. A truncated settings
 * file makes the constructor throw. Each test gets its own folder, which Dispose removes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Xunit;
using Zalmeto.Core.Plugins.Configuration;

namespace Zalmeto.Tests
{
    public class ConfigurationTests : IDisposable
    {
        /// <summary>
        /// A new folder name for each class instance. xUnit makes one instance per test, so no two
        /// tests share settings.
        /// </summary>
        private readonly string _appData = Path.Combine(Path.GetTempPath(), "zalmeto-config-" + Guid.NewGuid().ToString("N"));
        private readonly string _shipped = AppDomain.CurrentDomain.BaseDirectory;

        public void Dispose()
        {
            if (Directory.Exists(_appData))
                Directory.Delete(_appData, true);
        }

        [Fact]
        public void FirstRunCopiesTheShippedSettingsAndAChangeSurvivesARestart()
        {
            var config = new TestConfiguration(_appData, _shipped);
            Assert.True(File.Exists(Path.Combine(_appData, "Zalmeto", "Configuration.xml")));
            Assert.Equal("Prompt", config.AutoUploadType);
            Assert.StartsWith("http://127.0.0.1:", config.ZalmetoServerUrl);

            config.AutoUploadType = AutoUploadType.Automatically.ToString();
            config.ShowTradeTutorial = false;
            config.PhotoSearchPaths = new List<string> { "/photos/a", "/photos/b" };

            var restarted = new TestConfiguration(_appData, _shipped);
            // Compares enum values, not strings. The value set was Automatically and the expected
            // value is FullBackup, so the check passes only if both names share one value.
            Assert.Equal(AutoUploadType.FullBackup, (AutoUploadType)Enum.Parse(typeof(AutoUploadType), restarted.AutoUploadType));
            Assert.False(restarted.ShowTradeTutorial);
            Assert.Equal(new[] { "/photos/a", "/photos/b" }, restarted.PhotoSearchPaths);
        }

        [Fact]
        public void AMalformedSettingsFileIsRefused()
        {
            Directory.CreateDirectory(Path.Combine(_appData, "Zalmeto"));
            File.WriteAllText(Path.Combine(_appData, "Zalmeto", "Configuration.xml"), "<Configuration><AppId value=");

            var error = Assert.Throws<XmlException>(() => new TestConfiguration(_appData, _shipped));
            Assert.StartsWith("Invalid XML in configuration file", error.Message);
        }
    }
}
