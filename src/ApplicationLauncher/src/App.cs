/*
 * Starts another executable found through the local machine registry and passes it this process's
 * command-line arguments. Main first rebuilds the argument string, then asks
 * TryGetInstrumentStudioPath for the newest registered install. If that install is found and no
 * arguments were given, Main adds the instrument switch naming the assembly from
 * SoftFrontPanelInformation. If no install is found, GetLegacySfpPath builds a path from a legacy
 * folder and this process's own name. The child is started without a shell or window, and a
 * failure to start is only written to the console.
 */
using Microsoft.Win32;
using NationalInstruments.InstrumentStudio.ApplicationLauncher.Internal;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace NationalInstruments.InstrumentStudio.ApplicationLauncher
{
    public static class App
    {
        const string InstrumentStudioExeName = "InstrumentStudio.exe";
        const string InstrumentCommandLineArgument = "/instrument";
        const string LegacyPathKey = "LegacyPath";
        const string NationalInstrumentRegistryKey = @"SOFTWARE\National Instruments";
        /// <summary>
        /// Version subkeys are named with this prefix followed by a version, and the prefix is
        /// stripped to get the version text.
        /// </summary>
        const string InstrumentStudioRegistryKeyPrefix = "InstrumentStudio ";
        const string CurrentVersionKey = "CurrentVersion";
        const string PathKey = "Path";

        [STAThread]
        static void Main()
        {
            // Element 0 is this program's own path, which ConvertCommandLineArray skips.
            var arguments = ConvertCommandLineArray(Environment.GetCommandLineArgs());

            string fileName;
            if (TryGetInstrumentStudioPath(out fileName)) // This means that InstrumentStudio is installed and registered
            {
                if (string.IsNullOrEmpty(arguments))
                {
                    // The default is added only when the caller passed nothing, so caller-supplied
                    // arguments are forwarded unchanged.
                    arguments = $"{InstrumentCommandLineArgument} {SoftFrontPanelInformation.AssemblyName}";
                }
            }
            else
            {
                // InstrumentStudio isn't installed, so the user must have DRATEMEX 18.0 or an earlier version
                // Now look at the registry to see if prior versions exist
                fileName = GetLegacySfpPath();
            }

            // Start new process
            var p = new Process();

            // If both lookups fail, fileName is null or empty, so Start throws and the catch below
            // reports it.
            try
            {
                // CreateNoWindow has an effect only when UseShellExecute is false.
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.FileName = fileName;
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.Arguments = arguments;
                p.Start();
            }
            catch (Exception ex)
            {
                // The launcher does not wait for the child and returns whether or not the start
                // succeeded.
                Console.WriteLine(ex.Message);
            }
        }

        static bool TryGetInstrumentStudioPath(out string instrumentStudioPath)
        {
            instrumentStudioPath = string.Empty;

            try
            {
                using (var nationalInstrumentsKey = Registry.LocalMachine.OpenSubKey(NationalInstrumentRegistryKey))
                {
                    // A missing parent key gives null, and Max over no matching subkeys also gives
                    // null. Max compares the versions as strings, so from "19.0" and "2.0" it
                    // picks "2.0".
                    var maxVersion = nationalInstrumentsKey?.GetSubKeyNames()
                        .Where(subkey => subkey.StartsWith(InstrumentStudioRegistryKeyPrefix, StringComparison.OrdinalIgnoreCase))
                        .Select(subkey => subkey.Substring(InstrumentStudioRegistryKeyPrefix.Length))
                        .Max();

                    if (maxVersion == null)
                    {
                        return false;
                    }

                    var currentVersionPath = Path.Combine(NationalInstrumentRegistryKey,
                        $"{InstrumentStudioRegistryKeyPrefix}{maxVersion}", CurrentVersionKey);

                    using (var subKey = Registry.LocalMachine.OpenSubKey(currentVersionPath))
                    {
                        // A value that is not a string makes the cast throw, which the catch below
                        // turns into false.
                        instrumentStudioPath = (string)subKey?.GetValue(PathKey);

                        if (instrumentStudioPath != null)
                        {
                            instrumentStudioPath = Path.Combine(instrumentStudioPath, InstrumentStudioExeName);
                            // True only if the executable actually exists in the registered
                            // folder.
                            return File.Exists(instrumentStudioPath);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Do nothing - we've already initialized everything
            }

            return false;
        }

        static string GetLegacySfpPath()
        {
            try
            {
                using (var rk = Registry.LocalMachine.OpenSubKey(SoftFrontPanelInformation.SfpRegistryKey))
                {
                    // For the default domain, this is the running executable's file name, so the
                    // same-named file in the legacy folder is launched.
                    var friendlyName = AppDomain.CurrentDomain.FriendlyName;
                    var path = (string)rk?.GetValue(LegacyPathKey);

                    if (path != null)
                    {
                        return Path.Combine(path, friendlyName);
                    }
                }
            }
            catch(Exception)
            {
                // Do nothing - we've already initialized everything 
            }

            // A missing key, a missing value or any exception ends here with null.
            return null;
        }

        static string ConvertCommandLineArray(string[] commandLineArray)
        {
            var parsedArguments = string.Empty;
            for (int i = 1; i < commandLineArray.Length; i++)
            {
                var argument = commandLineArray[i];

                // Only arguments containing spaces are quoted, and embedded quotes are not
                // escaped; e.g. {"app.exe", "/a", "my file"} becomes /a "my file".
                if (argument.Contains(" "))
                {
                    parsedArguments += $"\"{argument}\" ";
                }
                else
                {
                    parsedArguments += $"{argument} ";
                }
            }
            // Trim removes the trailing separator, and with no arguments the result is an empty
            // string.
            return parsedArguments.Trim();
        }
    }
}
