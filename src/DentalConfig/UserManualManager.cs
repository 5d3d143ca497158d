namespace DentalConfig
{
    /// <summary>
    /// Where the offline user manual lives.
    /// </summary>
    public class UserManualManager
    {
        public string AppDir { get; private set; }
        public string UserManualName { get; private set; }

        public UserManualManager(string appDir, string userManualName)
        {
            AppDir = appDir;
            UserManualName = userManualName;
        }
    }
}
