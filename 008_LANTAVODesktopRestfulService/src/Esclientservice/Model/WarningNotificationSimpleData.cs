/*
 * Holds one warning notification as returned in
 * NewServerWarningCountGetResponse.ServerWarningNotificationList. It records who the warning
 * belongs to, which host and metric raised it, how severe it is, and whether it is read or solved.
 * Every property only gets or sets its private backing field, with no checks or conversions, so
 * any value the caller or deserializer supplies is kept as is. All members are strings except
 * WarningTime, which is a DateTime.
 */
using System;

namespace LANTAVO.Desktop.RestfulService.Esclientservice.Model
{
    public class WarningNotificationSimpleData
    {
        /// <summary>
        /// 编码
        /// </summary>
        string id;

        /// <summary>
        /// 客户代号
        /// </summary>
        string customerCode;

        /// <summary>
        /// 客户名称
        /// </summary>
        string customerName;

        /// <summary>
        /// 预警时间
        /// </summary>
        DateTime warningTime;

        /// <summary>
        /// 主机名
        /// </summary>
        string serverName;

        /// <summary>
        /// 主机角色
        /// </summary>
        string serverRole;

        /// <summary>
        /// 预警主机名
        /// </summary>
        string warningServerName;

        /// <summary>
        /// 预警指标名称 
        /// </summary>
        string typeKey;

        /// <summary>
        /// 预警指标代码 
        /// </summary>
        string field;

        /// <summary>
        /// 预警级别
        /// </summary>
        string warningLevel;

        /// <summary>
        /// 预警级别数值
        /// </summary>
        string warningLevelNum;

        /// <summary>
        /// 来源数据编码
        /// </summary>
        string dataId;

        /// <summary>
        /// 产品料号
        /// </summary>
        string productCode;

        /// <summary>
        /// 主机名
        /// </summary>
        string deviceName;

        /// <summary>
        /// 资产类别
        /// </summary>
        string assetCategory;

        /// <summary>
        /// 通知类型
        /// </summary>
        string snmpType;

        /// <summary>
        /// 预警状态是否已读
        /// </summary>
        string isRead;

        /// <summary>
        /// 预警状态 unsolved / solved
        /// </summary>
        string status;

        /// <summary>
        /// snmp项次
        /// </summary>
        string deviceItem;

        /// <summary>
        /// 序号
        /// </summary>
        string seqId;

        /// <summary>
        /// 预警编码
        /// </summary>
        public string Id
        {
            // If the response has no id, this stays null; nothing here generates one.
            get
            {
                return id;
            }

            set
            {
                id = value;
            }
        }

        /// <summary>
        /// 客户代号
        /// </summary>
        public string CustomerCode
        {
            get
            {
                return customerCode;
            }

            // Nothing ties CustomerCode to the service code the warnings were requested with.
            set
            {
                customerCode = value;
            }
        }

        /// <summary>
        /// 客户名称
        /// </summary>
        public string CustomerName
        {
            get
            {
                return customerName;
            }

            set
            {
                customerName = value;
            }
        }

        /// <summary>
        /// 预警时间
        /// </summary>
        public DateTime WarningTime
        {
            // DateTime is a value type, so an instance that was never given a time reports
            // DateTime.MinValue rather than null.
            get
            {
                return warningTime;
            }

            // Stores the DateTime without changing its Kind or time zone.
            set
            {
                warningTime = value;
            }
        }

        /// <summary>
        /// 主机名
        /// </summary>
        public string ServerName
        {
            get
            {
                return serverName;
            }

            // ServerName, WarningServerName and DeviceName are three separate fields, and setting
            // one leaves the others unchanged.
            set
            {
                serverName = value;
            }
        }

        /// <summary>
        /// 主机角色
        /// </summary>
        public string ServerRole
        {
            get
            {
                return serverRole;
            }

            set
            {
                serverRole = value;
            }
        }

        /// <summary>
        /// 预警主机名字段
        /// </summary>
        public string WarningServerName
        {
            get
            {
                return warningServerName;
            }

            set
            {
                warningServerName = value;
            }
        }

        /// <summary>
        /// 预警指标名称 
        /// </summary>
        public string TypeKey
        {
            get
            {
                return typeKey;
            }

            // Stored independently of Field; nothing here checks that the name and the code belong
            // together.
            set
            {
                typeKey = value;
            }
        }

        /// <summary>
        /// 预警指标代码 
        /// </summary>
        public string Field
        {
            get
            {
                return field;
            }

            set
            {
                field = value;
            }
        }

        /// <summary>
        /// 预警级别
        /// </summary>
        public string WarningLevel
        {
            // Holds the level name as text. GetEarlyWarningByProductCode asks the server for
            // Fatal, and a comparison with == against that value is case-sensitive.
            get
            {
                return warningLevel;
            }

            set
            {
                warningLevel = value;
            }
        }

        /// <summary>
        /// 预警级别数值
        /// </summary>
        public string WarningLevelNum
        {
            // WarningLevelNum is a string, so comparing or sorting levels by it is textual: "10"
            // orders before "9" unless the caller parses it to a number first.
            get
            {
                return warningLevelNum;
            }

            set
            {
                warningLevelNum = value;
            }
        }

        /// <summary>
        /// snmp共享内存数据id字段
        /// </summary>
        public string DataId
        {
            get
            {
                return dataId;
            }

            set
            {
                dataId = value;
            }
        }

        /// <summary>
        /// 产品料号
        /// </summary>
        public string ProductCode
        {
            get
            {
                return productCode;
            }

            // Only the setter writes this field; the productCode filter in the request does not
            // fill it.
            set
            {
                productCode = value;
            }
        }

        /// <summary>
        /// 主机名
        /// </summary>
        public string DeviceName
        {
            get
            {
                return deviceName;
            }

            set
            {
                deviceName = value;
            }
        }

        /// <summary>
        /// 资产类别
        /// </summary>
        public string AssetCategory
        {
            get
            {
                return assetCategory;
            }

            set
            {
                assetCategory = value;
            }
        }

        /// <summary>
        /// 通知类型
        /// </summary>
        public string SnmpType
        {
            get
            {
                return snmpType;
            }

            set
            {
                snmpType = value;
            }
        }

        /// <summary>
        /// 预警状态是否已读
        /// </summary>
        public string IsRead
        {
            // IsRead is a string, not a bool, so a check must compare text rather than test it
            // directly; null means the value was never set.
            get
            {
                return isRead;
            }

            set
            {
                isRead = value;
            }
        }

        /// <summary>
        /// 预警状态unsolved solved 
        /// </summary>
        public string Status
        {
            // Plain text, not an enum. GetEarlyWarningByProductCode requests status=unsolved, and
            // any other string the server sends is stored unchanged.
            get
            {
                return status;
            }

            set
            {
                status = value;
            }
        }

        /// <summary>
        /// snmp项次
        /// </summary>
        public string DeviceItem
        {
            get
            {
                return deviceItem;
            }

            set
            {
                deviceItem = value;
            }
        }

        /// <summary>
        /// 序列号
        /// </summary>
        public string SeqId
        {
            // Kept as a string, so a sequence number with leading zeros keeps them.
            get
            {
                return seqId;
            }

            set
            {
                seqId = value;
            }
        }
    }
}
