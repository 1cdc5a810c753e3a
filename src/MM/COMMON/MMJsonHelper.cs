using Newtonsoft.Json;

namespace MM.COMMON
{
    /// <summary>
    /// A reply: mmStatus 0 is success, anything else a failure told by mmMessage.
    /// </summary>
    public class MM_MESSAGE
    {
        public int mmStatus;
        public string mmMessage;
    }

    public static class MMJsonHelper
    {
        public static string WebResponse(int status, string message)
        {
            return JsonConvert.SerializeObject(new MM_MESSAGE { mmStatus = status, mmMessage = message });
        }

        public static MM_MESSAGE WebResponse(string json)
        {
            return JsonConvert.DeserializeObject<MM_MESSAGE>(json);
        }
    }
}
