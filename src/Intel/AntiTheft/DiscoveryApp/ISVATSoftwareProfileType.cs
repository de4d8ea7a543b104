/*
 * Marks a software profile as installer or manager, with zero meaning undefined.
 */
namespace Intel.AntiTheft.DiscoveryApp
{
    public enum ISVATSoftwareProfileType
    {
        Undefined = 0,
        Installer = 1,
        Manager = 2,
    }
}
