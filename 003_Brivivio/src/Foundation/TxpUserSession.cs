using System;

namespace Brivivio.Foundation
{

    public sealed class TxpUserSession
    {
        public TxpUser TheUser;

        // El tiempo de la última vez que el usuario ingresó algo a la página.
        // Se usa para medir el tiempo de Idle y desconectar por inactividad.
        public DateTime PreLastOperDate;
        public DateTime LastOperDate;

        // El ultimo HeartBeat que recibimos del ASP de la sesión.
        public DateTime PreLastHBDate;
        public DateTime LastHBDate;

        public string SessionID;

        public TxpUserSession(TxpUser aUser)
        {
            TheUser = aUser;
            PreLastOperDate = DateTime.Now;
            LastOperDate = DateTime.Now;
            PreLastHBDate = DateTime.Now;
            LastHBDate = DateTime.Now;
            // Links the user back to this session, replacing any earlier one.
            TheUser.Session = this;
            SessionID = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Measured from the operation before the latest, so the current request's own
        /// SetLastOperDate does not reset idle time to zero.
        /// </summary>
        public double MinutesIdle
        {
            get
            {
                TimeSpan elapsed = DateTime.Now.Subtract(PreLastOperDate);
                return elapsed.TotalMinutes;
            }
        }

        public double SecondsNoHeartBeat
        {
            get
            {
               TimeSpan elapsed = DateTime.Now.Subtract(LastHBDate);
                return elapsed.TotalSeconds;
            }
        }

        public void SetLastOperDate()
        {
            PreLastOperDate = LastOperDate;
            LastOperDate = DateTime.Now;

        }

        public void SetLastHeartBeat()
        {
            PreLastHBDate = LastHBDate;
            LastHBDate = DateTime.Now;
        }

        public bool SessionHasTimedOut()
        {
            // A 0.7-minute margin: with a timeout of 20, the session expires after 19.3 idle
            // minutes.
            return MinutesIdle + 0.7 >= Convert.ToDouble(xpApp.SessionTimeout);
        }

    }
}
