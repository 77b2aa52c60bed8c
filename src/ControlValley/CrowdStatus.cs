using System.Net.Sockets;

namespace ControlValley
{
    /// <summary>
    /// Tells the service whether an effect can be asked for now. STATUS_TIMED is the answer that
    /// a timed effect gives when it begins, sent as a CrowdResponse.Status.
    /// </summary>
    public class CrowdStatus
    {
        public enum Status
        {
            STATUS_TIMED = 5,
            STATUS_AVAIL = 0x80,
            STATUS_UNAVAIL = 0x81
        }

        public string code;

        private int id;
        private Status status;
        private string message;

        public CrowdStatus(int id, string code, Status status, string message)
        {
            this.id = id;
            this.code = code;
            this.status = status;
            this.message = message;
        }

        public void Send(Socket socket)
        {
            ControlClient.Send(socket, new { id, code, status = (int)status, message, type = 1 });
        }
    }
}
