/*
 * Lists how a software profile is run: direct or launcher executable, symbolic link, or web link.
 */
namespace Intel.AntiTheft.DiscoveryApp
{
    public enum ISVATSoftwareProfileExecutionType
    {
        Undefined = 0,
        DirectExe = 1,
        LauncherExe = 2,
        SymbolicLink = 3,
        WebLink = 4,
        WebLinkLocalVerify = 5,
    }
}
