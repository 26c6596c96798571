// Stand-in for the auto-complete control library: the suggestion source the callers implement.
using System.Collections;

namespace LANTAVO.Desktop.Components.AutoCompleteTextBox.Editors
{
    public interface ISuggestionProvider
    {
        IEnumerable GetSuggestions(string filter);
    }
}
