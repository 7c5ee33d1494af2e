/*
 * A launcher that moves to its own executable's folder and rebuilds a log there. It reads optional
 * key=value settings into two parallel lists and fills in defaults for any key the settings lack.
 * It then looks up a registry value to confirm an installed framework version, copies the
 * configured files, and starts the configured program with configured arguments placed before its
 * own. The caller's working directory is restored at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Diagnostics;
using Microsoft.Win32;
using System.Windows.Forms;

namespace ConsoleApplication1
{
    class Program
    {
        /// <summary>
        /// Relative path, so once the working directory changes it resolves inside the executable's
        /// folder; each run deletes it and starts a fresh log.
        /// </summary>
        public const string logfile = "launch.txt";
        public const string configfile = "launch.cfg";

        static void Main(string[] args)
        {
            // 1. current dir
            string originalDir = Directory.GetCurrentDirectory();
            // 2. set current dir to exe dir
            string newDir = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
            // From here on the config file, log, copy paths and start file all resolve against the
            // executable's folder.
            Directory.SetCurrentDirectory(newDir);
            if (File.Exists(logfile))
            {
                File.Delete(logfile);
            }
            log("Original Directory:\t" + originalDir);
            log("Working Directory:\t" + newDir);

            string strArgs = "";
            foreach (string arg in args)
            {
                // Each argument gets a leading space, so args {"a","b"} gives " a b"; this leading
                // space later separates them from the configured ProgramArgs.
                strArgs += " " + arg;
            }
            log("Args:\t" + strArgs);

            // These are parallel lists: index i in both holds one pair, order is kept and
            // duplicate keys are allowed.
            List<string> list_keys = new List<string>();
            List<string> list_values = new List<string>();
            
            // 1. Check Config File
            if(File.Exists(configfile)) {
                string configfileContent = "";
                int pos;
                string key, value;

                log("Found Launch Config");
                configfileContent = File.ReadAllText(configfile);
                // "\r\n" is replaced first so a CRLF pair becomes one separator and not two, then
                // LFCR and lone LF are folded the same way.
                configfileContent = configfileContent.Replace("\r\n", "\r");
                configfileContent = configfileContent.Replace("\n\r", "\r");
                configfileContent = configfileContent.Replace("\n", "\r");

                string[] lines = configfileContent.Split('\r');
                foreach (string line in lines)
                {
                    pos = line.IndexOf('=');
                    // pos > 0 skips lines with no '=' or an empty key; keys and values are not
                    // trimmed, so "Startfile = x" yields the key "Startfile ", which never
                    // matches.
                    if (pos > 0)
                    {
                        key = line.Substring(0, pos);
                        // The value is everything after the first '=', so "a=b=c" gives key "a"
                        // and value "b=c".
                        value = line.Substring(pos + 1, line.Length - (pos + 1));
                        list_keys.Add(key);
                        list_values.Add(value);
                    }
                }
            }

            // 2. .NET Version
            log("Checking Registry");
            if (!list_keys.Contains("RegKeyValue"))
            {
                list_keys.Add("RegKeyValue");
                list_values.Add("Version");
            }
            if(!list_keys.Contains("RegKeyName")) {
                list_keys.Add("RegKeyName");
                // Both default keys are queried; when each holds the value, the later one's result
                // is kept.
                list_values.Add(@"HKEY_LOCAL_MACHINE\Software\Microsoft\NET Framework Setup\NDP\v4\Client");
                list_keys.Add("RegKeyName");
                list_values.Add(@"HKEY_LOCAL_MACHINE\Software\Microsoft\NET Framework Setup\NDP\v4\Full");
            }
            string regkeyvalue = "Version";
            string dotnetver = "";
            // One pass in list order: a RegKeyValue entry only affects RegKeyName entries after
            // it, and each found value overwrites dotnetver, so the last hit wins.
            for (int i = 0; i < list_keys.Count(); i++)
            {
                if (list_keys[i] == "RegKeyValue")
                {
                    regkeyvalue = list_values[i];
                }
                if (list_keys[i] == "RegKeyName")
                {
                    string regkeyname = list_values[i];
                    // With a null default, GetValue returns null when either the key or the named
                    // value is missing.
                    if(Registry.GetValue(regkeyname, regkeyvalue, null) != null) {
                        dotnetver = Registry.GetValue(regkeyname, regkeyvalue, null).ToString();
                        log(regkeyname + " -> " + regkeyvalue + ": " + dotnetver);
                    }
                }
            }

            if (dotnetver == "")
            {
                log("Error: Could not detect .NET 4.0 or higher!");
                MessageBox.Show("Could not detect .NET 4.0 or higher!");
            }
            else
            {
                // 3. cfg copy file, launcher way
                if (!list_keys.Contains("CopyFileFrom"))
                {
                    list_keys.Add("CopyFileFrom");
                    list_values.Add("WindowstatesPos.ascii");
                    list_keys.Add("CopyFileTo");
                    list_values.Add(@"win\Windowstates.ascii");
                    list_keys.Add("CopyFileFrom");
                    list_values.Add("WindowstatesPos.txt");
                    list_keys.Add("CopyFileTo");
                    list_values.Add(@"win\Windowstates.txt");
                }
                {
                    string sourcePath = "";
                    string destinationPath = "";

                    // Pairs match by order: each CopyFileTo uses the most recent CopyFileFrom,
                    // which stays set for following CopyFileTo entries; copy errors are not caught
                    // here.
                    for (int i = 0; i < list_keys.Count(); i++)
                    {
                        // source path for file
                        if (list_keys[i] == "CopyFileFrom")
                        {
                            sourcePath = list_values[i];
                        }
                        // destination path for file
                        if (list_keys[i] == "CopyFileTo")
                        {
                            destinationPath = list_values[i];
                            if (File.Exists(sourcePath) && destinationPath != "")
                            {
                                // Passing true overwrites an existing destination file.
                                File.Copy(sourcePath, destinationPath, true);
                                log("copied:\t" + sourcePath + "\t" + destinationPath);
                            }
                            else
                            {
                                log("copy: file doesn't exist:\t" + sourcePath + "\t" + destinationPath);
                            }
                        }
                    }
                }

                // 4. run specified program with possibly with args
                if (!list_keys.Contains("ProgramArgs"))
                {
                    list_keys.Add("ProgramArgs");
                    list_values.Add("/VIS /CUST_VERS");
                }
                string startfilePath = "ROPEXvisual.exe";
                // IndexOf takes the first Startfile entry; any later duplicates are ignored, as
                // with ProgramArgs below.
                if (list_keys.Contains("Startfile"))
                {
                    int startPos = list_keys.IndexOf("Startfile");
                    startfilePath = list_values[startPos];
                }
                if (File.Exists(startfilePath))
                {
                    if (list_keys.Contains("ProgramArgs"))
                    {
                        int argPos = list_keys.IndexOf("ProgramArgs");
                        // With the default ProgramArgs "/VIS /CUST_VERS" and args {"x"}, the
                        // result is "/VIS /CUST_VERS x".
                        strArgs = list_values[argPos] + strArgs;
                    }

                    log("starting\t" + startfilePath + " " + strArgs);
                    Process p = new Process();
                    p.StartInfo.FileName = startfilePath;
                    p.StartInfo.Arguments = strArgs;
                    p.Start();
                    // The launcher pauses one second after starting the process and does not wait
                    // for it to exit.
                    System.Threading.Thread.Sleep(1000);
                    Directory.SetCurrentDirectory(originalDir);
                    System.Windows.Forms.Application.Exit();
                }
                else
                {
                    log("ROPEXvisual main program not found:\t" + startfilePath);
                    MessageBox.Show("ROPEXvisual main program not found");
                }
            }

            // Reached on every path, including the error branches, so the caller's directory is
            // restored.
            Directory.SetCurrentDirectory(originalDir);
        }

        /// <summary>
        /// Opens the log in append mode on each call; the empty catch means a failed write is
        /// dropped and never stops the launch.
        /// </summary>
        private static void log(string zeile)
        {
            try
            {
                using (StreamWriter sw = new StreamWriter(logfile, true))
                {
                    sw.WriteLine(zeile);
                }
            }
            catch
            {
            }
        }
    }
}
