using System.Linq;
using ModuleShared;

namespace SevenDaysModule
{
    public class WebMethods : WebMethodsBase
    {
        private readonly SevenDaysApp app;

        public WebMethods(SevenDaysApp app)
        {
            this.app = app;
        }

        public enum InGameActionsPermissions
        {
            BanPlayer,
            KickPlayer
        }

        [JSONMethod]
        [UserAction("Ban player")]
        [RequiresPermissions(InGameActionsPermissions.BanPlayer)]
        public void BanUserByID(string ID)
        {
            var users = app.Users
                .Where(u => u.Id == ID);
            var user = users.FirstOrDefault();
            if (user == null)
                return;
            app.WriteLine("ban " + user.SessionID);
        }

        [JSONMethod]
        [UserAction("Kick player")]
        [RequiresPermissions(InGameActionsPermissions.KickPlayer)]
        public void KickUserByID(string ID)
        {
            var users = app.Users
                .Where(u => u.Id == ID);
            var user = users.FirstOrDefault();
            if (user == null)
                return;
            app.WriteLine("kick " + user.SessionID);
        }
    }
}
