/*
 * Lists the FTP encryption levels, from forcing full encryption down to none.
 */
namespace DentalConfig.FTP
{
    public enum FTPEncryptionOptions
    {
        ForceEncryptAll = 0,
        TryEncryptAll = 1,
        ForceEncryptControlConnection = 2,
        NoEncryption = 3
    }
}
