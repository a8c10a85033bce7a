/*
 * Exposes ban and kick actions, each tagged with its own permission from InGameActionsPermissions.
 * Each finds the user whose Id matches and writes a "ban" or "kick" console line with that user's
 * SessionID through the app passed to the constructor.
 */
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
            // FirstOrDefault returns the first match. An unknown ID yields null, and the method
            // returns silently without sending any command.
            var user = app.Users.FirstOrDefault(u => u.Id == ID);
            if (user == null)
                return;
            app.WriteLine("ban " + user.SessionID);
        }

        [JSONMethod]
        [UserAction("Kick player")]
        [RequiresPermissions(InGameActionsPermissions.KickPlayer)]
        public void KickUserByID(string ID)
        {
            var user = app.Users.FirstOrDefault(u => u.Id == ID);
            if (user == null)
                return;
            app.WriteLine("kick " + user.SessionID);
        }
    }
}
