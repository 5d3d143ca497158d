namespace DentalConfig
{
    /// <summary>
    /// An environment variable that the settings set when it is not set yet.
    /// </summary>
    public class EnvironmentVariableDefault
    {
        public string Key;
        public string Value;
    }
}
