using System.Runtime.CompilerServices;
using System.Windows;

namespace LANTAVO.Desktop.Components.Core.Control
{
    /// <summary>
    /// Puts a window into full screen (no frame, maximised, topmost) and back, restoring the
    /// style, size mode, state and topmost flag it had before.
    /// </summary>
    public static class FullScreenHelper
    {
        private class SavedState
        {
            public WindowStyle Style;
            public ResizeMode ResizeMode;
            public WindowState State;
            public bool Topmost;
        }

        private static readonly ConditionalWeakTable<Window, SavedState> _saved = new ConditionalWeakTable<Window, SavedState>();

        public static bool IsFullscreen(Window window)
        {
            SavedState state;
            return _saved.TryGetValue(window, out state);
        }

        public static void GoFullscreen(Window window)
        {
            if (IsFullscreen(window))
            {
                return;
            }
            _saved.Add(window, new SavedState
            {
                Style = window.WindowStyle,
                ResizeMode = window.ResizeMode,
                State = window.WindowState,
                Topmost = window.Topmost
            });
            window.WindowStyle = WindowStyle.None;
            window.ResizeMode = ResizeMode.NoResize;
            // Maximising again from Normal makes a frameless window cover the whole screen.
            window.WindowState = WindowState.Normal;
            window.WindowState = WindowState.Maximized;
            window.Topmost = true;
        }

        public static void ExitFullscreen(Window window)
        {
            SavedState state;
            if (!_saved.TryGetValue(window, out state))
            {
                return;
            }
            _saved.Remove(window);
            window.Topmost = state.Topmost;
            window.WindowStyle = state.Style;
            window.ResizeMode = state.ResizeMode;
            window.WindowState = state.State;
        }
    }
}
