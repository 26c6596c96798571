/*
 * Base for commands built from a type string and a space-separated argument string. Subclasses
 * override Execute and invoke the public handler fields to ask the host for navigation, popups,
 * coupon login or registration, and user switches.
 */
using System;
using System.Windows;
using LANTAVO.Desktop.Core.Events;
using LANTAVO.Common.Command;

namespace LANTAVO.Desktop.Core.Command
{
    public abstract class Command
    {
        /// <summary>
        /// These are public delegate fields, not events, so any holder can invoke or replace them;
        /// each stays null until assigned.
        /// </summary>
        public EventHandler<ModuleNavigateEventArgs> ModuleNavigateRequired;
        public EventHandler<MessagePopupEventArgs> MessagePopupRequired;
        public EventHandler<CommandExecutedEventArgs> Excecuted;

        public EventHandler<EventArgs> CouponLoginRequired;
        public EventHandler<RegisterCouponEventArgs> CouponRegisterRequired;
        public EventHandler<SwitchUserByWindowArgs> SwitchUserByWindow;

        private bool isRegister;

        public string CommandType { get; set; }
        public string Args { get; set; }
        public virtual void Execute(Window owner = null)
        {
        }

        public bool IsRegister
        {
            get { return isRegister; }
            set { isRegister = value; }
        }

        protected bool TryParseArgsToCommandArgs(out CommandArgs commandArgs)
        {
            var parametersStr = Args;
            if (string.IsNullOrWhiteSpace(parametersStr))
            {
                commandArgs = null;
                return false;
            }

            // Splitting on single spaces turns "a  b" into "a", "" and "b". It also breaks quoted
            // values that contain spaces before CommandLine.Parse sees them.
            var strArray = parametersStr.Split(' ');
            if (strArray.Length == 0)
            {
                commandArgs = null;
                return false;
            }

            commandArgs = CommandLine.Parse(strArray);
            return true;
        }
    }
}
