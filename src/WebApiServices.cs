using System;
using Xamarin;

namespace AldeTro
{
    /// <summary>
    /// Runs web API calls whose failure must not stop the caller.
    /// </summary>
    public static class WebApiServices
    {
        /// <summary>
        /// Returns the call's result. A failed call is reported and gives default(T) instead.
        /// </summary>
        public static T Call<T>(Func<T> call)
        {
            try
            {
                return call();
            }
            catch (Exception ex)
            {
                Insights.Report(ex);
                return default(T);
            }
        }
    }
}
