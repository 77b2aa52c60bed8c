using System.Net.Sockets;

namespace ControlValley
{
    /// <summary>
    /// The answer to one request, or a later report on a timed effect. timeRemaining is in
    /// milliseconds.
    /// </summary>
    public class CrowdResponse
    {
        /// <summary>
        /// Each status goes out as this number, so changing a value here changes what the other end
        /// reads.
        /// </summary>
        public enum Status
        {
            STATUS_SUCCESS = 0,
            STATUS_FAILURE = 1,
            STATUS_RETRY = 3,
            STATUS_PAUSED = 6,
            STATUS_RESUMED = 7,
            STATUS_COMPLETED = 8
        }

        private int id;
        private Status status;
        private string message;
        private int timeRemaining;

        /// <summary>
        /// A reply without a timed part reports 0 milliseconds left.
        /// </summary>
        public CrowdResponse(int id, Status status, string message) : this(id, status, message, 0)
        {
        }

        public CrowdResponse(int id, Status status, string message, int timeRemaining)
        {
            this.id = id;
            this.status = status;
            this.message = message;
            this.timeRemaining = timeRemaining;
        }

        public void Send(Socket socket)
        {
            // Status is sent as its number, never its name, and type is always 0 in these
            // messages.
            ControlClient.Send(socket, new { id, status = (int)status, message, timeRemaining, type = 0 });
        }
    }
}
