namespace DentalConfig.CAM
{
    /// <summary>
    /// A CAM machine plug-in found on disk: display name and assembly file.
    /// </summary>
    public class CAMPluginInfo
    {
        public string Name { get; set; }
        public string FileName { get; set; }
    }

    /// <summary>
    /// A machine reported by a CAMMachineInterface.
    /// </summary>
    public class CAMMachine
    {
    }

    /// <summary>
    /// The interface returned while the setting CAMMachineInterfaceDebugSimulation is set: one simulated machine.
    /// </summary>
    public class CAMMachineInterfaceDebugSimulation : CAMMachineInterface
    {
        public System.Collections.Generic.List<CAMMachine> QueryMachines()
        {
            return new System.Collections.Generic.List<CAMMachine> { new CAMMachine() };
        }

        public string VersionString
        {
            get { return ConfigBase.ApplicationSettings.CAMMachineInterfaceDebugSimulation; }
        }

        public string InterfaceName
        {
            get { return "DebugSimulation"; }
        }

        public void Dispose()
        {
        }
    }
}
