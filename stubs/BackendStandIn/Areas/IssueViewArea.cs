// Stand-in for the REST backend: what the issue viewer reads besides IssueArea's routes, over the
// issues IssueArea and ErpPatchArea keep (table "issues"): the issue search (filters, the search
// items LIKE / date comparisons, the collected issues, the conditions servicecontact /
// projectupdate / serialnumberupdate with their unread / not-updated check, sorting, pages from 1)
// and its counts, the update requests (issueType "U") and their counts, an issue's process records
// for the customer (its progress records), the leave messages of an issue (table "leaveMessages":
// posted, listed, marked read) and a customer's service information (its product from table
// "products", its name from table "customers": serviceCode, customerName). Further:
// - collecting an issue and taking it back (table "issueCollects": issueId, userId);
// - approving or returning an issue under review ("T" to "N" or "D");
// - following an issue up (table "issueFollowUps"), refused with code "2" within FollowUpMinutes
//   of the issue's last follow-up;
// - additional explanations (appended to the issue's issueAdditionalExplanation, their attachments
//   to its issueAttachments, each given an id) and an issue's attachment list;
// - the self-update files service staff publish for an issue (a test seeds table
//   "issueUpdateFiles": issueId, updateType UPDATESERVICE / AUTHINSTALL / SFT_AUTHINSTALL /
//   SFT_RE_AUTHINSTALL, fileName, invalidStatus, ...; operationStatus "S" is done) and the results
//   the service-cloud adapter reports for them (the file's operation fields, a log row in
//   "issueUpdateLogs", a progress record on the issue);
// - the service regions of a customer's issues and the ERP systems of a product (a test seeds
//   table "erpSystemCodes": productCode, optional serviceRegion, erpSystemCode, erpSystemName);
// - the old CN history window's calls under the old cloud API (/c10kapi/scp/Issue/...).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BackendStandIn.Areas
{
    public class IssueViewArea : IArea
    {
        public void Register(BackendServer server)
        {
            // GetIssuesbydescription: query token, serviceCode; body IssuesGetRequest.
            server.Post("/issueservice/api/GetIssuesbyDescription/new", r =>
            {
                var caller = Reply.Caller(r);
                if (caller == null) return Reply.Unauthorized();
                var body = r.Json as JObject ?? new JObject();
                var rows = Search(r, caller, body, true);
                var order = body.GetValue("OrderByItems", StringComparison.OrdinalIgnoreCase) as JArray;
                var by = order == null ? null : order.OfType<JObject>().FirstOrDefault();
                IEnumerable<JObject> sorted = by == null ? rows.OrderByDescending(i => (long)i["id"])
                    : (bool)by.GetValue("IsAsc", StringComparison.OrdinalIgnoreCase) ? rows.OrderBy(i => RecordTable.Text(i, Text(by, "ColumnName")), StringComparer.Ordinal)
                    : rows.OrderByDescending(i => RecordTable.Text(i, Text(by, "ColumnName")), StringComparer.Ordinal);
                return Reply.Ok(new JObject { ["issues"] = new JArray(Reply.Page(sorted, Text(body, "Page"), Text(body, "Size"), 1).Select(i => Marked(r.Store, i, caller.UserId))) });
            });

            // GetIssueCountbySearch: query token, serviceCode; body IssuesGetRequest without status or page.
            server.Post("/issueservice/api/issues/countbydescription/new", r =>
            {
                var caller = Reply.Caller(r);
                if (caller == null) return Reply.Unauthorized();
                var body = r.Json as JObject ?? new JObject();
                var counts = Counts(Search(r, caller, body, false));
                AddConditionCounts(counts, r.Store, Search(r, caller, body, false, false), caller.UserId);
                return Reply.Ok(new JObject { ["issueCount"] = counts });
            });

            // GetUpdateRequestIssues / GetUpdateRequestIssueCount: product, status, page, size, token, issueType, serviceCode.
            server.Get("/issueservice/api/updaterequestissues", r =>
            {
                var caller = Reply.Caller(r);
                if (caller == null) return Reply.Unauthorized();
                var rows = UpdateRequests(r, caller).Where(i => string.IsNullOrEmpty(r.Q("status")) || RecordTable.Text(i, "issueStatus") == r.Q("status"));
                return Reply.Ok(new JObject { ["issues"] = new JArray(Reply.Page(rows.OrderByDescending(i => (long)i["id"]), r.Q("page"), r.Q("size"), 1)) });
            });
            server.Get("/issueservice/api/updaterequestissues/count", r =>
            {
                var caller = Reply.Caller(r);
                if (caller == null) return Reply.Unauthorized();
                return Reply.Ok(new JObject { ["issueCount"] = Counts(UpdateRequests(r, caller)) });
            });

            // GetProcessRecordForCustomer: issueId, userId, language, token; the issue's progress records.
            server.Post("/issueservice/ICaseDetailService/processRecordsForCustomer", r =>
            {
                if (Reply.Caller(r) == null) return Unauthorized();
                var issue = r.Store.Table("issues").Find(r.Q("issueId"), "issueId");
                if (issue == null) return V2(404, "issue not found");
                var progresses = (issue.GetValue("issueProgresses", StringComparison.OrdinalIgnoreCase) as JArray ?? new JArray()).OfType<JObject>();
                return V2(200, "OK", new JArray(progresses.Select((p, n) => new JObject
                {
                    ["sequenceNum"] = n + 1,
                    ["time"] = RecordTable.Text(p, "processTime"),
                    ["processorUserId"] = RecordTable.Text(p, "processor"),
                    ["processorName"] = RecordTable.Text(p, "processor"),
                    ["type"] = RecordTable.Text(p, "processType"),
                    ["message"] = RecordTable.Text(p, "description")
                })));
            });

            // SubmitIssueLeaveMessage: query userId, token; body IssueLeaveMessageInfo.
            server.Post("/issueservice/api/issues/service/contact/{issueId}", r =>
            {
                var caller = Reply.Caller(r);
                if (caller == null) return Unauthorized();
                var message = r.Json as JObject ?? new JObject();
                message["issueId"] = r.Route("issueId");
                message["submiter"] = string.IsNullOrEmpty(r.Q("userId")) ? caller.UserId : r.Q("userId");
                message["submitTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                r.Store.Table("leaveMessages").Add(message);
                return V2(200, "OK");
            });
            // GetIssueLeaveMessage: query accessToken.
            server.Get("/issueservice/api/issues/{issueId}/service/contacts", r =>
            {
                if (Reply.Caller(r) == null) return Unauthorized();
                return V2(200, "OK", new JArray(r.Store.Table("leaveMessages").Where(m => RecordTable.Text(m, "issueId") == r.Route("issueId"))));
            });
            // IssueLeaveMessageRead: query userId, accessToken; the issue's unread messages are read by the user.
            server.Put("/issueservice/api/issues/{issueId}/service/contact/read", r =>
            {
                if (Reply.Caller(r) == null) return Unauthorized();
                foreach (var m in r.Store.Table("leaveMessages").Where(m => RecordTable.Text(m, "issueId") == r.Route("issueId") && RecordTable.Text(m, "readTime") == null))
                {
                    m["readTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    m["readUser"] = r.Q("userId");
                }
                return V2(200, "OK");
            });

            // CollectIssue / CancelCollectIssue: query userId, token; status "200" when done.
            server.Post("/issueservice/issue/{issueId}/user/collect", r =>
            {
                var caller = Reply.Caller(r);
                if (caller == null) return Reply.Unauthorized();
                if (r.Store.Table("issues").Find(r.Route("issueId"), "issueId") == null) return Reply.Fail("-300", "issue not found", new JObject { ["status"] = "404" });
                var userId = string.IsNullOrEmpty(r.Q("userId")) ? caller.UserId : r.Q("userId");
                if (CollectMark(r.Store, r.Route("issueId"), userId) == null) r.Store.Table("issueCollects").Add(new JObject { ["issueId"] = r.Route("issueId"), ["userId"] = userId });
                return Reply.Ok(new JObject { ["status"] = "200" });
            });
            server.Delete("/issueservice/issue/{issueId}/user/collect", r =>
            {
                var caller = Reply.Caller(r);
                if (caller == null) return Reply.Unauthorized();
                var mark = CollectMark(r.Store, r.Route("issueId"), string.IsNullOrEmpty(r.Q("userId")) ? caller.UserId : r.Q("userId"));
                if (mark == null) return Reply.Fail("-300", "issue not collected", new JObject { ["status"] = "404" });
                r.Store.Table("issueCollects").Remove(mark);
                return Reply.Ok(new JObject { ["status"] = "200" });
            });

            // ConfirmIssue / SendBackIssue: query desc, token; only an issue under review.
            server.Put("/issueservice/api/issues/{issueId}/confirm", r => Review(r, "N"));
            server.Put("/issueservice/api/issues/{issueId}/sendback", r => Review(r, "D"));

            // FollowUpIssueStatus: token; data "1" when the issue may be followed up now, else "0".
            server.Get("/issueservice/api/issues/{issueId}/followupstatus", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                if (r.Store.Table("issues").Find(r.Route("issueId"), "issueId") == null) return Reply.Fail("-300", "issue not found");
                return Reply.Ok(null, FollowedUpLately(r.Store, r.Route("issueId")) ? "0" : "1");
            });
            // FollowUpIssue: query authuserid, desc, token; JSON body the issue.
            server.Post("/issueservice/api/issues/followup", r =>
            {
                var caller = Reply.Caller(r);
                if (caller == null) return Reply.Unauthorized();
                var issueId = RecordTable.Text(r.Json as JObject ?? new JObject(), "issueId");
                if (issueId == null || r.Store.Table("issues").Find(issueId, "issueId") == null) return Reply.Fail("-300", "issue not found");
                if (FollowedUpLately(r.Store, issueId)) return Reply.Fail("2", "followed up too often");
                r.Store.Table("issueFollowUps").Add(new JObject
                {
                    ["issueId"] = issueId,
                    ["userId"] = string.IsNullOrEmpty(r.Q("authuserid")) ? caller.UserId : r.Q("authuserid"),
                    ["description"] = r.Q("desc"),
                    ["followUpTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                });
                return Reply.Ok();
            });

            // GetCustomerIssueServiceRegionInfos: customerServiceCode, token; data the service
            // regions of the customer's issues, comma-separated ("" for none).
            server.Get("/issueservice/api/IssueServiceRegionInfosByCustomerServiceCode", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var regions = r.Store.Table("issues").Where(i => RecordTable.Text(i, "serviceCode") == r.Q("customerServiceCode"))
                    .Select(i => RecordTable.Text(i, "serviceRegion")).Where(g => !string.IsNullOrEmpty(g)).Distinct();
                return Reply.Ok(null, string.Join(",", regions));
            });

            // GetErpSystemCode: productCode, token, serviceRegion; the product's ERP systems
            // (a row without a region serves every region).
            server.Get("/issueservice/getErpSystemCode", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                string productCode = r.Q("productCode"), region = r.Q("serviceRegion");
                var systems = r.Store.Table("erpSystemCodes").Where(e => RecordTable.Text(e, "productCode") == productCode
                    && (string.IsNullOrEmpty(region) || string.IsNullOrEmpty(RecordTable.Text(e, "serviceRegion")) || RecordTable.Text(e, "serviceRegion") == region))
                    .Select(e => new JObject { ["erpSystemCode"] = e["erpSystemCode"], ["erpSystemName"] = e["erpSystemName"], ["productCode"] = e["productCode"], ["level"] = e["level"] });
                return BackendResponse.Json(new JObject { ["isError"] = false, ["errCode"] = 0, ["result"] = new JArray(systems) });
            });

            // GetIssueAttachments: token; the issue's attachments (id and file name).
            server.Get("/issueservice/api/issues/{issueId}/attachs", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var issue = r.Store.Table("issues").Find(r.Route("issueId"), "issueId");
                if (issue == null) return Reply.Fail("-300", "issue not found");
                var files = Attachments(issue).Select(a =>
                {
                    if (a["id"] == null) a["id"] = r.Store.NextId();
                    return new JObject { ["fileId"] = RecordTable.Text(a, "id"), ["fileName"] = a["fileName"] };
                }).ToList();
                return Reply.Ok(new JObject { ["issueAttachmentFiles"] = new JArray(files) });
            });

            // IssueAdditionalExplanation(_new): query token (and authuserid); JSON body the issue
            // with issueCasedetail.additionalExplanation, its new attachments and requestCloseIssue.
            server.Post("/issueservice/api/issues/AdditionalExplanation", r => Explain(r));
            server.Post("/issueservice/api/issues/AdditionalExplanation_new", r => Explain(r));

            // GetIssueUpdateFileInfo: accessToken, invalidStatus ("0": only the files not made invalid).
            server.Get("/issueservice/api/issues/{issueId}/self/update/system/files", r =>
            {
                if (Reply.Caller(r) == null) return Unauthorized();
                var files = UpdateFiles(r.Store, r.Route("issueId")).Where(f => r.Q("invalidStatus") != "0" || RecordTable.Text(f, "invalidStatus") != "true");
                return V2(200, "OK", new JArray(files));
            });
            // SaveIssueUpdateFileInfo: query userId, token, isusfId (none for a new file); JSON body
            // IssueSelfUpdateInfo (the file's operation result, its log entry, the issue's progress).
            server.Post("/issueservice/api/issues/{issueId}/self/update/system/file/log", r =>
            {
                if (Reply.Caller(r) == null) return Unauthorized();
                var issue = r.Store.Table("issues").Find(r.Route("issueId"), "issueId");
                if (issue == null) return V2(404, "issue not found");
                var body = r.Json as JObject ?? new JObject();
                var sent = body.GetValue("issueSelfUpdateSystemFile", StringComparison.OrdinalIgnoreCase) as JObject ?? new JObject();
                JObject file;
                if (string.IsNullOrEmpty(r.Q("isusfId")))
                {
                    file = r.Store.Table("issueUpdateFiles").Add(new JObject { ["issueId"] = r.Route("issueId"), ["crmId"] = sent["crmId"], ["updateType"] = sent["updateType"] });
                }
                else
                {
                    file = UpdateFiles(r.Store, r.Route("issueId")).FirstOrDefault(f => RecordTable.Text(f, "id") == r.Q("isusfId"));
                    if (file == null) return V2(404, "update file not found");
                }
                foreach (var field in new[] { "operationTime", "operationUser", "operationStatus", "operationResultDes" }) file[field] = sent[field];
                var log = (JObject)(body.GetValue("issueSelfUpdateSystemLog", StringComparison.OrdinalIgnoreCase) ?? new JObject()).DeepClone();
                log.Remove("id");
                log["issueId"] = r.Route("issueId");
                log["isusfId"] = file["id"];
                r.Store.Table("issueUpdateLogs").Add(log);
                var progress = body.GetValue("issueProgress", StringComparison.OrdinalIgnoreCase) as JObject;
                if (progress != null)
                {
                    progress = (JObject)progress.DeepClone();
                    progress["id"] = r.Store.NextId();
                    var progresses = issue.GetValue("issueProgresses", StringComparison.OrdinalIgnoreCase) as JArray;
                    if (progresses == null) issue["issueProgresses"] = progresses = new JArray();
                    progresses.Add(progress);
                    if (!string.IsNullOrEmpty(RecordTable.Text(progress, "currentStatus"))) issue["issueStatus"] = progress["currentStatus"];
                }
                return V2(200, "OK");
            });

            // The old CN history window: issueCount (userId, accessToken, serviceCode), the bare
            // counters of its tree items as issuesByStatus lists them (all: every issue; waiting:
            // under review, "T"); issuesByStatus (userId, status, page from 1, size, accessToken,
            // serviceCode), a bare list; issue-progress (issueId, userId, accessToken), the issue.
            server.Get("/c10kapi/scp/Issue/issueCount", r =>
            {
                var caller = Reply.Caller(r);
                if (caller == null) return Reply.Unauthorized();
                var statuses = Own(r, caller).Select(i => RecordTable.Text(i, "issueStatus")).ToList();
                Func<string, int> count = status => statuses.Count(s => s == status);
                return BackendResponse.Json(new JObject
                {
                    ["issuesCount"] = statuses.Count, ["closedIssuesCount"] = count("Y"), ["processingIssuesCount"] = count("N"),
                    ["returnedIssuesCount"] = count("D"), ["waitingIssuesCount"] = count("T")
                });
            });
            server.Get("/c10kapi/scp/Issue/issuesByStatus", r =>
            {
                var caller = Reply.Caller(r);
                if (caller == null) return Reply.Unauthorized();
                var rows = Own(r, caller).Where(i => string.IsNullOrEmpty(r.Q("status")) || RecordTable.Text(i, "issueStatus") == r.Q("status")).OrderByDescending(i => (long)i["id"]);
                return BackendResponse.Json(new JArray(Reply.Page(rows, r.Q("page"), r.Q("size"), 1).Select(History)));
            });
            server.Get("/c10kapi/scp/Issue/issue-progress", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var issue = r.Store.Table("issues").Find(r.Q("issueId") ?? string.Empty, "issueId");
                return issue == null ? BackendResponse.Json(JValue.CreateNull()) : BackendResponse.Json(History(issue));
            });

            // CustomerServiceInfo: the customer's product and name.
            server.Get("/userservice/api/customerserviceinfo/{serviceCode}/{productCode}", r =>
            {
                string serviceCode = r.Route("serviceCode"), productCode = r.Route("productCode");
                var product = r.Store.Table("products").Where(p => RecordTable.Text(p, "serviceCode") == serviceCode && RecordTable.Text(p, "productCode") == productCode).FirstOrDefault();
                var customer = r.Store.Table("customers").Find(serviceCode, "serviceCode");
                if (product == null) return BackendResponse.Json(JValue.CreateNull());
                return BackendResponse.Json(new JObject
                {
                    ["customerServiceCode"] = serviceCode,
                    ["customerName"] = customer == null ? null : RecordTable.Text(customer, "customerName"),
                    ["productCode"] = productCode,
                    ["productName"] = RecordTable.Text(product, "productCategory")
                });
            });
        }

        /// <summary>The issues of the service code (else the caller's own) matching the request's filters and search items.</summary>
        private static List<JObject> Search(BackendRequest r, UserRecord caller, JObject body, bool byStatus, bool byCondition = true)
        {
            string serviceCode = r.Q("serviceCode"), product = Text(body, "Product"), issueType = Text(body, "IssueType"),
                region = Text(body, "ServiceRegion"), status = byStatus ? Text(body, "Status") : null;
            var items = (body.GetValue("SearchByItems", StringComparison.OrdinalIgnoreCase) as JArray ?? new JArray()).OfType<JObject>().ToList();
            string condition = byCondition ? Text(body, "condition_TW") : null;
            bool check = Text(body, "condition_check_TW") == "1", collected = byCondition && Text(body, "userCollect") == "true";
            return r.Store.Table("issues").Where(i =>
                (string.IsNullOrEmpty(serviceCode) ? RecordTable.Text(i, "userId") == caller.UserId : RecordTable.Text(i, "serviceCode") == serviceCode)
                && (string.IsNullOrEmpty(product) || RecordTable.Text(i, "productCode") == product)
                && (string.IsNullOrEmpty(issueType) || RecordTable.Text(i, "issueType") == issueType)
                && (string.IsNullOrEmpty(region) || RecordTable.Text(i, "serviceRegion") == region)
                && (string.IsNullOrEmpty(status) || status.Split(',').Contains(RecordTable.Text(i, "issueStatus")))
                && (!byStatus || Text(body, "WaitingEvaluatedIssue_TW") != "Y" || RecordTable.Text(i, "waitingEvaluatedIssue") == "true")
                && Meets(r.Store, i, condition, check)
                && (!collected || Collected(r.Store, i, caller.UserId))
                && items.All(s => Matches(RecordTable.Text(i, Text(s, "ColumnsName") ?? string.Empty) ?? string.Empty, Text(s, "SearchType"), Text(s, "Description") ?? string.Empty)));
        }

        /// <summary>LIKE is a case-insensitive "contains"; the comparisons and BETWEEN 'a' AND 'b' compare dates as yyyy-MM-dd.</summary>
        private static bool Matches(string value, string searchType, string description)
        {
            if (string.Equals(searchType, "LIKE", StringComparison.OrdinalIgnoreCase))
                return value.IndexOf(description, StringComparison.OrdinalIgnoreCase) >= 0;
            Func<string, string> day = t => { t = t.Trim().Trim('\'').Replace('/', '-'); return t.Length > 10 ? t.Substring(0, 10) : t; };
            int c = string.CompareOrdinal(day(value), day(description));
            switch ((searchType ?? string.Empty).ToUpperInvariant())
            {
                case ">=": return c >= 0;
                case "<=": return c <= 0;
                case ">": return c > 0;
                case "<": return c < 0;
                case "=": return c == 0;
                case "BETWEEN":
                    var range = description.Split(new[] { " AND " }, StringSplitOptions.None);
                    return range.Length == 2 && string.CompareOrdinal(day(value), day(range[0])) >= 0 && string.CompareOrdinal(day(value), day(range[1])) <= 0;
                default: return false;
            }
        }

        private static IEnumerable<JObject> UpdateRequests(BackendRequest r, UserRecord caller)
        {
            string serviceCode = r.Q("serviceCode"), product = r.Q("product");
            return r.Store.Table("issues").Where(i => RecordTable.Text(i, "issueType") == "U"
                && (string.IsNullOrEmpty(serviceCode) ? RecordTable.Text(i, "userId") == caller.UserId : RecordTable.Text(i, "serviceCode") == serviceCode)
                && (string.IsNullOrEmpty(product) || RecordTable.Text(i, "productCode") == product));
        }

        /// <summary>The counters by status letter, as IssueCountArea counts them.</summary>
        private static JObject Counts(IEnumerable<JObject> issues)
        {
            var statuses = issues.Select(i => RecordTable.Text(i, "issueStatus") ?? string.Empty).ToList();
            Func<string, int> count = letters => statuses.Count(s => s.Length == 1 && letters.Contains(s));
            return new JObject
            {
                ["issuesCount"] = count("ICTND"), ["closedIssuesCount"] = count("Y"), ["processingIssuesCount"] = count("N"),
                ["returnedIssuesCount"] = count("D"), ["waitingIssuesCount"] = count("IC"), ["approvingIssuesCount"] = count("T"),
                ["evaluatedIssuesCount"] = count("P"), ["invalidIssuesCount"] = count("V"), ["waitingEvaluatedIssuesCount"] = count("Y")
            };
        }

        /// <summary>
        /// Whether an issue meets the viewer's condition: servicecontact (it has leave messages;
        /// check: an unread one), projectupdate (it has valid system update files; check: one not
        /// updated yet), serialnumberupdate (the same for licence files); none: every issue.
        /// </summary>
        public static bool Meets(BackendStore store, JObject issue, string condition, bool check)
        {
            var issueId = RecordTable.Text(issue, "issueId");
            switch (condition ?? string.Empty)
            {
                case "servicecontact":
                    return store.Table("leaveMessages").Where(m => RecordTable.Text(m, "issueId") == issueId && (!check || RecordTable.Text(m, "readTime") == null)).Count > 0;
                case "projectupdate":
                    return UpdateFiles(store, issueId).Any(f => RecordTable.Text(f, "invalidStatus") != "true" && !IsAuthFile(f) && (!check || RecordTable.Text(f, "operationStatus") != "S"));
                case "serialnumberupdate":
                    return UpdateFiles(store, issueId).Any(f => RecordTable.Text(f, "invalidStatus") != "true" && IsAuthFile(f) && (!check || RecordTable.Text(f, "operationStatus") != "S"));
                default:
                    return true;
            }
        }

        /// <summary>A copy of the issue with the marks the list shows: the leave-message, update-file and licence-file flags (red: unread / not done) and whether the user collected it.</summary>
        public static JObject Marked(BackendStore store, JObject issue, string userId)
        {
            var row = (JObject)issue.DeepClone();
            row["serviceContact"] = Meets(store, issue, "servicecontact", false);
            row["serviceContactRed"] = Meets(store, issue, "servicecontact", true);
            row["projectUpdate"] = Meets(store, issue, "projectupdate", false);
            row["projectUpdateRed"] = Meets(store, issue, "projectupdate", true);
            row["serialNumberUpdate"] = Meets(store, issue, "serialnumberupdate", false);
            row["serialNumberUpdateRed"] = Meets(store, issue, "serialnumberupdate", true);
            row["userCollect"] = Collected(store, issue, userId);
            return row;
        }

        /// <summary>The counters of the issues with leave messages, with update files, with licence files and collected by the user.</summary>
        public static void AddConditionCounts(JObject counts, BackendStore store, IEnumerable<JObject> issues, string userId)
        {
            var list = issues.ToList();
            counts["servicecontactCount"] = list.Count(i => Meets(store, i, "servicecontact", false));
            counts["projectupdateCount"] = list.Count(i => Meets(store, i, "projectupdate", false));
            counts["serialnumberupdateCount"] = list.Count(i => Meets(store, i, "serialnumberupdate", false));
            counts["userCollectCount"] = list.Count(i => Collected(store, i, userId));
        }

        private static bool Collected(BackendStore store, JObject issue, string userId)
        {
            return CollectMark(store, RecordTable.Text(issue, "issueId"), userId) != null;
        }

        private static JObject CollectMark(BackendStore store, string issueId, string userId)
        {
            return store.Table("issueCollects").Where(c => RecordTable.Text(c, "issueId") == issueId && RecordTable.Text(c, "userId") == userId).FirstOrDefault();
        }

        private static List<JObject> UpdateFiles(BackendStore store, string issueId)
        {
            return store.Table("issueUpdateFiles").Where(f => RecordTable.Text(f, "issueId") == issueId);
        }

        private static bool IsAuthFile(JObject file)
        {
            return (RecordTable.Text(file, "updateType") ?? string.Empty).ToUpperInvariant().EndsWith("AUTHINSTALL", StringComparison.Ordinal);
        }

        /// <summary>The minutes after a follow-up in which the issue cannot be followed up again.</summary>
        public const int FollowUpMinutes = 30;

        private static bool FollowedUpLately(BackendStore store, string issueId)
        {
            var since = DateTime.Now.AddMinutes(-FollowUpMinutes).ToString("yyyy-MM-dd HH:mm:ss");
            return store.Table("issueFollowUps").Where(f => RecordTable.Text(f, "issueId") == issueId && string.CompareOrdinal(RecordTable.Text(f, "followUpTime"), since) > 0).Count > 0;
        }

        /// <summary>Moves an issue under review ("T") on to status; another status is refused.</summary>
        private static BackendResponse Review(BackendRequest r, string status)
        {
            if (Reply.Caller(r) == null) return Reply.Unauthorized();
            var issue = r.Store.Table("issues").Find(r.Route("issueId"), "issueId");
            if (issue == null) return Reply.Fail("-300", "issue not found");
            if (RecordTable.Text(issue, "issueStatus") != "T") return Reply.Fail("-1", "issue is not under review");
            issue["issueStatus"] = status;
            issue["reviewDesc"] = r.Q("desc");
            return Reply.Ok();
        }

        /// <summary>Adds the explanation and the attachments sent to the issue. Data = the explanation's id.</summary>
        private static BackendResponse Explain(BackendRequest r)
        {
            var caller = Reply.Caller(r);
            if (caller == null) return Reply.Unauthorized();
            var sent = r.Json as JObject ?? new JObject();
            var issue = r.Store.Table("issues").Find(RecordTable.Text(sent, "issueId") ?? string.Empty, "issueId");
            if (issue == null) return Reply.Fail("-300", "issue not found");
            var detail = sent.GetValue("issueCasedetail", StringComparison.OrdinalIgnoreCase) as JObject ?? new JObject();
            var id = r.Store.NextId();
            var explanations = issue.GetValue("issueAdditionalExplanation", StringComparison.OrdinalIgnoreCase) as JArray;
            if (explanations == null) issue["issueAdditionalExplanation"] = explanations = new JArray();
            explanations.Add(new JObject
            {
                ["id"] = id,
                ["description"] = detail["additionalExplanation"],
                ["issueId"] = issue["issueId"],
                ["submitTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                ["crmId"] = issue["crmId"],
                ["isRead"] = false,
                ["submiter"] = string.IsNullOrEmpty(r.Q("authuserid")) ? caller.UserId : r.Q("authuserid")
            });
            var attachments = issue.GetValue("issueAttachments", StringComparison.OrdinalIgnoreCase) as JArray;
            if (attachments == null) issue["issueAttachments"] = attachments = new JArray();
            foreach (var a in (sent.GetValue("issueAttachments", StringComparison.OrdinalIgnoreCase) as JArray ?? new JArray()).OfType<JObject>())
            {
                var attachment = (JObject)a.DeepClone();
                attachment["id"] = r.Store.NextId();
                attachments.Add(attachment);
            }
            if (RecordTable.Text(sent, "requestCloseIssue") == "true") issue["requestCloseIssue"] = true;
            return Reply.Ok(null, id.ToString());
        }

        private static IEnumerable<JObject> Attachments(JObject issue)
        {
            return (issue.GetValue("issueAttachments", StringComparison.OrdinalIgnoreCase) as JArray ?? new JArray()).OfType<JObject>();
        }

        /// <summary>The issues of the service code, else the caller's own (no other filter).</summary>
        private static List<JObject> Own(BackendRequest r, UserRecord caller)
        {
            var serviceCode = r.Q("serviceCode");
            return r.Store.Table("issues").Where(i => string.IsNullOrEmpty(serviceCode) ? RecordTable.Text(i, "userId") == caller.UserId : RecordTable.Text(i, "serviceCode") == serviceCode);
        }

        /// <summary>An issue in the old history window's shape (its Model.Issue).</summary>
        private static JObject History(JObject issue)
        {
            var progresses = (issue.GetValue("issueProgresses", StringComparison.OrdinalIgnoreCase) as JArray ?? new JArray()).OfType<JObject>();
            return new JObject
            {
                ["issueId"] = RecordTable.Text(issue, "issueId"),
                ["crmId"] = issue["crmId"],
                ["serviceStaff"] = issue["serviceStaff"],
                ["description"] = issue["issueDescription"],
                ["createDateTime"] = issue["submitTime"],
                ["status"] = issue["issueStatus"],
                ["productVersion"] = issue["productVersion"],
                ["issueProgresses"] = new JArray(progresses.Select(p => new JObject { ["description"] = p["description"], ["progressDateTime"] = p["processTime"] }))
            };
        }

        private static string Text(JObject row, string field)
        {
            return RecordTable.Text(row, field);
        }

        /// <summary>The { status, statusDescription, response } reply (BaseResponseV2 and its kin).</summary>
        private static BackendResponse V2(int status, string description, JToken response = null)
        {
            return BackendResponse.Json(new JObject { ["status"] = status, ["statusDescription"] = description, ["response"] = response });
        }

        private static BackendResponse Unauthorized()
        {
            return V2(401, "Unauthorized");
        }
    }
}
