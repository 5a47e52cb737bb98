/*
 * Holds a shared constant naming the local machine host.
 */
namespace Obnofen.SoftwareLicenseUtility
{
    public class Consts
    {
        public const string LocalHost = "localhost";
    }
}
