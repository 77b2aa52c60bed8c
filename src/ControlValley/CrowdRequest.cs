namespace ControlValley
{
    /// <summary>
    /// One effect request from the service. Quantity and duration are 0 when the request has
    /// none; duration is in milliseconds.
    /// </summary>
    public class CrowdRequest
    {
        public int id;
        public string code;
        public int quantity;
        public int duration;

        public int GetReqID()
        {
            return id;
        }

        public string GetReqCode()
        {
            return code;
        }
    }
}
