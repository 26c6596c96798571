/*
 * Contract for showing timed, themed tips, reporting clicks on a tip and closing every open tip.
 */
using System;

namespace LANTAVO.Desktop.Components.Common
{
    public interface ITipService
    {
        void Show(string tipTitle, string theme, int sleepsSeconds);

        event EventHandler<EventArgs> MessageClicked;

        void CloseALL();
    }
}
