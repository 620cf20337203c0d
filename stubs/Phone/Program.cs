// The phone: plays the Android host for the app (see README). Filled in by the Phone work.
namespace AldeTro.Phone
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            System.Console.WriteLine("The Phone is not written yet.");
            return 0;
        }
    }
}
