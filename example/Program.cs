/*
 * Runs one job, chosen by the first argument, by constructing its class with the local directory
 * and, for the three single-file jobs, the file name; the new object is discarded because
 * construction does the work. It prints a confirmation line and returns 0, or prints usage to
 * stderr and returns 1.
 */
using System;

namespace FileUtilityDLL.Example
{
    /// <summary>
    /// Runs one job of the library, as a caller does: each class does its whole job when it is
    /// constructed, with the settings in D:\cert\SenderConfig.xml.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            // With no arguments the command is empty, so it matches no branch and falls through to
            // usage.
            string command = args.Length > 0 ? args[0] : "";
            // Each verb also checks the exact argument count, so "send dir extra" prints usage
            // rather than ignoring the extra argument.
            if (command == "send" && args.Length == 2)
            {
                new FileSender(args[1]);
                Console.WriteLine("Sent the Sama and GCC reports in " + args[1]);
            }
            else if (command == "cps-send" && args.Length == 3)
            {
                new CPSFileSender(args[1], args[2]);
                Console.WriteLine("Sent " + args[2] + " from " + args[1] + " to CPS_FILE");
            }
            else if (command == "cps-receive" && args.Length == 3)
            {
                new CPSFileReceiver(args[1], args[2]);
                Console.WriteLine("Received " + args[2] + " from CPS_FILE into " + args[1]);
            }
            else if (command == "terminal-send" && args.Length == 3)
            {
                new TerminalFileSender(args[1], args[2]);
                Console.WriteLine("Sent " + args[2] + " from " + args[1] + " to TERMINAL_FILE");
            }
            else
            {
                Console.Error.WriteLine("usage: FileUtilityDLL.Example.exe send LOCALDIR | cps-send LOCALDIR FILE | cps-receive LOCALDIR FILE | terminal-send LOCALDIR FILE");
                return 1;
            }
            return 0;
        }
    }
}
