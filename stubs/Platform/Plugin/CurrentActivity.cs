// Stand-in for the Plugin.CurrentActivity package (CrossCurrentActivity): holds the activity in front.
using Android.App;

namespace Plugin.CurrentActivity
{
    /// <summary>
    /// Holds the activity in front.
    /// </summary>
    public interface ICurrentActivity
    {
        /// <summary>
        /// The activity in front, set by the application's lifecycle callbacks.
        /// </summary>
        Activity Activity { get; set; }
    }

    /// <summary>
    /// Gives the one holder of the current activity.
    /// </summary>
    public static class CrossCurrentActivity
    {
        /// <summary>
        /// The holder of the current activity.
        /// </summary>
        public static ICurrentActivity Current { get; } = new CurrentActivityHolder();

        private sealed class CurrentActivityHolder : ICurrentActivity
        {
            public Activity Activity { get; set; }
        }
    }
}
