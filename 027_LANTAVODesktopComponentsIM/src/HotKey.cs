/*
 * Registers a global key combination for the calling thread and routes WM_HOTKEY messages back to
 * the matching HotKey. The first registration hooks a static filter into ComponentDispatcher.
 * Every instance is stored by its Id, and the filter looks up the pressed key by the message's
 * wParam.
 */
using LANTAVO.Desktop.Core;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Input;
using System.Windows.Interop;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// A system-wide hot key: registered with the thread's message loop, it calls Action when pressed.
    /// </summary>
    public class HotKey
    {
        private const int WM_HOTKEY = 0x0312;

        /// <summary>
        /// Shared by all instances and created on the first Register; a later HotKey with the same
        /// key and modifiers replaces the earlier entry.
        /// </summary>
        private static Dictionary<int, HotKey> _dictHotKeyToCallBackProc;

        [DllImport("user32.dll")]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        public HotKey(Key k, KeyModifier keyModifiers, Action<HotKey> action, bool register = true)
        {
            Key = k;
            KeyModifiers = keyModifiers;
            Action = action;
            if (register)
            {
                Register();
            }
        }

        public Key Key { get; private set; }

        public KeyModifier KeyModifiers { get; private set; }

        public Action<HotKey> Action { get; private set; }

        public int Id { get; private set; }

        private bool Register()
        {
            int virtualKeyCode = KeyInterop.VirtualKeyFromKey(Key);
            // Packs the modifiers above the virtual key: key code 0x41 with modifiers value 3
            // gives 0x30041.
            Id = virtualKeyCode + ((int)KeyModifiers * 0x10000);
            // With no window handle, the system posts WM_HOTKEY to this thread's message queue,
            // where ComponentDispatcher sees it.
            bool result = RegisterHotKey(IntPtr.Zero, Id, (uint)KeyModifiers, (uint)virtualKeyCode);

            if (_dictHotKeyToCallBackProc == null)
            {
                _dictHotKeyToCallBackProc = new Dictionary<int, HotKey>();
                ComponentDispatcher.ThreadFilterMessage += ComponentDispatcherThreadFilterMessage;
            }
            _dictHotKeyToCallBackProc[Id] = this;
            return result;
        }

        private static void ComponentDispatcherThreadFilterMessage(ref MSG msg, ref bool handled)
        {
            if (handled || msg.message != WM_HOTKEY)
            {
                return;
            }
            HotKey hotKey;
            if (_dictHotKeyToCallBackProc.TryGetValue((int)msg.wParam, out hotKey))
            {
                if (hotKey.Action != null)
                {
                    hotKey.Action.Invoke(hotKey);
                }
                handled = true;
            }
        }
    }
}
