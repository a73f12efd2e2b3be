/*
 * Runs a 7-Zip executable to extract an archive, keeping folder paths, into a folder, overwriting
 * without prompts. Success is reported by a zero exit code.
 */
using System.Diagnostics;

namespace DaltaDor
{
    /// <summary>
    /// 7-Zip 解压
    /// </summary>
    public static class SevenZipHelper
    {
        public static bool ExtractFile(string toolPath, string archive, string outFolder)
        {
            try
            {
                // "x" keeps the folder structure and -y answers yes to every prompt. The -o switch
                // takes the folder with no space after it.
                var startInfo = new ProcessStartInfo(toolPath, "x -y \"-o" + outFolder + "\" \"" + archive + "\"")
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardOutput = true
                };
                using var process = Process.Start(startInfo);
                // Reading all output before waiting keeps 7-Zip from blocking on a full stdout
                // pipe.
                process!.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode == 0;
            }
            catch
            {
                return false;
            }
        }
    }
}
