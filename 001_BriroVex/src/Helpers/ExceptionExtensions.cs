namespace BriroVex.Helpers
{
    using System;
    using BriroVex.Models;

    public static class ExceptionExtensions
    {
        /// <summary>
        /// The message with the service's address taken out, since the user sees it.
        /// </summary>
        public static string GetMessageWithoutDomain(this Exception ex)
        {
            var service = new Uri(Settings.GetBaseRequest(string.Empty));
            return ex.Message.Replace(service.GetLeftPart(UriPartial.Authority), string.Empty)
                             .Replace($" ({service.Host}:{service.Port})", string.Empty);
        }
    }
}
