/*
 * Data shapes for VNC remote-control connections. RemoteVNCResponseBase carries the endpoint,
 * ports, repeater and admin credentials, and RemoteVNCViewerResponse extends it with server-side
 * user details and controlled-end details. VNCConnectionInfo records one connection, with both the
 * main-control and controlled ends described, and VNCServerWaitInfo holds what is kept while
 * waiting for the other side to connect. All members are plain get/set properties with no logic.
 * Names such as ESId, RepeaterId, ServiceRegion and VNCSafeLevel recur across the classes.
 */
using System;
using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.Remote.Model {

    /// <summary>
    /// VNC回應包
    /// </summary>
    public class RemoteVNCResponseBase : ResponseBase
    {
        public string AdminId { get; set; }

        public string AdminPwd { get; set; }

        public string Id { get; set; }

        public string IP { get; set; }

        /// <summary>
        /// Port and WebPort are separate integers; either one stays 0 if the response does not set
        /// it.
        /// </summary>
        public int Port { get; set; }

        public string RepeaterId { get; set; }

        public int WebPort { get; set; }

        public string ServiceRegion { get; set; }

        /// <summary>
        /// The repeater ids are a list that stays null unless set.
        /// </summary>
        public List<string> ConnectedRepeaterIds { get; set; }

        public string VNCSafeLevel { get; set; }
    }

    /// <summary>
    /// VNCViewer要使用的回應包
    /// </summary>
    public class RemoteVNCViewerResponse : RemoteVNCResponseBase
    {
        #region VNC連線相關

        public string ESId { get; set; }

        public string Nickname { get; set; }

        /// <summary>
        /// Server端登入時間
        /// </summary>
        public DateTime ServerLoginTime { get; set; }

        /// <summary>
        /// Server端使用者
        /// </summary>
        public string ServerUser { get; set; }

        /// <summary>
        /// Server端使用者型態
        /// </summary>
        public int ServerUserType { get; set; }

        /// <summary>
        /// 控制端是否是安控平台發動的(給行銷連過來的)
        /// </summary>
        public bool IsZentelixConnection { get; set; }

        /// <summary>
        /// 被控端設備名稱
        /// </summary>
        public string ControlledEndDeviceName { get; set; }

        /// <summary>
        /// 被控端IP
        /// </summary>
        public string ControlledEndIP { get; set; }

        /// <summary>
        /// 被控端VNC版本
        /// </summary>
        public string ControlledEndVNCVersion { get; set; }

        public string VNCSafeLevel { get; set; }

        #endregion VNC連線相關
    }

    /// <summary>
    /// 連線狀態
    /// </summary>
    public class VNCConnectionInfo
    {
        /// <summary>
        /// Start and end times are plain strings here, unlike the DateTime ServerLoginTime in the
        /// viewer response, so any parsing or formatting falls to the code that reads them.
        /// </summary>
        public string EndTime { get; set; }

        public string ESId { get; set; }

        /// <summary>
        /// This is nullable, so an absent value is kept apart from false; ServerUserType below is
        /// nullable too, while the other classes use a plain int.
        /// </summary>
        public bool? NeedDeleteServerWait { get; set; }

        public string RepeaterId { get; set; }

        public string SeqId { get; set; }

        /// <summary>
        /// VNC閘道Server端使用者
        /// </summary>
        public string ServerUser { get; set; }

        /// <summary>
        /// VNC閘道Server端使用者型態
        /// </summary>
        public int? ServerUserType { get; set; }

        public string StartTime { get; set; }

        public string Viewer { get; set; }

        public string VNCId { get; set; }
        /// <summary>
        /// 中繼器地區，依"/"分隔
        /// </summary>
        public string ServiceRegion { get; set; }
        /// <summary>
        /// 被控端設備名稱
        /// </summary>
        public string ControlledEndDeviceName { get; set; }
        /// <summary>
        /// 被控端IP
        /// </summary>
        public string ControlledEndIP { get; set; }
        /// <summary>
        /// 被控端VNC版本
        /// </summary>
        public string ControlledEndVNCVersion { get; set; }
        /// <summary>
        /// 主控端設備名稱
        /// </summary>
        public string MainControlDeviceName { get; set; }
        /// <summary>
        /// 主控端IP
        /// </summary>
        public string MainControlIP { get; set; }
        /// <summary>
        /// 主控端VNC版本
        /// </summary>
        public string MainControlVNCVersion { get; set; }

        public string VNCSafeLevel { get; set; }
    }

    /// <summary>
    /// VNC連線等候的訊息，暫存等待對方連線
    /// </summary>
    public class VNCServerWaitInfo
    {
        public string ESId { get; set; }

        /// <summary>
        /// 中控用，決定遠端控制連線模式
        /// mode = 0 無門檻模式。有下載也有被控連任何人都能控制。
        /// mode = 1 被控輸入搜尋單號模式。有下載但控制必須輸入搜尋單號中的一個才能控制
        /// mode = 9 隱形模式。沒有提供vnc.。純粹連線，不用被控輸入搜尋單號
        /// </summary>
        public int Mode { get; set; }

        /// <summary>
        /// RepeaterArea is an int while ServiceRegion is a string; they stay 0 and null unless set.
        /// </summary>
        public int RepeaterArea { get; set; }

        public string RepeaterId { get; set; }

        public string ServerUser { get; set; }

        public int ServerUserType { get; set; }

        public string VNCId { get; set; }

        public string VNCPw { get; set; }

        public string ServiceRegion { get; set; }

        /// <summary>
        /// This list has the same shape as ConnectedRepeaterIds in RemoteVNCResponseBase.
        /// </summary>
        public List<string> ConnectedRepeaterIds { get; set; }

        /// <summary>
        /// 被控端設備名稱
        /// </summary>
        public string ControlledEndDeviceName { get; set; }
        /// <summary>
        /// 被控端IP
        /// </summary>
        public string ControlledEndIP { get; set; }
        /// <summary>
        /// 被控端VNC版本
        /// </summary>
        public string ControlledEndVNCVersion { get; set; }

        /// <summary>
        /// VNCSafeLevel is a string in every class that carries it, so these types place no limit
        /// on its values.
        /// </summary>
        public string VNCSafeLevel { get; set; }
    }
}
