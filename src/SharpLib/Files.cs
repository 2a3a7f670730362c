using System;
using System.Diagnostics;
using System.IO;

namespace SharpLib
{
    /// <summary>
    /// Работа с файлами и запуск внешних программ.
    /// </summary>
    public static class Files
    {
        public static bool IsExists(string path)
        {
            return File.Exists(path);
        }

        public static bool HasExt(string path)
        {
            return Path.HasExtension(path);
        }

        /// <summary>
        /// Полный путь к файлу в папке или ее подпапках; "" - не найден.
        /// </summary>
        public static string Search(string fileName, string folder)
        {
            if (!Directory.Exists(folder)) return "";

            // fileName is a search pattern and may hold wildcards. The order of results is not
            // defined, so with several matches any one of them may be returned.
            string[] files = Directory.GetFiles(folder, fileName, SearchOption.AllDirectories);
            return (files.Length > 0) ? files[0] : "";
        }

        public static bool Write(string path, byte[] data)
        {
            try
            {
                // Any failure, including a missing folder or no access, gives false without the
                // reason.
                File.WriteAllBytes(path, data);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Запуск программы с ожиданием завершения; каждая строка ее вывода передается в output.
        /// true - программа завершилась с кодом 0.
        /// </summary>
        public static bool RunBat(string exe, string args, Action<Stdout, string> output)
        {
            ProcessStartInfo info = new ProcessStartInfo(exe, args);
            // Redirecting the output streams requires UseShellExecute false.
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;

            try
            {
                using (Process process = new Process())
                {
                    process.StartInfo = info;
                    // A null Data marks the end of a stream and is not passed on. These handlers
                    // run on pool threads, so output may be called from two threads at once.
                    process.OutputDataReceived += (sender, e) => { if (e.Data != null) output(Stdout.Output, e.Data); };
                    process.ErrorDataReceived += (sender, e) => { if (e.Data != null) output(Stdout.Error, e.Data); };

                    process.Start();
                    // Both streams are read asynchronously, so a full pipe buffer cannot stall the
                    // child while this thread waits.
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();
                    // The parameterless wait also waits for the redirected streams to finish, so
                    // every line reaches output before the exit code is read.
                    process.WaitForExit();

                    return process.ExitCode == 0;
                }
            }
            catch (Exception ex)
            {
                // Start failures, such as a missing exe, reach output as Error lines.
                output(Stdout.Error, ex.Message);
                return false;
            }
        }
    }
}
