using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace NationalInstruments.InstrumentStudio.ApplicationLauncher.Tests
{
    // Runs the built launcher under Mono, with a registry of its own in a temporary folder.
    public class AppTests : IDisposable
    {
        /// <summary>
        /// A random folder name, so each test class instance gets a fresh root.
        /// </summary>
        readonly string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        /// <summary>
        /// Removes the registry and every installed copy.
        /// </summary>
        public void Dispose() => Directory.Delete(root, true);

        string[] Run(string fileName, string arguments)
        {
            var startInfo = new ProcessStartInfo(fileName, arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            // Mono stores its registry under this path, so registrations never carry over between
            // tests.
            startInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(root, "registry");
            using (var p = Process.Start(startInfo))
            {
                // The started program inherits the launcher's output, so this waits for it too
                return p.StandardOutput.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        string[] Launch(string arguments = "") => Run("mono", $"ApplicationLauncher.exe {arguments}");

        // Registers a folder of its own under the key and puts the stand-in there as fileName
        string Install(string key, string valueName, string fileName = "InstrumentStudio.exe", bool withExe = true)
        {
            // Turns the key into one folder name, e.g. "InstrumentStudio 2023 CurrentVersion".
            var folder = Directory.CreateDirectory(Path.Combine(root, key.Replace(@"\", " "))).FullName;
            if (withExe)
            {
                File.Copy("InstrumentStudio.exe", Path.Combine(folder, fileName));
            }
            Run("sh", $@"register 'SOFTWARE\National Instruments\{key}' {valueName} '{folder}'");
            return Path.Combine(folder, fileName);
        }

        [Fact]
        public void StartsNewestInstrumentStudioWithFgenPanel()
        {
            Install(@"InstrumentStudio 2021\CurrentVersion", "Path");
            var newest = Install(@"InstrumentStudio 2023\CurrentVersion", "Path");

            // The 2023 copy wins over 2021, and an empty command line adds the default Fgen panel.
            Assert.Equal(new[] { newest, "/instrument", "NationalInstruments.InstrumentFramework.Fgen" }, Launch());
        }

        [Fact]
        public void HandsArgumentsToInstrumentStudio()
        {
            var instrumentStudio = Install(@"InstrumentStudio 2023\CurrentVersion", "Path");

            // The quotes keep "My Fgen" as a single argument.
            Assert.Equal(new[] { instrumentStudio, "/instrument", "My Fgen" }, Launch("/instrument \"My Fgen\""));
        }

        [Fact]
        public void StartsLegacyPanelWhenInstrumentStudioExeIsMissing()
        {
            // Registered without the exe, which makes the launcher fall back to the legacy panel.
            Install(@"InstrumentStudio 2023\CurrentVersion", "Path", withExe: false);
            var legacy = Install(@"DRATEMEX\SFP", "LegacyPath", "ApplicationLauncher.exe");

            Assert.Equal(new[] { legacy, "My Fgen" }, Launch("\"My Fgen\""));
        }

        [Fact]
        public void PrintsErrorWhenNothingIsRegistered()
        {
            // This is the .NET error text for starting a process with no file name.
            Assert.Equal(new[] { "Cannot start process because a file name has not been provided." }, Launch());
        }
    }
}
