namespace BriroVex.Helpers
{
    using System;
    using BriroVex.Models;

    public static class ExceptionExtensions
    {
        /// <summary>
        /// The message with the service's address taken out, since the user sees it.
        /// </summary>
        public static string GetMessageWithoutDomai(this Exception ex)
        {
            var serviceAddress = new Uri(Settings.GetBaseRequest(string.Empty)).GetLeftPart(UriPartial.Authority);
            return ex.Message.Replace(serviceAddress, string.Empty);
        }
    }
}
