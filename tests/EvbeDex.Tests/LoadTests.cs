using System.IO;
using Xunit;

namespace EvbeDex.Tests
{
    public class LoadTests
    {
        /// <summary>
        /// Excel (the stand-in) loads the add-in through Connect; it connects to the service
        /// replacement and shows the EditGrid menu, captioned, connected and logged out.
        /// </summary>
        [Fact]
        public void AddinLoadedByExcelConnectsAndShowsItsMenu()
        {
            Properties.Settings.Default.EditGridAuthKey = "";
            string stamp = Path.Combine(System.Windows.Forms.Application.LocalUserAppDataPath, "excelplus.STAMP");
            File.Delete(stamp);
            using (AddinHost host = new AddinHost())
            {
                Assert.True(EditGridExcelAddin.Session.Connected);
                Assert.Equal("EditGrid", host.Menu.Caption);
                Assert.Equal(new[] { "Connected", "Login", "Open Workbook", "Save Workbook", "Subscribe Sheet", "Publish",
                    "Sync Region", "Manage Mappings", "About", "Help" }, host.Shown());
                Assert.NotNull(host.Excel.CommandBars["EditGrid"]);
                Assert.True(File.Exists(stamp));
            }
        }
    }
}
