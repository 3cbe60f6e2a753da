/*
 * Holds a status, payload and flags for a response. Converting it implicitly to string serializes
 * data through CommonUtil.SerializeObject, or gives an empty string when data is null.
 */
namespace DALLALIN.RMS.UpgradeClient.Models
{
    public class ActionResult
    {
        public int status { get; set; }
        public object data { get; set; }
        public bool isCompress { get; set; }
        public int statecode { get; set; }

        private string GetDataString()
        {
            if (data == null)
            {
                return string.Empty;
            }
            return CommonUtil.SerializeObject(data);
        }

        public static implicit operator string(ActionResult result)
        {
            return result.GetDataString();
        }
    }
}
