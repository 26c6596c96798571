/*
 * Event data that carries the selected quick phrase.
 */
using LANTAVO.Desktop.MessageCenter;
using System;

namespace LANTAVO.Desktop.Components.IM
{
    public class QuickPhraseEventArgs : EventArgs
    {
        public QuickPhrase QuickPhrase { get; set; }
    }
}
