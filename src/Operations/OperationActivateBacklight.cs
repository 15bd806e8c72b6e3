using System;
using IxbeVio.Common;
using System.Threading;
using IxbeVio.Protocols.CalrifenProtocol.Messages;

namespace IxbeVio.Operations
{
    /// <summary>
    /// Start receives the connection on each call, and isRunning and the timer carry over between
    /// requests.
    /// </summary>
    class OperationActivateBacklight : SharedSyncOperationBase
    {
        private const int TIMER_INTERVAL = 60000; // 60 seconds

        private System.Threading.Timer timer;

        private bool isRunning;

        public OperationActivateBacklight(WPMessageBase message)
        {
            this.httpOrigin = message.OriginatesFromHttp;
            this.operationType = OperationTypes.SharedSyncOperation;
            this.isOccupied = false;
            this.isRunning = false;
        }

        public override void Start(WPMessageBase wpMessage, Guid connectionID)
        {
            this.connectionID = connectionID;
            // The power state is set on every request, but the backlight is switched on only when
            // it is not already running.
            PowerManagement.SetPowerStateON();

            if (!isRunning)
            {
                this.isRunning = true;

                PowerManagement.ActivateBacklight();

                if (this.timer == null)
                {
                    // The timer is created once and reused. An infinite due time and period keep
                    // it idle until Change arms it.
                    this.timer = new Timer(new TimerCallback(TimerCallback), null, Timeout.Infinite, Timeout.Infinite);
                }

                
            }

            // Every request re-arms the single 60-second shot. The backlight goes off 60 seconds
            // after the last request, so requests less than a minute apart keep it on.
            this.timer.Change(OperationActivateBacklight.TIMER_INTERVAL, Timeout.Infinite);

            WPMessageBase message = this.creator.CreateActivateBacklightReply();
            message.OriginatesFromHttp = httpOrigin;

            InvokeNewMessageToSend(message, connectionID);
            InvokeOperationComplete(this, this.connectionID);
        }


        /// <summary>
        /// This runs on a thread-pool thread, not the one that called Start.
        /// </summary>
        private void TimerCallback(object obj)
        {
            this.isRunning = false;
            PowerManagement.DeactivateBacklight();
            
        }

        public override void Stop()
        {
        }
    }
}
