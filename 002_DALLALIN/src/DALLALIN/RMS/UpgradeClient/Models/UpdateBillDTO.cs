/*
 * Flat transfer object for a bill's update state. Its three status fields are plain ints rather
 * than the enums in Enums, so any int fits and callers must cast.
 */
using DALLALIN.RMS.UpgradeClient.Models;

namespace DALLALIN.RMS.UpgradeClient.Models
{
    public class UpdateBillDTO
    {
       public int BillId { get; set; }
        public string MainVersion { get; set; }
        public string SubVersion { get; set; }
        public string SourceMainVersion { get; set; }
        public int OfflineUpgradeStatus { get; set; }
        public int BillStatus { get; set; }
        public int ServiceUpdateStatus { get; set; }
        public string UpgradePackerMd5 { get; set; }
        public string UpgradeDesc { get; set; }
        public string PackerAddr { get; set; }
        public string ServiceMsg { get; set; }
    }
}
