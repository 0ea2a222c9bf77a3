/*
 * Reports whether the device has full internet access, not merely limited or local-only access.
 */
namespace BriroVex.Helpers
{
    using Xamarin.Essentials;

    public class Validations
    {
        public static bool DoesUserHaveInternetConnection()
        {
            return Connectivity.NetworkAccess == NetworkAccess.Internet;
        }



    }
}
