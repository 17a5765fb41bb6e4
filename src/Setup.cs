using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows.Forms;

internal class Setup
{
    private static int Main(string[] args)
    {
        // A fresh name per run ensures the folder is newly created, so the access rules below are
        // applied rather than ignored on an existing folder.
        var root = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "QualeTor-setup-" + Guid.NewGuid().ToString("N"));

        try
        {
            // Only privileged principals may write setup bytes before installer ACLs replace them.
            var security = new DirectorySecurity();
            // Blocks rules inherited from the shared data folder, so only the two grants below
            // apply.
            security.SetAccessRuleProtection(true, false);
            var principals = new[] {
                WellKnownSidType.LocalSystemSid,
                WellKnownSidType.BuiltinAdministratorsSid
            };
            foreach (var sidType in principals)
            {
                security.AddAccessRule(new FileSystemAccessRule(
                    new SecurityIdentifier(sidType, null),
                    FileSystemRights.FullControl,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                    PropagationFlags.None,
                    AccessControlType.Allow));
            }
            Directory.CreateDirectory(root, security);
            using (var input = typeof(Setup).Assembly.GetManifestResourceStream("payload.zip"))
            using (var archive = new ZipArchive(input, ZipArchiveMode.Read))
                foreach (var entry in archive.Entries)
                {
                    // Accepts only top-level files; any entry with a folder part, including folder
                    // entries themselves, fails setup.
                    if (entry.Name != entry.FullName)
                        throw new Exception("Invalid payload");
                    // Without overwrite, a duplicate file name throws and aborts setup.
                    entry.ExtractToFile(Path.Combine(root, entry.Name));
                }

            var upgrade = Array.IndexOf(args, "--upgrade") >= 0;
            var psi = new ProcessStartInfo(Path.Combine(Environment.GetFolderPath(
                Environment.SpecialFolder.System), "WindowsPowerShell\\v1.0\\powershell.exe"))
            {
                // CreateNoWindow only takes effect when shell execution is off.
                UseShellExecute = false, CreateNoWindow = true,
                Arguments = "-STA -NoProfile -ExecutionPolicy Bypass -File \"" +
                    Path.Combine(root, "Install.ps1") + "\"" + (upgrade ? " -Upgrade" : "")
            };
            if (upgrade)
            {
                psi.CreateNoWindow = true;
                psi.Arguments = "-NonInteractive " + psi.Arguments;
            }
            using (var process = Process.Start(psi))
            {
                // Waiting keeps the files in place until the script is done with them.
                process.WaitForExit();
                if (process.ExitCode != 0 && !upgrade)
                    MessageBox.Show("Installation could not finish. Please retry with administrator permission.",
                        "Unpluged");
                if (process.ExitCode == 0 && !upgrade)
                {
                    MessageBox.Show("Unpluged is installed. The app will now open for account sign-in.", "Unpluged");
                    Process.Start(new ProcessStartInfo(Path.Combine(Environment.GetFolderPath(
                        Environment.SpecialFolder.ProgramFiles), "QualeTor", "Unpluged.exe"))
                    { UseShellExecute = true });
                }
                // The script's exit code is returned in both modes.
                return process.ExitCode;
            }
        }
        catch (Exception error)
        {
            MessageBox.Show("Setup failed: " + error.Message, "Unpluged",
                MessageBoxButtons.OK, MessageBoxIcon.Error);
            return 1;
        }
        finally
        {
            // Cleanup errors are ignored so they never replace the result.
            try { Directory.Delete(root, true); } catch {}
        }
    }
}
