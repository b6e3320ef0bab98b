// Stand-in for the Pri.LongPath package (long-path file access on old .NET Framework). Modern .NET
// handles long paths itself, so each member hands on to System.IO.File.
namespace Pri.LongPath
{
    public static class File
    {
        public static bool Exists(string path) => System.IO.File.Exists(path);

        public static void Delete(string path) => System.IO.File.Delete(path);
    }
}
