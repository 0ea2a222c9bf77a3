/*
 * Holds a shared string key for messages about user sign-in.
 */
namespace BriroVex.Helpers
{
    public class MessagingCenterStrings
    {
        public const string UserLoggedIn = "UserLoggedIn";

    }
}
