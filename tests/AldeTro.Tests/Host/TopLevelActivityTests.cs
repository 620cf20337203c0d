/*
 * Boots the shared test device once, in the static constructor. It then starts, finishes and
 * backgrounds two empty activities on the main thread, checking what
 * AldeTroApplication.TopLevelActivity reports after each step. Each test first finishes every
 * activity so that it starts from an empty stack.
 */
using Android.App;
using Android.Content;
using AndroidHost;
using Xunit;

namespace AldeTro.Tests.Host
{
    /// <summary>
    /// AldeTroApplication.TopLevelActivity follows the activities the device starts and stops.
    /// </summary>
    public class TopLevelActivityTests
    {
        public class FirstActivity : Activity { }

        public class SecondActivity : Activity { }

        static TopLevelActivityTests()
        {
            TestDevice.Boot();
        }

        /// <summary>
        /// Runs the action on the main thread and calls Settle before returning, so callers read
        /// TopLevelActivity only after both have finished.
        /// </summary>
        static void Run(System.Action action)
        {
            MainThread.Invoke(action);
            TestDevice.Phone.Settle();
        }

        static void StartFromApp<T>() where T : Activity
        {
            // NewTask is needed because the intent is started from the application context rather
            // than from an activity.
            Run(() => AppHost.Application.StartActivity(new Intent(AppHost.Application, typeof(T)).AddFlags(ActivityFlags.NewTask)));
        }

        [Fact]
        public void FollowsStartsAndFinishes()
        {
            Run(ActivityManager.FinishAll);
            StartFromApp<FirstActivity>();
            var first = AldeTroApplication.TopLevelActivity;
            Assert.IsType<FirstActivity>(first);

            Run(() => first.StartActivity(new Intent(first, typeof(SecondActivity))));
            var second = AldeTroApplication.TopLevelActivity;
            Assert.IsType<SecondActivity>(second);

            Run(second.Finish);
            Assert.Same(first, AldeTroApplication.TopLevelActivity);
        }

        [Fact]
        public void KeepsTheLastStoppedActivityInTheBackground()
        {
            Run(ActivityManager.FinishAll);
            StartFromApp<FirstActivity>();
            var first = AldeTroApplication.TopLevelActivity;

            // Moving the task back stops the activity without finishing it. Relaunching the app
            // must still report that same activity.
            Run(() => first.MoveTaskToBack(true));
            Assert.Same(first, AldeTroApplication.TopLevelActivity);

            Run(AppHost.Launch);
            Assert.Same(first, AldeTroApplication.TopLevelActivity);
        }
    }
}
