using System.IO;

// Paths in the checkout, found from where the tests run.
static class Repo
{
    public static readonly string Root = Find();

    static string Find()
    {
        var dir = new DirectoryInfo(System.AppDomain.CurrentDomain.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "README.md")))
        {
            dir = dir.Parent;
        }
        return dir.FullName;
    }

    public static string TestData(string path)
    {
        return Path.Combine(Root, "tests", "data", path);
    }
}
