/*
 * Sends one prepared CAN frame on behalf of a DBC signal; the signal supplies only the name used
 * in the finish and fail messages.
 */
using static Selvinex.Common.Localizer;
using Selvinex.Common;
using Selvinex.IO;
using Selvinex.BKS;

namespace Melbevex
{
    public class BksTaskSendSignal : BksTask
    {
        protected override string FinishMessage
            => GetString("Signal '{0}' is sent", "Signal '{0}' ist gesendet", signal.Name);

        protected override string FailMessage
            => GetString("Signal '{0}' is failed!", "Signal '{0}' ist fehlgeschlagen!", signal.Name);

        private readonly DbcSignal signal;
        private readonly CanFrame frame;

        public BksTaskSendSignal(Controls.ModuleItem item, DbcSignal signal, CanFrame frame) : base(item)
        {
            this.signal = signal;
            this.frame = frame;
        }

        /// <summary>
        /// Casts the socket's port to CanPort and sends the frame once, as given, without waiting
        /// for any reply.
        /// </summary>
        protected override void ExecuteTaskWithSocket(BksSocket socket)
        {
            (socket.Port as CanPort).Send(frame);
        }
    }
}
