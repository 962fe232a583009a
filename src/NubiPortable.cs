using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Reflection;

// Nubi Portable launcher: one EXE with the NUBI client embedded.
// First launch extracts the embedded payload into a NUBI folder next to this EXE
// and marks it with portable.flag.
// Subsequent launches start nubi_client.exe from that folder.
// `--selftest` extracts to a temp folder, reports, and cleans up (no UI).
internal class NubiPortable
{
    private static int Main(string[] args)
    {
        bool selftest = args.Length > 0 && args[0] == "--selftest";
        string exeDir = AppDomain.CurrentDomain.BaseDirectory;
        string appDir = selftest
            ? Path.Combine(Path.GetTempPath(), "NUBI-portable-selftest")
            : Path.Combine(exeDir, "NUBI");
        string clientExe = Path.Combine(appDir, "nubi_client.exe");

        try
        {
            // The self-test always extracts; a launch extracts only when the client EXE or the flag
            // is absent, so a finished folder is never refreshed or repaired, even if other files
            // are missing.
            if (selftest || !File.Exists(clientExe)
                || !File.Exists(Path.Combine(appDir, "portable.flag")))
            {
                // A leftover self-test folder is wiped so stale files cannot satisfy the checks
                // below.
                if (selftest && Directory.Exists(appDir))
                    Directory.Delete(appDir, true);
                Directory.CreateDirectory(appDir);
                Assembly asm = Assembly.GetExecutingAssembly();
                using (Stream s = asm.GetManifestResourceStream("payload.zip"))
                using (ZipArchive zip = new ZipArchive(s, ZipArchiveMode.Read))
                {
                    foreach (ZipArchiveEntry entry in zip.Entries)
                    {
                        string rel = entry.FullName.Replace('/', '\\');
                        string target = Path.Combine(appDir, rel);
                        // Directory entries have an empty Name or a trailing separator and carry
                        // no data.
                        if (rel.EndsWith("\\") || entry.Name.Length == 0)
                        {
                            Directory.CreateDirectory(target);
                        }
                        else
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(target));
                            entry.ExtractToFile(target, true);
                        }
                    }
                }
                // The flag is written only after every entry has extracted without throwing.
                File.WriteAllText(Path.Combine(appDir, "portable.flag"), "portable");
            }
        }
        catch (Exception ex)
        {
            if (selftest)
            {
                Console.WriteLine("SELFTEST_FAIL: " + ex.Message);
                return 3;
            }
            throw;
        }

        if (selftest)
        {
            bool ok = File.Exists(clientExe)
                      && File.Exists(Path.Combine(appDir, "nubi-data\\core\\sing-box.exe"))
                      && File.Exists(Path.Combine(appDir, "portable.flag"));
            Console.WriteLine(ok ? "SELFTEST_OK" : "SELFTEST_MISSING");
            // Cleanup failures are ignored so the reported result stands.
            try { Directory.Delete(appDir, true); } catch { }
            // Exit codes: 0 all files present, 2 something missing, 3 extraction threw.
            return ok ? 0 : 2;
        }

        ProcessStartInfo psi = new ProcessStartInfo();
        psi.FileName = clientExe;
        psi.WorkingDirectory = appDir;
        psi.UseShellExecute = false;
        // The launcher does not wait for the client.
        Process.Start(psi);
        return 0;
    }
}
