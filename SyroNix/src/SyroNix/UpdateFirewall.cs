/*
 * Makes sure an inbound Windows firewall allow rule exists for this application's executable by
 * running netsh twice from the constructor. First it asks netsh for the named rule in verbose mode
 * and captures the output; if any "Program:" line names this executable, it logs and returns.
 * Otherwise it writes the query and its output to fwrule.txt and runs netsh to add a rule for the
 * given port and transport, keeping the exit code. A rule with the same name but another program
 * path does not stop a new rule from being added.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using IoPath = System.IO.Path;
using LaNet.TCP.TcpConsole;

namespace SyroNix
{
    public class UpdateFirewall
    {
        private System.Diagnostics.Process fwProcess;
        /// <summary>
        /// Holds the exit code of the last netsh run: the query's after the "Rule already exists"
        /// return, otherwise the add command's.
        /// </summary>
        public int exiteCode = -1000;
        /// <summary>
        /// Output of the show-rule query only; the add command's output is not captured.
        /// </summary>
        public string processOutput = string.Empty;

        /// <summary>
        /// Konstruktor klase. Poziva netsh za proveru i dodavanje pravila u firewall
        /// </summary>
        /// <param name="ruleName"></param>
        /// <param name="ruleDescription"></param>
        /// <param name="ipToOpen"></param>
        /// <param name="portToOpen"></param>
        public UpdateFirewall(string ruleName, string ruleDescription,
                                    string ipToOpen, string portToOpen, TransportType transport)
        {
            // Values go through ArgSafe so a quote inside them cannot end the quoted netsh
            // argument early.
            string verboseRuleArgs = " advfirewall firewall show rule name=\"" + ArgSafe(ruleName) + "\" verbose";

            // Spaces are removed from the port list, e.g. "5060, 5061" becomes
            // localport=5060,5061; the protocol is the transport's name in upper case.
            string newRuleArgs = " advfirewall firewall add rule name=\"" + ArgSafe(ruleName) + "\" dir=in action=allow protocol="
                            + transport.ToString().ToUpper() + " localport=" + ArgSafe(portToOpen).Replace(" ", string.Empty) + " description=\"" + ArgSafe(ruleDescription)
                                + "\" program= \"" + AppDomain.CurrentDomain.BaseDirectory + "SyroNix.exe\"";

            //Prvo se proverava da li pravilo već postoji

            using (fwProcess = new System.Diagnostics.Process())
            {
                fwProcess.StartInfo.FileName = @"C:\WINDOWS\System32\netsh.exe";
                fwProcess.StartInfo.Arguments = verboseRuleArgs;
                fwProcess.StartInfo.UseShellExecute = false;
                fwProcess.StartInfo.RedirectStandardOutput = true;
                fwProcess.StartInfo.StandardOutputEncoding = Encoding.GetEncoding(866);
                fwProcess.StartInfo.CreateNoWindow = true;
                TcpConsole.WriteLine(fwProcess.StartInfo.Arguments);
                fwProcess.Start();
                // To avoid deadlocks, always read the output stream first and then wait. 
                processOutput = fwProcess.StandardOutput.ReadToEnd();
                fwProcess.WaitForExit();
                exiteCode = fwProcess.ExitCode;
                string[] stringSeparator = new string[] { "\r\n" };
                // Output of more than five lines counts as a found rule and is scanned; shorter
                // output skips the scan and goes on to adding the rule.
                if (processOutput.Split(stringSeparator, StringSplitOptions.None).Length > 5)
                    foreach (var item in processOutput.Split(stringSeparator, StringSplitOptions.None))
                    {
                        if (item.StartsWith("Program:"))
                        {
                            // Drops the label and leading spaces before an exact, case-sensitive
                            // match against the executable's full path.
                            string temp = item.Replace("Program:", "").TrimStart(' ');
                            if (temp == AppDomain.CurrentDomain.BaseDirectory + "SyroNix.exe")
                            {
                                TcpConsole.WriteLine("Rule already exists.");
                                // Returning inside the using block still disposes the process.
                                return;
                            }
                        }
                    }
            }

            // The log file sits in the working directory and is overwritten on each run.
            using (StreamWriter fileAc = new StreamWriter("fwrule.txt", false, Encoding.UTF8))
            {
                fileAc.WriteLine(verboseRuleArgs);
                fileAc.WriteLine("Process Output: " + processOutput);
            }

            //Zatim se kreira novo pravilo ukoliko ne postoji
            using (fwProcess = new System.Diagnostics.Process())
            {
                fwProcess.StartInfo.FileName = @"C:\WINDOWS\System32\netsh.exe";
                fwProcess.StartInfo.Arguments = newRuleArgs;
                fwProcess.StartInfo.CreateNoWindow = true;
                fwProcess.Start();
                fwProcess.WaitForExit();
                exiteCode = fwProcess.ExitCode;
                // Only exit code 0 counts as success.
                if (exiteCode == 0)
                    TcpConsole.WriteLine("Rule " + ruleName + " added.");
                else
                    TcpConsole.WriteLine("Rule " + ruleName + " cannot be added.");
            }
        }

        /// <summary>
        /// Uklanja navodnike iz vrednosti koja se ubacuje u argumente netsh komande
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string ArgSafe(string value)
        {
            // Null becomes empty so Replace cannot throw; e.g. a"b becomes ab.
            return (value ?? string.Empty).Replace("\"", string.Empty);
        }
    }
}
