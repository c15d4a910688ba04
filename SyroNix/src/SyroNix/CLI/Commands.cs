/*
 * Keeps the command line's command names as one public list of upper-case strings, built once per
 * instance in the constructor. Nothing here parses, matches or runs a command; the list is plain
 * data for whatever reads it.
 */
using System.Collections.Generic;

namespace SyroNix.CLI
{
    /// <summary>
    /// The command line scheme: every command Commander.Command runs, in the upper-case form it is
    /// matched in. HELP prints this list.
    /// </summary>
    public class Commands
    {
        /// <summary>
        /// Public and writable, so a caller can change the list after construction. The entries are
        /// in ordinal alphabetical order, with "-?" first because '-' sorts before letters.
        /// </summary>
        public List<string> commands;

        public Commands()
        {
            // Several entries begin with another whole entry (CALL and CALL BYE, ACTIVE CM and
            // ACTIVE CM -R, IVR CALL and IVR CALLS). A lookup that compares only the start of the
            // typed text would match more than one. QUIT and EXIT also appear here, though
            // Core.CommandLoop handles both itself before handing a command on.
            commands = new List<string>()
            {
                "-?",
                "ACCOUNTS",
                "ACTIVATE CM",
                "ACTIVE CM",
                "ACTIVE CM -R",
                "BRALERIO STATE",
                "CALL",
                "CALL BYE",
                "CALL CANCEL",
                "CALL HOLD",
                "CALL REFER",
                "CALL UNHOLD",
                "CSV MAKE TEMPLATE",
                "CSV READ",
                "DEACTIVATE CM",
                "DEBUG LOG ITEM",
                "DEMO",
                "DNS LOOKUP",
                "EXIT",
                "FILE APPEND",
                "FILE SEND",
                "GET CALL",
                "GET CAUSES DIC",
                "GET DB INPUT",
                "GET DB TABLE FIELDS",
                "GET LIC",
                "GET STATES DIC",
                "GET SYNCHRO REQUESTS",
                "GET TIME DELTA",
                "HELP",
                "HR TIMER GET STATE",
                "HR TIMER START",
                "HR TIMER STOP",
                "IVR CALL",
                "IVR CALLS",
                "IVR SET DEFAULT",
                "MS CLEAR",
                "PARSE REASON",
                "PARSE WAV",
                "QUEUE GET ALL",
                "QUEUE GET ERRORS",
                "QUEUE GET FREE CM",
                "QUEUE GET IDLE",
                "QUEUE GET IN PROGRESS",
                "QUEUE GET STATE",
                "QUEUE GET SUCCESSFUL",
                "QUEUE GET UNSUCCESSFUL",
                "QUEUE GET WAITING",
                "QUEUE MAKE SAMPLE",
                "QUEUE OPEN",
                "QUIT",
                "REGISTER",
                "S0",
                "S1",
                "S2",
                "S3",
                "S64",
                "SCENARIO FROM WAV",
                "SCENARIO IN-MEMORY",
                "SCENARIO TEST",
                "SET LOG BY CAT",
                "SET LOG LEVEL",
                "SET P CHK OFF",
                "SET P CHK ON",
                "SIGNAL",
                "START ALL ITEMS",
                "START SELECTED ITEMS",
                "STOP ALL ITEMS",
                "STOP SELECTED ITEMS",
                "TEST AWS",
                "TEST MESSAGE VAR",
                "TEST POLLY",
                "TEST ROM",
                "TEST VS",
                "UNREGISTER",
                "UPLOAD DB INPUT",
                "WAV IN-MEMORY",
                "WS GET ALL CONNECTIONS",
            };
        }
    }
}
