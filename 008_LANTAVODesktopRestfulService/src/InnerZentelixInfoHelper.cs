/*
 * Turns the request tasks of InnerZentelixInfoService into blocking helpers that return plain
 * values. Each method configures an AsyncRequestExecuter with the service's request, a response
 * handler and an error handler, runs it through ExecuteSynch, and then returns a local variable
 * that the handlers wrote. Failures are logged through LogHelper rather than thrown, so callers
 * see null, the default list or "-1" instead of an exception. Service codes are cached in a static
 * field after a successful lookup, while inner IPs are fetched again on every call.
 */
using System.Collections.Generic;
using LANTAVO.Common;
using LANTAVO.Desktop.WPF.Utility;
using System.Diagnostics;
using SCP.Encryption;

namespace LANTAVO.Desktop.RestfulService
{
    public static class InnerZentelixInfoHelper
    {
        private const string LOG_NAME = "InnerZentelixInfoHelper";

        /// <summary>
        /// Created on first use and then shared by every helper method in this class.
        /// </summary>
        static IInnerZentelixInfoService _innerZentelixInfoSrv;
        static IInnerZentelixInfoService InnerZentelixInfoSrv
        {
            get
            {
                if (_innerZentelixInfoSrv == null)
                {
                    _innerZentelixInfoSrv = new InnerZentelixInfoService();
                }
                return _innerZentelixInfoSrv;

            }
        }

        /// <summary>
        /// Returns the server's list when the status is 200. It returns null on a null response, on
        /// any other status or on a transport error.
        /// </summary>
        public static List<InnerZentelixInfoIP> GetInnerZentelixIP(string accessToken, long sid, string serviceRegion)
        {
            List<InnerZentelixInfoIP> res = null;

            var requestExecuter = new LANTAVO.Desktop.WPF.Utility.AsyncRequestExecuter<BaseResponse<List<InnerZentelixInfoIP>>>()
              .ConfigureRequest(InnerZentelixInfoSrv.GetInnerZentelixIP(accessToken, sid, serviceRegion))
              .UseResponseHander((response) =>
              {
                  if (response == null)
                  {
                      // 执行Response中断触发的回调方法
                      LogHelper.ExceptionLog(LOG_NAME, "GetInnerZentelixIP Response is null", (new StackTrace()).ToString());
                  }
                  else
                  {
                      if (response.status == 200)
                      {
                          res = response.response;
                      }
                      else
                      {
                          LogHelper.ExceptionLog(LOG_NAME, "GetInnerZentelixIP Response status is " + response.status, response.statusDescription);
                      }
                  }
              }).Error((response) =>
              {
                  LogHelper.ExceptionLog(LOG_NAME, "GetInnerZentelixIP Response is error", response.ErrorException.ToString());
              });

            // res is read right after this call returns, so it holds only what the handlers had
            // set by then.
            requestExecuter.ExecuteSynch(true);

            // GetInnerZentelixIP 不适用缓存模式，每次启动都需要取最新数据

            return res;
        }

        /// <summary>
        /// Shared cache for all callers. Once it holds a non-empty list, that list is returned
        /// whatever token, sid or region is passed later.
        /// </summary>
        static List<InnerZentelixInfoServiceCode> _innerZentelixInfoServiceCodeList;
        public static List<InnerZentelixInfoServiceCode> GetInnerZentelixServiceCode(string accessToken, long sid, string serviceRegion)
        {
            // A zero sid is replaced by a fixed sid before the request URL is built.
            if (sid == 0)
            {
                sid = 241199971893824;
            }

            // A null or empty cache falls through to a new request.
            if ((_innerZentelixInfoServiceCodeList != null) && (_innerZentelixInfoServiceCodeList.Count > 0))
            {             
                return _innerZentelixInfoServiceCodeList;
            }

            // 本地服务
            List<InnerZentelixInfoServiceCode> res = DefaultInnerZentelixInfoServiceCode.DefaultZentelixServiceCode();

            // res starts as the default list, so a null response, a non-200 status or an error
            // leaves the defaults in place. A 200 reply replaces them even when its list is null.
            var requestExecuter = new LANTAVO.Desktop.WPF.Utility.AsyncRequestExecuter<BaseResponse<List<InnerZentelixInfoServiceCode>>>()
              .ConfigureRequest(InnerZentelixInfoSrv.GetInnerZentelixServiceCode(accessToken, sid, serviceRegion))
              .UseResponseHander((response) =>
              {
                  if (response == null)
                  {
                      // 执行Response中断触发的回调方法
                      LogHelper.ExceptionLog(LOG_NAME, "GetInnerZentelixServiceCode Response is null", (new StackTrace()).ToString());
                  }
                  else
                  {
                      if (response.status == 200)
                      {
                          res = response.response;
                      }
                      else
                      {
                          LogHelper.ExceptionLog(LOG_NAME, "GetInnerZentelixServiceCode Response status is " + response.status, response.statusDescription);
                      }
                  }
              }).Error((response) =>
              {
                  LogHelper.ExceptionLog(LOG_NAME, "GetInnerZentelixServiceCode Response is error", response.ErrorException.ToString());
              });

            requestExecuter.ExecuteSynch(true);

            // If the 22 defaults end up stored here, later calls return them without asking the
            // server again. Only a null or empty result leads to a new request next time.
            return _innerZentelixInfoServiceCodeList = res;
        }

        /// <summary>
        /// Returns "-1" when the reply is missing, its Code is null or the request errors.
        /// Otherwise it returns the server's Code, for example "0", and logs every code other than
        /// "0".
        /// </summary>
        public static string ZentelixAdCheck(string accessToken, string mail, string pwd)
        {
            string isZentelixAd = "-1";
            var requestExecuter = new LANTAVO.Desktop.WPF.Utility.AsyncRequestExecuter<ResponseBase>()
              .ConfigureRequest(InnerZentelixInfoSrv.AdCheck(accessToken, mail, pwd))
              .UseResponseHander((response) =>
              {
                  if (response == null)
                  {
                      // 执行Response中断触发的回调方法
                      LogHelper.ExceptionLog(LOG_NAME, "ZentelixAdCheck is null", (new StackTrace()).ToString());
                  }
                  else
                  {
                      if (response.Code == null)
                      {
                          isZentelixAd = "-1";
                      }
                      else if (response.Code == "0")
                      {
                          isZentelixAd = response.Code;
                      }
                      else if (response.Code == "30")
                      {
                          isZentelixAd = response.Code;
                          // Code "30" gets the same value and log entry as any other non-zero
                          // code.
                          LogHelper.ExceptionLog(LOG_NAME, "ZentelixAdCheck code is " + response.Code, response.ErrMsg);
                      }
                      else
                      {
                          isZentelixAd = response.Code;
                          LogHelper.ExceptionLog(LOG_NAME, "ZentelixAdCheck code is " + response.Code, response.ErrMsg);
                      }
                  }
              }).Error((response) =>
              {
                  isZentelixAd = "-1";
                  LogHelper.ExceptionLog(LOG_NAME, "ZentelixAdCheck Response is error", response.ErrorException.ToString());
              });

            requestExecuter.ExecuteSynch(true);

            return isZentelixAd;
        }
    }
}
