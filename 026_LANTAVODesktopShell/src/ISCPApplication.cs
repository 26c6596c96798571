/*
 * Declares what an application object exposes, all settable: logout and login event handlers, the
 * application context, the user session and the communication center.
 */
using System;
using LANTAVO.Desktop.Communication;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Session;

namespace LANTAVO.Desktop.Shell
{
    public interface ISCPApplication
    {
        EventHandler UserLogouted { get; set; }

        EventHandler UserLogined { get; set; }

        ApplicationContext ApplicationContext { get; set; }

        UserSession UserSession { get; set; }

        CommunicationCenter CommunicationCenter { get; set; }
    }
}
