using System.Drawing;

namespace EvbeDex.Utils
{
    /// <summary>
    /// The icons of the EditGrid menu and toolbar, blank 16x16 placeholders.
    /// </summary>
    public class MenuIconsContainer
    {
        public Image Connected = Blank(), Disconnected = Blank(), Login = Blank(), Logout = Blank(),
            OpenWorkbook = Blank(), SaveWorkbook = Blank(), SubscribeSheet = Blank(), Publish = Blank(),
            SyncRegion = Blank(), ManageMapping = Blank(), About = Blank(), Help = Blank();

        private static Image Blank()
        {
            return new Bitmap(16, 16);
        }
    }
}
