/*
 * Opens the window for remotely controlling another device, keeping at most one such window per
 * user and machine pair in a static concurrent dictionary. A request for a pair that already has a
 * window shows and restores that window instead of creating another. The window's Closed handler
 * removes its entry, so the next request builds a fresh one. Requests that target the device id
 * read from configuration are refused with an error message.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Windows;
using LANTAVO.Desktop.Components.Core.Control;
using LANTAVO.Desktop.Core.Aiopskit;
using LANTAVO.Desktop.RestfulService.UserV2.Model;

namespace LANTAVO.Desktop.Module.Operation.Aiops
{
    /// <summary>
    /// 远程协助窗口帮助类，修改时尽量保持 ShowRemoteConntectMasterWindow 方法签名不变
    /// </summary>
    public static class RemoteConnectWindowHelper
    {
        private static ConcurrentDictionary<string, Window> _shownWindowDic = new ConcurrentDictionary<string, Window>();            

        /// <summary>
        /// Unpacks the device mapping's fields in the order the full overload expects.
        /// </summary>
        public static void ShowRemoteConntectMasterWindow(Window owner, UserAiopsDeviceMapping uadm)
        {
            ShowRemoteConntectMasterWindow(owner
                    , uadm.DeviceId
                    , uadm.DeviceName
                    , uadm.IpAddress
                    , uadm.UserName
                    , uadm.UserAccount
                    , uadm.UserId
                    , uadm.MachineName
                    , uadm.IsNobody);
        }       

        public static void ShowRemoteConntectMasterWindow(Window owner, string deviceId, string deviceName, string ipAddress, string userName, string userAccount, string userId, string machineName, bool isNobody)
        {
            string masterDeviceId;
            // The returned success flag is not checked; only the out value is compared with the
            // target device id.
            AiopskitHelper.TryGetAiopskitDeviceIdByConfig(out masterDeviceId);
            if (deviceId == masterDeviceId)
            {
                ScpMessageBox.Show(owner.TryFindResource("NotRemoteControlSelf") as string, System.Windows.MessageBoxImage.Error);
                return;
            }

            var key = GetDicKey(userId, machineName);
            // The factory runs only when nothing is stored under the key, so a second request for
            // the same user and machine reuses the existing window.
            Window window = _shownWindowDic.GetOrAdd(key, (k) =>
            {
                return CreateRemoteConntectMasterWindow(owner, deviceName, ipAddress, userName, userAccount, userId, machineName, isNobody);
            });
            window.Show();
            // Restores the window if the user had minimized it.
            window.WindowState = WindowState.Normal;
        }

        private static RemoteConnectMasterWindow CreateRemoteConntectMasterWindow(Window owner, string deviceName, string ipAddress, string userName, string userAccount, string userId, string machineName, bool isNobody)
        {
            RemoteConnectMasterWindow window = new RemoteConnectMasterWindow(deviceName + "（" + ipAddress + "）", userName, userAccount, userId, machineName, isNobody);
            window.Owner = owner;
            // Removes the entry under the key rebuilt from the closed window's ControlledUserId
            // and ControlledResourceKey, so a later request can create a new window.
            window.Closed += (s, e) =>
            {
                if (!(s is RemoteConnectMasterWindow))
                {
                    return;
                }

                var wnd = s as RemoteConnectMasterWindow;
                Window tempVal;
                var key = GetDicKey(wnd.ControlledUserId, wnd.ControlledResourceKey);
                _shownWindowDic.TryRemove(key, out tempVal);
            };
            return window;
        }

        private static string GetDicKey(string userId, string machineName)
        {
            // User id u1 and machine name pc give the key u1_pc. A null part joins as an empty
            // string, giving u1_.
            return string.Join("_", new string[] { userId, machineName });
        }
    }
}
