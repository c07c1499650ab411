/*
 * These tests check that a token's sign-in result decides the first screen. Each Harness gets a
 * token, Start runs the login, and the test waits for the view that follows. A teacher reaches the
 * server list with role and tenant set, a student waits, and a guest stays on AuthView with
 * NotAllowed. A token unknown to the service fails there, and a failed AD login can be retried
 * from the button.
 */
using System.Linq;
using Xunit;
using static CompanionApp.AuthenticationViewController;

namespace CompanionApp.Tests
{
    public class SignInTests
    {
        [Fact]
        public void EachRoleLandsOnItsScreen()
        {
            using (var harness = new Harness("teacher-token"))
            {
                harness.Start();
                harness.View<ServerListRootView>();
                Assert.Equal(RoleChecker.Role.Teacher, harness.App.Credentials.Role);
                Assert.Equal("tenant-1", harness.App.Credentials.TenantId);
            }
            using (var harness = new Harness("student-token"))
            {
                harness.Start();
                harness.View<WaitView>();
            }
            using (var harness = new Harness("guest-token"))
            {
                harness.Start();
                var view = harness.View<AuthView>();
                Assert.True(Harness.Eventually(() => view.Statuses.Contains(LoginStatus.NotAllowed)));
            }
        }

        [Fact]
        public void TokenTheServiceDoesNotKnowFailsTheServiceLogin()
        {
            using (var harness = new Harness("nobody-token"))
            {
                harness.Start();
                var view = harness.View<AuthView>();
                Assert.True(Harness.Eventually(() => view.Statuses.Contains(LoginStatus.FailedLoginMuts)));
                Assert.IsType<AuthView>(harness.Platform.CurrentView);
            }
        }

        [Fact]
        public void FailedADLoginIsShownAndTheButtonTriesAgain()
        {
            using (var harness = new Harness("teacher-token", adSucceeds: false))
            {
                harness.Start();
                var view = harness.View<AuthView>();
                Assert.True(Harness.Eventually(() => view.Statuses.Contains(LoginStatus.FailedLoginAD)));

                harness.Authenticator.Succeed = true;
                harness.Platform.OnMain(view.Login);
                harness.View<ServerListRootView>();
                // Two logins are counted: the failed first one and the retry.
                Assert.Equal(2, harness.Authenticator.Logins);
            }
        }
    }
}
