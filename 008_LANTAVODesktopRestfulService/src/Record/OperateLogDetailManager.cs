/*
 * Times operations by type. BeginOperator stores an OperateLogDetail with a start time under the
 * type's name. EndOperator removes that detail, stamps the end time and extra info, and passes the
 * JSON to RecordLogWriteHelper.AddOperationLog. All state is one static concurrent dictionary, so
 * each type has at most one open record, and starting a type again first closes and writes the
 * earlier one.
 */
using Zentelix.EsClient.Appilication;
using Newtonsoft.Json;
using LANTAVO.Common;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.Record
{
    public static class OperateLogDetailManager
    {
        private const string LOG_NAME = "OperateLogDetailManager";

        private static ConcurrentDictionary<string, OperateLogDetail> _operateTypeDic = new ConcurrentDictionary<string, OperateLogDetail>();

        private static EsCloudDateTimeService _esCloudDateTimeSrv =EsCloudDateTimeService.Instence(true);

        /// <summary>
        /// 开始某个类别行为操作记录
        /// </summary>
        /// <param name="type"></param>
        public static void BeginOperator(string id, OperateType type)
        {
            // The "G" format gives the enum member's name, so member X becomes key "X", the same
            // key EndOperator(OperateType) builds.
            string key = type.ToString("G");
            //如果存在同类的，结束
            OperateLogDetailManager.EndOperator(key);
            OperateLogDetail detail = new OperateLogDetail()
            {
                Id = id,
                StartTime = _esCloudDateTimeSrv.Now
            };
            _operateTypeDic.TryAdd(key, detail);
        }

        /// <summary>
        /// 结束某个类别行为操作记录
        /// </summary>
        /// <param name="type"></param>
        /// <param name="otherInfo"></param>
        public static void EndOperator(OperateType type, string otherInfo = null)
        {
            string key = type.ToString("G");
            EndOperator(key, otherInfo);
        }
        /// <summary>
        /// 结束某个类别行为操作记录
        /// </summary>
        /// <param name="type">操作类别</param>
        /// <param name="otherInfo"></param>
        public static void EndOperator(string type, string otherInfo = null)
        {
            OperateLogDetail detail;
            var key = type;
            // Because the entry is removed, a second End for the same type, or an End without a
            // Begin, finds nothing and writes nothing.
            if (_operateTypeDic.TryRemove(key, out detail))
            {
                detail.EndTime = _esCloudDateTimeSrv.Now;
                detail.OtherInfo = otherInfo;
             

              RecordLogWriteHelper.AddOperationLog(JsonHelper.SerializeObject(detail),key,LOG_NAME);
            }
        }

        /// <summary>
        /// 结束服务器所有类别行为操作记录
        /// </summary>
        public static void EndAllOperator()
        {
            // Keys returns a snapshot, so EndOperator can remove entries during this loop without
            // breaking the enumeration.
            foreach (var item in _operateTypeDic.Keys)
            {
                EndOperator(item);
            }
        }
    }
}
