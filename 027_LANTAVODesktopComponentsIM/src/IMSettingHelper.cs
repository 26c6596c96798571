using LANTAVO.Desktop.Core.Configuration;

namespace LANTAVO.Desktop.Components.IM
{
    /// <summary>
    /// The chat settings of the signed-in user (imSetting.xml): send key and screenshot options.
    /// </summary>
    internal static class IMSettingHelper
    {
        private static IMSettingService Service
        {
            get { return new IMSettingService(ChatConst.CurrentUser == null ? null : ChatConst.CurrentUser.UserId); }
        }

        public static IMSettingConfig IMSettingConfig
        {
            get { return Service.Read() ?? new IMSettingConfig(); }
        }

        public static void Write(IMSettingConfig config)
        {
            Service.Write(config);
        }
    }
}
