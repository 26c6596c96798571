using System.Collections.Generic;

namespace LANTAVO.Desktop.Components.IM.Remote
{
    /// <summary>
    /// The choices RepeaterSelect lists. Each value is the resource key of the label; the same key
    /// with "1" appended is the tooltip.
    /// </summary>
    public static class RepeaterUtil
    {
        /// <summary>
        /// Repeater areas: 1 telecom and 2 mobile/unicom (CN); the others each belong to one service region.
        /// </summary>
        public static readonly IDictionary<int, string> RepeaterItems = new Dictionary<int, string>
        {
            { RepeteAreaDef.Chinese, "RepeaterTW" },
            { 1, "RepeaterTelecom" },
            { 2, "RepeaterMobile" },
            { RepeteAreaDef.SouthEastAsia, "RepeaterVN" },
            { RepeteAreaDef.Malaysia, "RepeaterMY" },
            { RepeteAreaDef.Thailand, "RepeaterTH" }
        };

        /// <summary>
        /// VNC start modes: false the service mode, true the multi mode (VNCStartByMultiMode).
        /// </summary>
        public static readonly IDictionary<bool, string> StartItems = new Dictionary<bool, string>
        {
            { false, "VNCModeService" },
            { true, "VNCModeMulti" }
        };
    }
}
