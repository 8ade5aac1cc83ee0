// Stand-in for the Android device that runs the app: AndroidHost DATA_FOLDER starts BriraRa's MainActivity as
// Android would, then shows its screen as text and takes the user's touches from standard input (see Device).
namespace AndroidHost
{
    public static class Program
    {
        public static int Main(string[] args) => Device.Run(args, "brirara", () => new BriraRa.Forms.Droid.MainActivity());
    }
}
