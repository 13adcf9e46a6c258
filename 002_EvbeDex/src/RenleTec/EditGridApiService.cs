/*
 * Wraps an API delegate in Network.Call and returns whatever the delegate produced, or null when
 * no delegate is passed.
 */
using System.Windows.Forms;
using RenleTec.API.Client;
using log4net;

namespace EvbeDex.RenleTec
{
    public class EditGridApiService
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(EditGridApiService));

        private Network network;

        public EditGridApiService(Network network)
        {
            this.network = network;
        }

        public delegate object ApiCall();

        public object Call(ApiCall apiCall)
        {
            if (apiCall != null)
            {
                object returnValue = null;

                // returnValue is read once network.Call returns, so it holds the result only if
                // the delegate ran before then.
                network.Call(delegate
                {
                    returnValue = apiCall();
                });
                
                return returnValue;
            }
            return null;
        }
    }

}
