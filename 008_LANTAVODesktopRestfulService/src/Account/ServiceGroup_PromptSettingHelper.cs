/*
 * Converts a waiting time in mm:ss form into seconds and checks one product's prompt rules against
 * it to produce a prompt level. Rules are filtered by exact product code, and each rule's start
 * and end comparisons are combined. A matching rule with order number 1, 2 or 3 sets the level.
 * Nothing is returned: the result reaches the caller only through the optional callback, which
 * runs in the finally block. Exceptions are caught and logged with the product code and waiting
 * time instead of being thrown.
 */
using LANTAVO.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace LANTAVO.Desktop.RestfulService.Account
{
    public static class ServiceGroup_PromptSettingHelper
    {
        /// <summary>
        /// 提示设置判断
        /// </summary>
        /// <param name="serviceGroupPromptSettingList">所有值由接口获取</param>
        /// <param name="productCode">产品代码</param>
        /// <param name="waitTime">等待时间</param>
        /// <param name="finalCallback">带回最后参数和状态</param>
        public static void PromptSetting(List<ServiceGroup_PromptSetting> serviceGroupPromptSettingList, String productCode, string waitTime, Action<string, int?> finalCallback = null)
        {
            // Ends as -1 when the waiting time is unusable or no rule matched, and 0 when the
            // product has no rules. Otherwise it holds the order number of a matching rule.
            int promptType = -1;//1--一级提示  2--二级提示 3--三级提示 其他值--无
            int waitTime_second = 0;
            try
            {
                // Splits on the ASCII colon. A null waitTime throws here; the catch logs it, and
                // the callback receives null and -1.
                string[] array = waitTime.Split(':');//原始数据格式： 00：00
                int tempMinute; int tempSec;
                if (array.Length == 2
                    && int.TryParse(array[0], out tempMinute)
                    && int.TryParse(array[1], out tempSec))
                {
                    // Example: "02:30" gives 2*60+30 = 150 seconds. Seconds above 59 are accepted,
                    // so "01:75" gives 135, and "-1:30" gives -30.
                    waitTime_second = (tempMinute * 60) + tempSec;//转换成秒
                }

                // Only a positive total is checked. "00:00", "abc" or a negative total skip every
                // rule.
                if (!string.IsNullOrWhiteSpace(waitTime)
                    && waitTime_second > 0)
                {
                    //查询出对应产品代码下的条件
                    List<ServiceGroup_PromptSetting> serviceGroupPromptSetting_TargetList = new List<ServiceGroup_PromptSetting>();
                    if (serviceGroupPromptSettingList != null)
                    {
                        // Uses string ==, so product codes must match exactly, including case. A
                        // null productCode matches rules whose ProductCode is also null.
                        serviceGroupPromptSetting_TargetList = serviceGroupPromptSettingList.FindAll(s => s.ProductCode == productCode);
                    }
                    //如果不存在设置的提示条件
                    if (serviceGroupPromptSetting_TargetList == null
                        || serviceGroupPromptSetting_TargetList.Count == 0)
                    {
                        //设置为正常
                        promptType = 0;
                    }

                    //如果条件存在
                    else
                    {
                        //暂时开始/结束条件状态
                        bool startConform = false; bool endConform = false; bool hasResule = false;
                        // Rules are visited in list order. A return inside the lambda only ends
                        // the current rule, so a later match overwrites an earlier one. The final
                        // level comes from the last matching rule numbered 1 to 3.
                        serviceGroupPromptSetting_TargetList.ForEach(p =>
                        {
                            // Reset for each rule so one rule's result cannot carry into the next.
                            startConform = false; endConform = false; hasResule = false;
                            if (p.StartCpTime.HasValue)
                            {
                                // The switch is case sensitive. An unknown or null operator leaves
                                // the condition false.
                                switch (p.StartCpOpr)
                                {
                                    case "gt": { if (waitTime_second > p.StartCpTime.GetValueOrDefault()) { startConform = true; } break; }
                                    case "ge": { if (waitTime_second >= p.StartCpTime.GetValueOrDefault()) { startConform = true; } break; }
                                    case "eq": { if (waitTime_second == p.StartCpTime.GetValueOrDefault()) { startConform = true; } break; }
                                    case "ne": { if (waitTime_second != p.StartCpTime.GetValueOrDefault()) { startConform = true; } break; }
                                    case "lt": { if (waitTime_second < p.StartCpTime.GetValueOrDefault()) { startConform = true; } break; }
                                    case "le": { if (waitTime_second <= p.StartCpTime.GetValueOrDefault()) { startConform = true; } break; }
                                    default: startConform = false; break;
                                }
                            }
                            if (p.EndCpTime.HasValue)
                            {
                                switch (p.EndCpOpr)
                                {
                                    case "gt": { if (waitTime_second > p.EndCpTime.GetValueOrDefault()) { endConform = true; } break; }
                                    case "ge": { if (waitTime_second >= p.EndCpTime.GetValueOrDefault()) { endConform = true; } break; }
                                    case "eq": { if (waitTime_second == p.EndCpTime.GetValueOrDefault()) { endConform = true; } break; }
                                    case "ne": { if (waitTime_second != p.EndCpTime.GetValueOrDefault()) { endConform = true; } break; }
                                    case "lt": { if (waitTime_second < p.EndCpTime.GetValueOrDefault()) { endConform = true; } break; }
                                    case "le": { if (waitTime_second <= p.EndCpTime.GetValueOrDefault()) { endConform = true; } break; }
                                    default: endConform = false; break;
                                }
                            }

                            //有逻辑操作符时进行自定义逻辑判断
                            if (p.LogicOpr != null)
                            {
                                //开始条件与结束条件都有的时候
                                if (p.StartCpTime.HasValue && p.EndCpTime.HasValue)
                                {
                                    // Example: start "ge" 120, "and", end "lt" 300, with waitTime
                                    // "02:30". Since 150 >= 120 and 150 < 300, the rule matches.
                                    // With "or", either side alone is enough.
                                    if ("and".Equals(p.LogicOpr))
                                    {
                                        if (startConform && endConform) { hasResule = true; }
                                    }
                                    else if ("or".Equals(p.LogicOpr))
                                    {
                                        if (startConform || endConform) { hasResule = true; }
                                    }
                                }
                                else if (p.StartCpTime.HasValue)//只有开始条件时
                                {
                                    // With only one time set, the text of LogicOpr makes no
                                    // difference.
                                    if (startConform) { hasResule = true; }
                                }
                                else if (p.EndCpTime.HasValue)//只有结束条件时
                                {
                                    if (endConform) { hasResule = true; }
                                }
                            }
                            //没有逻辑操作符时判断开始条件与结束条件
                            else
                            {
                                // With no LogicOpr and both times set, only the start condition
                                // counts and the end condition is ignored.
                                if (p.StartCpTime.HasValue)//只有开始条件时
                                {
                                    if (startConform) { hasResule = true; }
                                }
                                else if (p.EndCpTime.HasValue)//只有结束条件时
                                {
                                    if (endConform) { hasResule = true; }
                                }
                            }

                            if (hasResule)
                            {
                                // Order numbers outside 1 to 3 can match without changing
                                // promptType.
                                if (p.CpOrderNumber == 1) { promptType = 1; return; }
                                else if (p.CpOrderNumber == 2) { promptType = 2; return; }
                                else if (p.CpOrderNumber == 3) { promptType = 3; }
                            }
                            return;
                        });
                    }
                }
                else if (!string.IsNullOrWhiteSpace(waitTime))
                {
                    //等待时间无效时清空
                    waitTime = "";
                }
            }
            catch (Exception ex)
            {
                // The log entry records the product code and the waiting time as it stood when the
                // exception occurred.
                StringBuilder _strbuilder = new StringBuilder("productCode:");
                _strbuilder.Append(productCode);
                _strbuilder.Append("  waitTime:");
                _strbuilder.Append(waitTime);
                LogHelper.ExceptionLog("ServiceGroup_PromptSettingHelper", _strbuilder.ToString(), ex);
            }
            finally
            {
                // Runs after success or a caught exception. It passes the waiting time, emptied if
                // it was non-blank but not a positive mm:ss value, along with the level.
                if (finalCallback != null)
                {
                    finalCallback(waitTime, promptType);
                }
            }
        }
    }
}
