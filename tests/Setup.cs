using System;
using System.IO;
using NUnit.Framework;

namespace AutomationProject.Tests
{
    // what the program's start does, once for every test: the program runs from bin/Debug under the
    // repository root and finds data/ two folders above it
    [SetUpFixture]
    public class Setup
    {
        public static string Root;

        [OneTimeSetUp]
        public void RunFromBinDebug()
        {
            string dir = TestContext.CurrentContext.TestDirectory;
            // Walks up parent folders until it finds the project file. With none, GetDirectoryName
            // ends at null and Path.Combine throws.
            while (!File.Exists(Path.Combine(dir, "AutomationProject.csproj")))
                dir = Path.GetDirectoryName(dir);
            Root = dir;
            // Relative paths in the program resolve from here.
            Directory.SetCurrentDirectory(Path.Combine(Root, "bin", "Debug"));
        }
    }
}
