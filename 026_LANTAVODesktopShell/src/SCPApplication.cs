/*
 * Implements ISCPApplication as a plain holder with no logic: the application context, user
 * session, communication center and the login and logout handlers are settable properties, so each
 * stays null until a caller assigns it.
 */
using LANTAVO.Desktop.Communication;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Session;
using System;

namespace LANTAVO.Desktop.Shell
{
    internal class SCPApplication : ISCPApplication
    {
        public EventHandler UserLogouted { get; set; }
        public EventHandler UserLogined { get; set; }

        public ApplicationContext ApplicationContext
        {
            get; set;
        }

        public UserSession UserSession
        {
            get; set;
        }

        public CommunicationCenter CommunicationCenter
        {
            get; set;
        }
    }
}
