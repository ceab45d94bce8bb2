using GlassHopper.Components;
using Xunit;

namespace GlassHopper.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void SignInGivesTheSampleUsersOrganization()
        {
            var doc = Host.NewDocument();
            var auth = doc.SignIn();
            Assert.True(AuthComponentBase.IsAuthenticated());
            Assert.Equal("Authenticated (ACCOUNT), organization: Studio Vetro", auth.Out<string>(0));
        }
    }
}
