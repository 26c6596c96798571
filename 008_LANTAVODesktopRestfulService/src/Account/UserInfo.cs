/*
 * Holds a chat partner's details as plain properties. Only a change of Name is announced; changes
 * to the other properties raise nothing.
 */
using System;

namespace LANTAVO.Desktop.RestfulService.Account
{
    /// <summary>
    /// A chat partner's details; NameChanged is raised when Name takes a new value.
    /// </summary>
    public class UserInfo
    {
        private string name;

        public event EventHandler NameChanged;

        public string UserId { get; set; }

        public string UserName { get; set; }

        public string Name
        {
            get { return name; }
            set
            {
                // Assigning the current value again raises no event.
                if (name == value)
                {
                    return;
                }
                name = value;
                // Raised after the field changes, so handlers read the new name. With no listeners
                // nothing happens.
                NameChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public string NoteName { get; set; }

        public string Email { get; set; }

        public string Phone { get; set; }

        public string CellPhone { get; set; }

        public string CustomerName { get; set; }

        public string CustomerServiceCode { get; set; }
    }
}
