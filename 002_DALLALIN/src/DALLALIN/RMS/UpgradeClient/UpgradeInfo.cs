/*
 * Plain data holder for an update directory, source and destination paths, and an integer index.
 */
namespace DALLALIN.RMS.UpgradeClient
{
    public class UpgradeInfo
    {
        public string UpdateFileDir { get; set; }
        public string Source { get; set; }
        public string Destination { get; set; }
        public int UpdateIndex { get; set; }
    }
}
