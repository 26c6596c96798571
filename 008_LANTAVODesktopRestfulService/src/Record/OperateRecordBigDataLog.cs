/*
 * Models the payload sent to the operate-record upload address: each OperateRecordBigDataLog pairs
 * a header with a string body, and RecordService.OperateRecord_BigDataLog posts a list of them.
 * OperateRecordBigDataBody and OperateRecordBigDataDataContent supply defaults for the upload
 * model and the tracking fields. Nothing here links those two classes to body, so the caller fills
 * body.
 */
using System;

namespace LANTAVO.Desktop.RestfulService.Record
{
    /// <summary>
    /// 大数据操作记录日志
    /// </summary>
    public class OperateRecordBigDataLog
    {
        /// <summary>
        /// Creating the header here means a new log already carries the default header values, and
        /// headers stays non-null unless it is later set to null.
        /// </summary>
        public OperateRecordBigDataLog()
        {
            headers = new OperateRecordBigDataHeader();
        }
        public OperateRecordBigDataHeader headers
        {
            get;
            set;
        }
        /// <summary>
        /// body is a string, so any structured content has to be turned into text before it is
        /// assigned.
        /// </summary>
        public string body
        {
            get;
            set;
        }
    }
    /// <summary>
    /// 大数据操作记录日志--头部
    /// </summary>
    public class OperateRecordBigDataHeader
    {
        /// <summary>
        /// Each new header gets fixed node host names and SourceType "JSON", and callers override
        /// them by setting the properties.
        /// </summary>
        public OperateRecordBigDataHeader()
        {
            namenode = "namenode.example.com";
            datanode = "random_datanode.example.com";
            SourceType = "JSON";
        }
        public string namenode
        {
            get;
            set;
        }
        public string datanode
        {
            get;
            set;
        }
        public string SourceType
        {
            get;
            set;
        }
    }

    /// <summary>
    /// 大数据操作记录日志--body
    /// </summary>
    public class OperateRecordBigDataBody
    {
        /// <summary>
        /// Defaults are model code "OtherStabilityLog", empty device and config ids, and eid 0.
        /// dataContent and collectedTime stay null until set.
        /// </summary>
        public OperateRecordBigDataBody()
        {
            uploadDataModelCode = "OtherStabilityLog";
            deviceId = "";
            eid = 0;
            collectConfigId = "";
        }
        /// <summary>
        /// 采集内容
        /// </summary>
        public string dataContent { get; set; }
        /// <summary>
        /// 模块代码
        /// </summary>
        public string uploadDataModelCode { get; set; }
        /// <summary>
        /// 设备ID
        /// </summary>
        public string deviceId { get; set; }
        /// <summary>
        /// 环境ID
        /// </summary>
        public Int64 eid { get; set; }
        /// <summary>
        /// 采集时间
        /// </summary>
        public string collectedTime { get; set; }
        /// <summary>
        /// 增量采集配置ID
        /// </summary>
        public string collectConfigId { get; set; }
    }

    /// <summary>
    /// Holds the tracking fields of one record. Every field except dw_bl_custom_field gets a value
    /// in the constructor, mostly "unknown", so an unset field still serializes with a value.
    /// </summary>
    public class OperateRecordBigDataDataContent
    {
        public OperateRecordBigDataDataContent()
        {
            dw_bl_kind = "stability";
            dw_bl_type = "other";
            dw_bl_ip_address = "unknown";
            dw_bl_device = "Computer";
            dw_bl_browser = "unknown";
            dw_bl_browser_version = "unknown";
            dw_bl_os_version = "unknown";
            dw_bl_network_system = "unknown";
            dw_bl_traceid = "unknown";
            dw_bl_uid = "unknown";
            dw_bl_sid = "unknown";
            dw_bl_pv_id = "unknown";
            dw_bl_vp = "unknown";
            dw_bl_sr = "unknown";
            dw_bl_host = "unknown";
            dw_bl_hash = "unknown";
            dw_bl_protocol = "unknown";
            // The start time is taken once, in UTC, when the object is built and not when it is
            // sent. The string has no zone marker, so readers have to know it is UTC.
            dw_bl_begin = System.DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
            dw_bl_pid = "SCP@YOUR_APP_ID";
            dw_bl_app = "SCP";
            // The two Int64 ids default to 0 because they cannot hold "unknown".
            dw_bl_eid = 0;
            dw_bl_user_sid = 0;
        }
        public string dw_bl_kind { get; set; }
        public string dw_bl_type { get; set; }
        public string dw_bl_ip_address { get; set; }
        public string dw_bl_device { get; set; }
        public string dw_bl_browser { get; set; }
        public string dw_bl_browser_version { get; set; }
        public string dw_bl_os_version { get; set; }
        public string dw_bl_network_system { get; set; }
        public string dw_bl_traceid { get; set; }
        public string dw_bl_uid { get; set; }
        public string dw_bl_sid { get; set; }
        public string dw_bl_pv_id { get; set; }
        public string dw_bl_vp { get; set; }
        public string dw_bl_sr { get; set; }
        public string dw_bl_host { get; set; }
        public string dw_bl_hash { get; set; }
        public string dw_bl_protocol { get; set; }
        public string dw_bl_begin { get; set; }
        public string dw_bl_pid { get; set; }
        public string dw_bl_custom_field { get; set; }
        public string dw_bl_app { get; set; }
        public Int64 dw_bl_eid { get; set; }
        public Int64 dw_bl_user_sid { get; set; }
    }

}
