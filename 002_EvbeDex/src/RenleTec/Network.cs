using System;
using System.Net;
using log4net;

namespace EvbeDex.RenleTec
{
    /// <summary>
    /// Runs calls to the service. When the host cannot be reached the handler is told, on a thread
    /// of its own so it may stop the thread that made the call, and ConnectionFailureException is
    /// thrown; every other exception, such as a service error, passes to the caller.
    /// </summary>
    public class Network
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(Network));

        public delegate void OnHostNotReachableHandler();
        public delegate void NetworkCall();

        public class ConnectionFailureException : Exception
        {
            public ConnectionFailureException(string message, Exception innerException)
                : base(message, innerException)
            {
            }
        }

        private OnHostNotReachableHandler onHostNotReachable;

        public Network(OnHostNotReachableHandler onHostNotReachable)
        {
            this.onHostNotReachable = onHostNotReachable;
        }

        public void Call(NetworkCall call)
        {
            try
            {
                call();
            }
            catch (WebException e)
            {
                if (e.Status != WebExceptionStatus.ConnectFailure
                    && e.Status != WebExceptionStatus.NameResolutionFailure
                    && e.Status != WebExceptionStatus.ProxyNameResolutionFailure
                    && e.Status != WebExceptionStatus.Timeout)
                {
                    throw;
                }

                logger.Warn("Host not reachable :: " + e.Message);
                if (onHostNotReachable != null)
                {
                    onHostNotReachable.BeginInvoke(null, null);
                }
                throw new ConnectionFailureException(e.Message, e);
            }
        }
    }
}
