using System;

namespace Setup.Core
{
    /// <summary>
    /// Command line switches of the setup / profile manager
    /// <para>--silent, --passive, --repair, --uninstall, --administrative, --noprofile, --newprofile, --wait</para>
    /// </summary>
    public class Arguments
    {
        public const string Silent = "--silent";
        public const string Passive = "--passive";
        public const string Repair = "--repair";
        public const string Uninstall = "--uninstall";
        public const string AdministrativeInstall = "--administrative";
        public const string NoProfile = "--noprofile";
        public const string NewProfile = "--newprofile";
        public const string Wait = "--wait";

        public Arguments()
            : this(Environment.GetCommandLineArgs())
        {
        }

        /// <summary>
        /// Each argument is trimmed and lowercased before matching, so " --SILENT " counts. Unknown
        /// arguments are ignored, including the program path that Environment.GetCommandLineArgs
        /// puts first, and repeats are harmless. A null array leaves every switch false.
        /// </summary>
        public Arguments(string[] args)
        {
            if (args == null)
            {
                return;
            }

            foreach (string arg in args)
            {
                switch (arg.Trim().ToLowerInvariant())
                {
                    case Silent:
                        ArgSilent = true;
                        break;
                    case Passive:
                        ArgPassive = true;
                        break;
                    case Repair:
                        ArgRepair = true;
                        break;
                    case Uninstall:
                        ArgUninstall = true;
                        break;
                    case AdministrativeInstall:
                        ArgAdministrativeInstall = true;
                        break;
                    case NoProfile:
                        ArgNoProfile = true;
                        break;
                    case NewProfile:
                        ArgNewProfile = true;
                        break;
                    case Wait:
                        ArgWait = true;
                        break;
                }
            }
        }

        /// <summary>
        /// No user interface at all
        /// </summary>
        public bool ArgSilent { get; private set; }

        /// <summary>
        /// Progress only, no questions
        /// </summary>
        public bool ArgPassive { get; private set; }

        public bool ArgRepair { get; private set; }

        public bool ArgUninstall { get; private set; }

        public bool ArgAdministrativeInstall { get; private set; }

        /// <summary>
        /// Do not import the created profile into Outlook at the end
        /// </summary>
        public bool ArgNoProfile { get; private set; }

        /// <summary>
        /// Start as profile manager: create a new Outlook profile for the installed connector
        /// </summary>
        public bool ArgNewProfile { get; private set; }

        /// <summary>
        /// Wait until Outlook, which started the profile manager, has quit
        /// </summary>
        public bool ArgWait { get; private set; }
    }
}
