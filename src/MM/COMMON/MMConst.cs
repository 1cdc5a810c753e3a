namespace MM.COMMON
{
    public static class MMConst
    {
        public enum MM_OEM_ID
        {
            MM_OEM_GENERIC = 0,
        }
    }

    /// <summary>
    /// What a licence request is made for.
    /// </summary>
    public class APPLIANCE_ACTIVATE
    {
        public MMConst.MM_OEM_ID OEM;
        public string Product;
        public string Email;
        public int Count;
    }
}
