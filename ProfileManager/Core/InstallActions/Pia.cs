/*
 * Lists the Pia choices: None or one of three releases.
 */
using Microsoft.Win32;
using Setup.Core.InstallActions;
using Setup.Enums;

namespace Setup.Core.InstallActions
{
    public enum Pia
    {
        None,
        Pia2007,
        Pia2010,
        Pia2013
    }
}
