/*
 * An option for a robot chat program selector.
 */
namespace LANTAVO.Desktop.Components.IM
{
    internal class RobotChatProgramSelectInfo
    {
        public string DisplayName { get; set; }

        /// <summary>
        /// List controls show DisplayName through this override.
        /// </summary>
        public override string ToString()
        {
            return DisplayName;
        }
    }
}
