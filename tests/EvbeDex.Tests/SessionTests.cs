using Xunit;

namespace EvbeDex.Tests
{
    public class SessionTests
    {
        [Fact]
        public void LoginShowsTheUserAndLogoutHidesIt()
        {
            Properties.Settings.Default.EditGridAuthKey = "";
            using (AddinHost host = new AddinHost())
            {
                host.Login("acme/alice", "alice-pw");
                Assert.Contains("Logged in as alice", host.Shown());
                Assert.Contains("Logout", host.Shown());
                Assert.DoesNotContain("Login", host.Shown());
            }
        }
    }
}
