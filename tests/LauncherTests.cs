/*
 * Runs the built launcher under Mono as a separate process against temporary folders and checks
 * what it prints, copies and writes to launch.txt. Launch lays out the executables and launch.cfg
 * in one folder, points Mono at a registry folder built by Registry, and starts the launcher from
 * a second folder so the log can show the change of directory. Each test gets fresh folders
 * because xUnit makes a new instance per test. The tests cover default settings, a parsed config,
 * a missing .NET 4 entry and a missing main program.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

public class LauncherTests
{
    const string FullKey = @"HKEY_LOCAL_MACHINE\Software\Microsoft\NET Framework Setup\NDP\v4\Full";
    readonly string dir = NewFolder(), caller = NewFolder();

    static string NewFolder()
    {
        return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
    }

    // A registry folder in the layout Mono reads: one values.xml per key, folder names in lower case.
    static string Registry(string key = null, string name = null, string value = null)
    {
        string root = NewFolder();
        if (key != null)
        {
            // Drops the hive and turns the separators into slashes, so
            // HKEY_LOCAL_MACHINE\Software\Test\Key becomes LocalMachine/software/test/key under
            // the root; with no key the folder stays empty.
            string keyDir = Path.Combine(root, "LocalMachine", key.Substring(key.IndexOf('\\') + 1).Replace('\\', '/').ToLowerInvariant());
            Directory.CreateDirectory(keyDir);
            File.WriteAllText(Path.Combine(keyDir, "values.xml"),
                "<values><value name=\"" + name + "\" type=\"string\">" + value + "</value></values>");
        }
        return root;
    }

    string[] Log { get { return File.ReadAllLines(Path.Combine(dir, "launch.txt")); } }

    // Lays out the launcher, the stand-in and launch.cfg in dir and runs the launcher from the caller's
    // folder. Returns the stand-in's line; with waitFor, kills the launcher (its message box stays open)
    // once the log's last line holds waitFor, and returns that line.
    string Launch(string cfg, string registry, string waitFor, params string[] args)
    {
        foreach (string exe in new[] { "ConsoleApplication1.exe", "MainProgram.exe" })
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe), Path.Combine(dir, exe), true);
        File.WriteAllText(Path.Combine(dir, "launch.cfg"), cfg);
        var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(dir, "ConsoleApplication1.exe") + "\" " + string.Join(" ", args))
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            WorkingDirectory = caller,
        };
        // MONO_IOMAP=all lets Mono resolve the backslash paths and differing letter case the
        // launcher uses, such as win\Windowstates.txt.
        psi.EnvironmentVariables["MONO_IOMAP"] = "all";
        psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
        using (Process p = Process.Start(psi))
        {
            if (waitFor == null)
            {
                string output = p.StandardOutput.ReadToEnd().Trim();
                Assert.True(p.WaitForExit(30000));
                return output;
            }
            // Polls up to 300 times at 100 ms, about 30 seconds, for the log's last line; Kill
            // follows even if the text never appeared, and Log.Last then reports whatever was
            // written.
            for (int i = 0; i < 300 && !(File.Exists(Path.Combine(dir, "launch.txt")) && (Log.LastOrDefault() ?? "").Contains(waitFor)); i++)
                Thread.Sleep(100);
            p.Kill();
            p.WaitForExit();
            return Log.Last();
        }
    }

    [Fact]
    public void Defaults()
    {
        File.WriteAllText(Path.Combine(dir, "WindowstatesPos.txt"), "pos");
        Directory.CreateDirectory(Path.Combine(dir, "win"));
        string registry = Registry(FullKey, "Version", "4.8.09032");
        // Runs twice to show that a second launch in the same folder overwrites the existing copy
        // and rewrites launch.txt rather than appending to it.
        for (int run = 0; run < 2; run++)
        {
            // With only Startfile set, the launcher puts /VIS /CUST_VERS before the caller's
            // arguments.
            Assert.Equal("/VIS /CUST_VERS a b", Launch("Startfile=MainProgram.exe", registry, null, "a", "b"));
            Assert.Equal("pos", File.ReadAllText(Path.Combine(dir, "win", "Windowstates.txt")));
            Assert.False(File.Exists(Path.Combine(caller, "launch.txt")));
            Assert.Equal(new[] {
                "Original Directory:\t" + caller,
                "Working Directory:\t" + dir,
                "Args:\t a b",
                "Found Launch Config",
                "Checking Registry",
                FullKey + " -> Version: 4.8.09032",
                "copy: file doesn't exist:\tWindowstatesPos.ascii\twin\\Windowstates.ascii",
                "copied:\tWindowstatesPos.txt\twin\\Windowstates.txt",
                "starting\tMainProgram.exe /VIS /CUST_VERS a b",
            }, Log);
        }
    }

    [Fact]
    public void Configured()
    {
        File.WriteAllText(Path.Combine(dir, "src.txt"), "src");
        // Mixes \r\n, \n and \r line ends; the lines without '=' or with an empty key leave no
        // trace in the output or log, only the first Startfile and ProgramArgs take effect, and a
        // value keeps everything after the first '=', as /A=1 /B shows.
        string cfg = "Startfile=MainProgram.exe\r\nno equals sign\n=StartFile=x\rRegKeyValue=Release\n\r"
            + "RegKeyName=HKEY_LOCAL_MACHINE\\Software\\Test\\Key\nCopyFileFrom=src.txt\r\nCopyFileTo=dst.txt\r"
            + "CopyFileFrom=missing.txt\nCopyFileTo=dst2.txt\nProgramArgs=/A=1 /B\nProgramArgs=/later\nStartfile=later.exe";
        string output = Launch(cfg, Registry(@"HKEY_LOCAL_MACHINE\Software\Test\Key", "Release", "528040"), null, "x");
        Assert.Equal("/A=1 /B x", output);
        Assert.Equal("src", File.ReadAllText(Path.Combine(dir, "dst.txt")));
        // Skip(5) passes over the directory, argument, config and registry-check header lines
        // already checked in Defaults.
        Assert.Equal(new[] {
            @"HKEY_LOCAL_MACHINE\Software\Test\Key -> Release: 528040",
            "copied:\tsrc.txt\tdst.txt",
            "copy: file doesn't exist:\tmissing.txt\tdst2.txt",
            "starting\tMainProgram.exe /A=1 /B x",
        }, Log.Skip(5));
    }

    [Fact]
    public void NoDotNet4StartsNothing()
    {
        Assert.Equal("Error: Could not detect .NET 4.0 or higher!",
            Launch("Startfile=MainProgram.exe", Registry(), "Error: Could not detect .NET 4.0 or higher!"));
        Assert.DoesNotContain(Log, line => line.StartsWith("starting"));
    }

    // Without Startfile the launcher looks for the file named in Program.cs: missing, it is reported;
    // put there, it starts.
    [Fact]
    public void MissingMainProgramIsReported()
    {
        string registry = Registry(FullKey, "Version", "4.8.09032");
        string line = Launch("", registry, " main program not found:\t");
        // The name is whatever follows the tab, so the test need not know which file the launcher
        // looks for.
        string name = line.Substring(line.IndexOf('\t') + 1);
        Assert.DoesNotContain(Log, l => l.StartsWith("starting"));
        File.Copy(Path.Combine(dir, "MainProgram.exe"), Path.Combine(dir, name));
        Assert.Equal("/VIS /CUST_VERS", Launch("", registry, null));
    }
}
