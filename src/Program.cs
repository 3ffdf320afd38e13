/*
 * Copies a local file or downloads one over FTP, depending on the first argument. Main sets the
 * exit code to 1 up front and dispatches, and only a completed CopyFile or DownloadFile resets it
 * to 0. A bad argument count, an unknown command or an exception therefore leaves the exit code at
 * 1. DownloadFile fetches the remote file with anonymous credentials and streams it through
 * CopyStream into a local file.
 */
using System;
using System.IO;
using System.Net;

namespace LicenseHelper
{
    class Program
    {
        static void Main(string[] args)
        {
            // Failure is the default, so an unrecognized command falls through without output and
            // still exits with 1.
            Environment.ExitCode = 1;
            try
            {
                if (args == null || args.Length.Equals(0)) 
                {
                    Console.WriteLine("Incorrect arguments!");
                    return;
                }
                // ToLower makes the command match regardless of case, so "COPY" also selects this
                // branch.
                if (args[0].ToLower().Equals("copy")) 
                {
                    CopyFile(args);
                }
                else if (args[0].ToLower().Equals("download")) 
                {
                    DownloadFile(args);
                }
            }
            catch (Exception Ex)
            {
                Console.WriteLine(Ex.StackTrace + "\n" + Ex.Message);
            }
        }

        private static void CopyFile(string[] args)
        {
            Console.WriteLine("Copying license file");
            try
            {
                // Exactly three arguments are expected: the command, the source path and the
                // destination path. With any other count it returns without a message, keeping
                // exit code 1.
                if (args == null || !args.Length.Equals(3))
                {
                    return;
                }
                Console.WriteLine("Copying license file to License directory...");
                // Passing true overwrites a destination file that already exists instead of
                // throwing.
                File.Copy(args[1], args[2], true);
                Environment.ExitCode = 0;
            }
            catch (Exception Ex)
            {
                Console.WriteLine(Ex.StackTrace + "\n" + Ex.Message);
                Console.WriteLine();
                Console.WriteLine("___________________________________");
                Console.WriteLine("Error copying the license file.");
                Console.WriteLine("___________________________________");
                // Waits for a key so the error stays on screen before the console window closes.
                Console.ReadKey();
            }
        }

        private static void DownloadFile(string[] args)
        {
            try
            {
                Console.WriteLine("Downloading Help file from FTP...");
                if (args != null)
                {
                    Console.WriteLine("Arguments");
                    for (var i = 0; i < args.Length; i++)
                    {
                        Console.WriteLine("ARGS[i] = " + args[i]);
                    }
                }
                // Exactly four arguments are expected: the command, the FTP URI, the local
                // directory and the file name.
                if (args == null || !args.Length.Equals(4)) 
                {
                    Console.WriteLine("___________________________________");
                    Console.WriteLine("Error: Incorrect number of arguments." + "\nPress any key to EXIT.");
                    Console.WriteLine("___________________________________");
                    Console.ReadKey();
                    return;
                }
                // Get the object used to communicate with the server.
                var request = (FtpWebRequest)WebRequest.Create(new Uri(args[1]));
                request.KeepAlive = true;
                request.UsePassive = true;
                request.UseBinary = true;
                // The timeout is in milliseconds, so this allows 30 seconds.
                request.Timeout = 30000;
                request.Method = WebRequestMethods.Ftp.DownloadFile;
                // This example assumes the FTP site uses anonymous logon.
                request.Credentials = new NetworkCredential("anonymous", "");
                // Creating the directory first lets File.Create below succeed when the target
                // folder does not exist yet.
                if (!Directory.Exists(args[2])) {
                    Directory.CreateDirectory(args[2]);
                }
                using (var response = (FtpWebResponse)request.GetResponse()) 
                {
                    using (Stream responseStream = response.GetResponseStream()) {
                        // File.Create truncates any existing file with the same name, so a
                        // repeated download replaces it.
                        using (var writeStream = File.Create(Path.Combine(args[2], args[3]))) {
                            CopyStream(responseStream, writeStream);
                        }
                    }
                }
                Environment.ExitCode = 0;
            }
            catch (Exception Ex)
            {
                Console.WriteLine(Ex.StackTrace + "\n" + Ex.Message);
                Console.WriteLine();
                Console.WriteLine("___________________________________");
                Console.WriteLine("Error downloading the help file.");
                Console.WriteLine("___________________________________");
                Console.ReadKey();
            }
        }
        public static void CopyStream(Stream input, Stream output)
        {
            var buffer = new byte[32 * 1024];
            int len;
            // Read returns 0 only at end of stream. Each pass writes just the len bytes read, so a
            // final partial read of 1000 bytes writes those 1000 bytes and not the whole 32 KB
            // buffer.
            while ((len = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, len);
            }
        }
    }
}
