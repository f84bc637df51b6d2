/*
 * Supplies test doubles for the configuration and logging plugins. TestConfiguration builds on
 * ConfigurationBase with an MvxFileStore and a folder chosen per test. It can overwrite the two
 * server URL settings once the base constructor has run, and it reports no default photo search
 * paths. TestLogger drops debug, info and warning messages and gathers error and fatal messages
 * into one list that a test can inspect.
 */
using System;
using System.Collections.Generic;
using Cirrious.MvvmCross.Plugins.File;
using Zalmeto.Core.Plugins.Configuration;
using Zalmeto.Core.Plugins.Logging;

namespace Zalmeto.Tests
{
    // Settings in a test's own folder, first copied from the shipped Configuration.xml.
    internal class TestConfiguration : ConfigurationBase
    {
        public TestConfiguration(string appData, string shipped)
            : base(new MvxFileStore(), appData, shipped)
        {
        }

        // Points ZalmetoServer and ZeusServer at a server stand-in.
        public TestConfiguration(string appData, string zalmetoUrl, string zeusUrl)
            : this(appData, AppDomain.CurrentDomain.BaseDirectory)
        {
            // The chained constructor has already run, so these updates apply to the settings it
            // set up from the test binaries' folder.
            UpdateConfigurationValue("ZalmetoServer", zalmetoUrl);
            UpdateConfigurationValue("ZeusServer", zeusUrl);
        }

        public override ICollection<string> DefaultPhotoSearchPaths
        {
            // Returns a fresh empty list on each read, so anything a caller adds to it is not
            // kept.
            get { return new List<string>(); }
        }
    }

    // Keeps the errors, so a test can say none was logged.
    internal class TestLogger : ILogger
    {
        /// <summary>
        /// Filled only through the Error and Fatal overloads.
        /// </summary>
        public readonly List<string> Errors = new List<string>();

        public void Debug(string message, params object[] args) { }
        public void Debug(string message) { }
        public void Info(string message, params object[] args) { }
        public void Info(string message) { }
        public void Warn(string message, params object[] args) { }
        public void Warn(string message) { }
        /// <summary>
        /// Formats first and then funnels into the single-argument Error, so both overloads share
        /// one lock. string.Format throws on a null format or a placeholder with no matching
        /// argument.
        /// </summary>
        public void Error(string message, params object[] args) { Error(string.Format(message, args)); }
        /// <summary>
        /// Locking on the list itself keeps concurrent callers from interleaving List.Add calls.
        /// </summary>
        public void Error(string message) { lock (Errors) Errors.Add(message); }
        /// <summary>
        /// Fatal messages land in Errors just as errors do, so the two levels can't be told apart
        /// afterwards.
        /// </summary>
        public void Fatal(string message, params object[] args) { Error(message, args); }
        public void Fatal(string message) { Error(message); }
        /// <summary>
        /// Only the error and fatal levels report as enabled, matching the levels that are
        /// recorded.
        /// </summary>
        public bool IsDebugEnabled() { return false; }
        public bool IsInfoEnabled() { return false; }
        public bool IsWarnEnabled() { return false; }
        public bool IsErrorEnabled() { return true; }
        public bool IsFatalEnabled() { return true; }
    }
}
