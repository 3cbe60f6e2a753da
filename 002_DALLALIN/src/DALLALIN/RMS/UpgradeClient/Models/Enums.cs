/*
 * Groups three status enumerations as nested types, so callers write Enums.UpgradeBillStatus and
 * so on. Members are declared out of numeric order, so each code comes from its explicit value,
 * not its position.
 */
namespace DALLALIN.RMS.UpgradeClient.Models
{
    public class Enums
    {
        public enum OfflineUpgradeStatus
        {
            Cancel = 100,
            /// <summary>
            /// 0x65 is 101, one above Cancel.
            /// </summary>
            Retry = 0x65,
            Status1 = 1,
            Status2 = 2,
            Status3 = 3,
            Status4 = 4,
            Status5 = 5,
            Status6 = 6
        }

        public enum ServiceUpgradeStatus
        {
            Error = 2,
            RollBacked = 5,
            RollBacking = 4,
            Success = 3,
            Upgrading = 1,
            Waiting = 0
        }

        public enum UpgradeBillStatus
        {
            Audited = 2,
            Completed = 4,
            Failed = 5,
            NewBill = 1,
            Upgrading = 3
        }
    }
}
