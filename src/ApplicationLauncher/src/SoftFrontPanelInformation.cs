/*
 * Constants for the default instrument argument's assembly name and the legacy-path registry key.
 */
namespace NationalInstruments.InstrumentStudio.ApplicationLauncher.Internal
{
    static class SoftFrontPanelInformation
    {
        public const string AssemblyName = "NationalInstruments.InstrumentFramework.Fgen";
        public const string SfpRegistryKey = @"SOFTWARE\National Instruments\DRATEMEX\SFP";
    }
}
