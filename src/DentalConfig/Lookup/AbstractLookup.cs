namespace DentalConfig.Lookup
{
    /// <summary>
    /// Resolves a variable name to its value; null when the name is unknown.
    /// </summary>
    public abstract class AbstractLookup
    {
        public abstract string Lookup(string name);
    }

    /// <summary>
    /// Resolves names against the process environment.
    /// </summary>
    public class EnvironmentLookup : AbstractLookup
    {
        public override string Lookup(string name)
        {
            return System.Environment.GetEnvironmentVariable(name);
        }
    }
}
