/*
 * Internal type with no data, only a parameterless constructor.
 */
namespace DALLALIN.RMS.UpgradeClient.Models
{
    internal class AutoUpgradeBillLogInfo
    {
        public AutoUpgradeBillLogInfo()
        {
        }
    }
}
