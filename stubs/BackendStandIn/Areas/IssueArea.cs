// Stand-in for the REST backend: issues (issue service). A submitted issue is kept as sent, with
// the issue id, submitter, submit time and status the backend assigns; it is then listed and read
// back by id. Also the IM program's issue desk, the reseller quota, an issue's evaluation and the
// logs of its update files (see Register).
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace BackendStandIn.Areas
{
    public class IssueArea : IArea
    {
        public void Register(BackendServer server)
        {
            // SubmitIssue: query way, userId, token; JSON body the client's Issue. Data = issue id.
            server.Post("/issueservice/api/issues", IssueSubmitArea.Submit);

            // GetIssues: product, status ("" = all), page (from 1), size, token, issueType,
            // serviceCode; without a service code the caller's own issues.
            server.Get("/issueservice/api/issues", r =>
            {
                var caller = Reply.Caller(r);
                if (caller == null) return Reply.Unauthorized();
                string serviceCode = r.Q("serviceCode"), product = r.Q("product"), status = r.Q("status"), issueType = r.Q("issueType");
                var rows = r.Store.Table("issues").Where(i =>
                    (string.IsNullOrEmpty(serviceCode) ? RecordTable.Text(i, "userId") == caller.UserId : RecordTable.Text(i, "serviceCode") == serviceCode)
                    && (string.IsNullOrEmpty(product) || RecordTable.Text(i, "productCode") == product)
                    && (string.IsNullOrEmpty(issueType) || RecordTable.Text(i, "issueType") == issueType)
                    && (string.IsNullOrEmpty(status) || status.Equals("all", StringComparison.OrdinalIgnoreCase)
                        || status.Split(',').Contains(RecordTable.Text(i, "issueStatus"))))
                    .OrderByDescending(i => (long)i["id"]);
                return Reply.Ok(new JObject { ["issues"] = new JArray(Reply.Page(rows, r.Q("page"), r.Q("size"), 1)) });
            });

            // GetIssueProgress: the issue with its progress records.
            server.Get("/issueservice/api/issues/{issueId}/progress", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var issue = r.Store.Table("issues").Find(r.Route("issueId"), "issueId");
                if (issue == null) return Reply.Fail("-300", "issue not found");
                return Reply.Ok(new JObject { ["issue"] = issue });
            });

            // The issue desk of the IM program (staff): the staff's and the manager's issue lists and
            // counts (the handler is the issue's serviceId), accepting, resolving, replying to and
            // closing an issue (its progress records, each with an id, and its status), cancelling a
            // close, deleting a progress, the handled-time summary, the handler, contact, description
            // and submitter changes (table "issueSubmitterChanges"), related issues, the AI answer's
            // evaluation (tables "aiEvaluateTypes" seeded: aiEvaluateType, id, name, status, lang;
            // "aiEvaluations" kept), the staff's product targets (table "serviceProductTargets"
            // seeded, the fields of ServiceProductCount; IssueNoProcess counted from the issues), and
            // reference data a test seeds: classifications (table "issueClassifications":
            // productCode, issueClassification, issueClassificationDesc), ERP programs (table
            // "erpPrograms": productCode, erpSystemCode, programCode, programName), product settings
            // (UserArea's table "productSettings") and coefficients (table "productCoefficients", the
            // fields of ProductCoefficientInfo). The self-update files' logs and read marks are those
            // of tables "issueUpdateLogs" (isusfId, ...) and "issueUpdateFiles" (issueId, ...).

            // GetStaffIssueByUser: query token, authuserid, authuserdept, issueStatus, pageIndex (from
            // 1), size, startTime, endTime, machineRegion, additionalExplanationReadType, custLevel,
            // serviceCode, productCode, employeeId, crmId, supportId, serviceContact, projectUpdate,
            // serialNumberUpdate. GetStaffIssueForCustomerServiceManager: the same without the staff,
            // with classificationStr.
            server.Get("/issueservice/api/issues/StaffIssue", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                return IssueResult(new JArray(Reply.Page(StaffIssues(r, r.Q("authuserid")), r.Q("pageIndex"), r.Q("size"), 1).Select(AsIssueInfo)));
            });
            server.Get("/issueservice/api/issues/StaffIssueForCustomerServiceManager", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                return IssueResult(new JArray(Reply.Page(StaffIssues(r, null), r.Q("pageIndex"), r.Q("size"), 1).Select(AsIssueInfo)));
            });
            // GetStaffIssueCount / GetStaffIssueCountForCustomerServiceManager: the same filters; Data = count.
            server.Get("/issueservice/api/issues/StaffIssueCount", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                return Reply.Ok(null, StaffIssues(r, r.Q("authuserid")).Count().ToString());
            });
            server.Get("/issueservice/api/issues/StaffIssueCountForCustomerServiceManager", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                return Reply.Ok(null, StaffIssues(r, null).Count().ToString());
            });

            // GetMachineRegionByStaffId: query staffId, token. Data = the machine regions of the
            // staff's issues, comma-separated.
            server.Get("/issueservice/api/IssueConnectAreaByStaffId", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var regions = r.Store.Table("issues").Where(i => RecordTable.Text(i, "serviceId") == r.Q("staffId"))
                    .Select(i => RecordTable.Text(i, "machineRegion")).Where(m => !string.IsNullOrEmpty(m)).Distinct();
                return Reply.Ok(null, string.Join(",", regions));
            });

            // UpdateAdditionalExplanationReadType: query issueId, token; the additional explanations are read.
            server.Post("/issueservice/api/issues/UpdateAdditionalExplanationReadType", r => Change(r, r.Q("issueId"), issue => issue["additionalExplanationReadType"] = "1"));

            // UpdateIssueDescription: query token; JSON body the IssueInfo (issueId, issuedescription).
            server.Post("/issueservice/api/issues/UpdateIssueDesc", r =>
            {
                var body = r.Json as JObject ?? new JObject();
                return Change(r, RecordTable.Text(body, "issueId"), issue => issue["issueDescription"] = RecordTable.Text(body, "issuedescription"));
            });

            // UpdateIssueService: query issueId, serviceId (the new handler), productCode, token.
            server.Put("/issueservice/api/issues/service/update", r =>
            {
                var handler = r.Store.FindUserById(r.Q("serviceId"));
                if (handler == null) return Reply.Fail("10", "user not found");
                return Change(r, r.Q("issueId"), issue =>
                {
                    issue["serviceId"] = handler.UserId;
                    issue["serviceStaff"] = handler.NickName;
                    if (!string.IsNullOrEmpty(r.Q("productCode"))) issue["productCode"] = r.Q("productCode");
                }, "true");
            });

            // UpdateUserContact: query issueId, token; JSON body the UserContact.
            server.Post("/issueservice/api/issues/usercontact/update", r =>
            {
                var contact = r.Json as JObject;
                if (contact == null) return Reply.Fail("-400", "contact missing");
                return Change(r, r.Q("issueId"), issue => issue["userContact"] = contact, "true");
            });

            // UpdateIssueProgress (accept, resolve, reply): query token; JSON body the IssueInfo
            // (issueId, state, issueCasedetail, issueProgresses). CloseIssue: query authuserdept,
            // authuserid, token; the same body, the issue closed (Y) unless the body names a state.
            server.Post("/issueservice/api/updateIssueDetail", r => Progress(r, null));
            server.Post("/issueservice/api/issues/close", r => Progress(r, "Y"));

            // SubmitRelateIssue: query token; JSON body the client's Issue (issueId of the related
            // issue, issueProgresses). The progress records are added to that issue.
            server.Post("/issueservice/api/issues/UpdateIssueProgressAndFile", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var body = r.Json as JObject;
                var issue = body == null ? null : r.Store.Table("issues").Find(RecordTable.Text(body, "issueId"), "issueId");
                if (issue == null) return Reply.Fail("-300", "issue not found");
                AddProgresses(r.Store, issue, body.GetValue("issueProgresses", StringComparison.OrdinalIgnoreCase) as JArray);
                return Reply.Ok(null, RecordTable.Text(issue, "issueId"));
            });

            // CancelCloseIssue: query progressId, token. The close progress goes and the issue is
            // processing again.
            server.Put("/issueservice/api/issues/{issueId}/cancelclose", r => Change(r, r.Route("issueId"), issue =>
            {
                RemoveProgress(issue, r.Q("progressId"));
                issue["issueStatus"] = "N";
            }, "true"));

            // DeleteIssueProgress: DELETE …/issueprogress/{id}delete, query token.
            server.Delete("/issueservice/api/issues/issueprogress/{idDelete}", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var id = r.Route("idDelete");
                if (id.EndsWith("delete", StringComparison.OrdinalIgnoreCase)) id = id.Substring(0, id.Length - "delete".Length);
                var issue = r.Store.Table("issues").Where(i => RemoveProgress(i, id)).FirstOrDefault();
                return issue == null ? Reply.Fail("-300", "progress not found") : Reply.Envelope("200", null, null, null);
            });

            // SaveIssueSummary: query issueId, type (accept, resolved, closed, reply), processTime, token.
            server.Put("/issueservice/api/issues/saveIssueSummary", r => Change(r, r.Q("issueId"), issue =>
            {
                var summary = issue["issueSummary"] as JObject ?? new JObject { ["issueId"] = issue["issueId"] };
                var type = (r.Q("type") ?? string.Empty).ToLowerInvariant();
                var field = type.StartsWith("accept") ? "acceptTime" : type.StartsWith("resolve") ? "resolvedTime" : type.StartsWith("close") ? "closedTime" : type + "Time";
                summary[field] = r.Q("processTime");
                issue["issueSummary"] = summary;
            }));

            // GetIssueAttributes: query serviceRegion, customerServiceCode, productCode, token.
            // GetIssueClassification: query productCode, token (IssueResponse).
            server.Get("/issueservice/api/getWebIssueClassification", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                return BackendResponse.Json(new JArray(Classifications(r).Select(c => new JObject
                {
                    ["issueClassification"] = c["issueClassification"],
                    ["issueClassificationDesc"] = c["issueClassificationDesc"]
                })));
            });
            server.Get("/issueservice/getIssueClassification", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                return IssueResult(new JArray(Classifications(r).Select(c => new JObject
                {
                    ["productCode"] = c["productCode"],
                    ["issueClassification"] = c["issueClassification"],
                    ["issueClassificationDesc"] = c["issueClassificationDesc"],
                    ["issueClassificationDisplayDesc"] = c["issueClassificationDesc"]
                })));
            });

            // GetErpProgram: query productCode, erpSystemCode, token (IssueResponse).
            server.Get("/issueservice/getErpProgram", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var rows = r.Store.Table("erpPrograms").Where(p => RecordTable.Text(p, "productCode") == r.Q("productCode")
                    && (string.IsNullOrEmpty(r.Q("erpSystemCode")) || RecordTable.Text(p, "erpSystemCode") == r.Q("erpSystemCode")));
                return IssueResult(new JArray(rows.Select(p => Without(p, "id"))));
            });

            // GetProcessingIssueByServiceCode: POST, query token, serviceCode, serviceRegion, page
            // (from 1), size, searchKey. The customer's issues still open (waiting or processing)
            // whose id, CRM id or description holds the key. GetProcessingIssueCountByServiceCode: their counts.
            server.Post("/issueservice/api/GetProcessingIssuesbyServiceCode", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var rows = OpenIssues(r).OrderByDescending(i => (long)i["id"]);
                return Reply.Ok(new JObject { ["issues"] = new JArray(Reply.Page(rows, r.Q("page"), r.Q("size"), 1)) });
            });
            server.Post("/issueservice/api/issues/processingCountbyServiceCode", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var statuses = OpenIssues(r).Select(i => RecordTable.Text(i, "issueStatus")).ToList();
                return Reply.Ok(new JObject
                {
                    ["issueCount"] = new JObject
                    {
                        ["issuesCount"] = statuses.Count,
                        ["processingIssuesCount"] = statuses.Count(s => s == "N"),
                        ["waitingIssuesCount"] = statuses.Count(s => s == "I" || s == "C")
                    }
                });
            });

            // GetServiceProductTarget: query serviceRegion, staffId, refreshDate (yyyyMMdd), token.
            server.Get("/issueservice/api/getServiceProductTarget", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var rows = r.Store.Table("serviceProductTargets").Where(t => RecordTable.Text(t, "serviceRegion") == r.Q("serviceRegion")
                    && (RecordTable.Text(t, "talkDate") == null || RecordTable.Text(t, "talkDate") == r.Q("refreshDate")));
                return Reply.Ok(new JObject
                {
                    ["serviceProductCount"] = new JArray(rows.Select(t =>
                    {
                        var target = Without(t, "id");
                        target["issueNoProcess"] = r.Store.Table("issues").Where(i => RecordTable.Text(i, "serviceId") == r.Q("staffId")
                            && RecordTable.Text(i, "productCode") == RecordTable.Text(t, "productCode")
                            && (RecordTable.Text(i, "issueStatus") == "I" || RecordTable.Text(i, "issueStatus") == "C")).Count;
                        return target;
                    }))
                });
            });

            // GetAiEvaluateType: query aiEvaluateType, token, lang. Data = the evaluation types.
            server.Get("/issueservice/api/issue/ai/suggest/type", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var rows = r.Store.Table("aiEvaluateTypes").Where(t => RecordTable.Text(t, "aiEvaluateType") == r.Q("aiEvaluateType")
                    && (RecordTable.Text(t, "lang") == null || RecordTable.Text(t, "lang") == r.Q("lang")));
                return Reply.Ok(new JObject { ["data"] = new JArray(rows.Select(t => new JObject { ["id"] = t["id"], ["name"] = t["name"], ["aiEvaluateType"] = t["aiEvaluateType"], ["status"] = t["status"] ?? true })) });
            });

            // GetAiEvaluationData: query issueId, token, lang. Data = the saved IssueEvaluate, none before.
            // SaveAiEvaluationData: query token; JSON body the IssueEvaluate (kept by issue).
            server.Get("/issueservice/api/issue/ai/suggest/evaluate/result", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var evaluation = r.Store.Table("aiEvaluations").Find(r.Q("issueId"), "issueId");
                return Reply.Ok(evaluation == null ? null : new JObject { ["data"] = Without(evaluation, "id") });
            });
            server.Post("/issueservice/api/issue/ai/suggest/evaluate/{issueId}/ai", r =>
            {
                var caller = Reply.Caller(r);
                if (caller == null) return Reply.Unauthorized();
                var body = r.Json as JObject;
                if (body == null) return Reply.Fail("-400", "evaluation missing");
                var evaluations = r.Store.Table("aiEvaluations");
                var old = evaluations.Find(r.Route("issueId"), "issueId");
                if (old != null) evaluations.Remove(old);
                body.Remove("id");
                body["issueId"] = r.Route("issueId");
                if (string.IsNullOrEmpty(RecordTable.Text(body, "userId"))) body["userId"] = caller.UserId;
                evaluations.Add(body);
                return Reply.Ok();
            });

            // IssueAiResultHelp: PUT …/{issueId}/chatfilehelp/{T|F}, query token. Status "200".
            server.Put("/issueservice/api/issues/{issueId}/chatfilehelp/{isLike}", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var issue = r.Store.Table("issues").Find(r.Route("issueId"), "issueId");
                if (issue == null) return Reply.Fail("-300", "issue not found", new JObject { ["status"] = "404" });
                var detail = issue["issueCasedetail"] as JObject ?? new JObject();
                detail["chatfileHelp"] = r.Route("isLike");
                issue["issueCasedetail"] = detail;
                return Reply.Ok(new JObject { ["status"] = "200" });
            });

            // GetIssueChangeSubmiterList: query issueId, accessToken. GetServiceCodeUserInfo: query
            // serviceCode, token; the customer's users. SaveChangeSubmiter: query token; JSON body the
            // IssueChangeSubmitterInfo (issueId, operatorId, changeReson, afterSubmiter): the issue's
            // submitter changes and the change is kept. Status "200".
            server.Get("/issueservice/api/issues/select/changesubmiterhistory", r =>
            {
                if (Reply.Caller(r) == null) return V2(401, "Unauthorized");
                return V2(200, "OK", new JArray(r.Store.Table("issueSubmitterChanges").Where(c => RecordTable.Text(c, "issueId") == r.Q("issueId"))));
            });
            server.Get("/issueservice/api/issues/select/submit", r =>
            {
                if (Reply.Caller(r) == null) return V2(401, "Unauthorized");
                return V2(200, "OK", new JArray(r.Store.Users.Where(u => !string.IsNullOrEmpty(r.Q("serviceCode")) && u.ServiceCode == r.Q("serviceCode"))
                    .Select(u => new JObject { ["userId"] = u.UserId, ["name"] = u.NickName, ["email"] = u.Mail })));
            });
            server.Put("/issueservice/api/issues/changesubmiterhistory", r =>
            {
                var caller = Reply.Caller(r);
                if (caller == null) return Reply.Unauthorized();
                var change = r.Json as JObject;
                var issue = change == null ? null : r.Store.Table("issues").Find(RecordTable.Text(change, "issueId"), "issueId");
                var after = change == null ? null : r.Store.FindUserById(RecordTable.Text(change, "afterSubmiter"));
                if (issue == null || after == null) return Reply.Fail("-300", "issue or user not found", new JObject { ["status"] = "404" });
                var before = r.Store.FindUserById(RecordTable.Text(issue, "userId"));
                var operatorUser = r.Store.FindUserById(RecordTable.Text(change, "operatorId")) ?? caller;
                change["id"] = r.Store.NextId();
                change["operatorId"] = operatorUser.UserId;
                change["operatorName"] = operatorUser.NickName;
                change["operatorEmail"] = operatorUser.Mail;
                change["beforeSubmiter"] = RecordTable.Text(issue, "userId");
                change["beforeSubmiterName"] = before == null ? null : before.NickName;
                change["beforeEmail"] = before == null ? null : before.Mail;
                change["afterSubmiterName"] = after.NickName;
                change["afterEmail"] = after.Mail;
                change["changeTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                r.Store.Table("issueSubmitterChanges").Add(change);
                issue["userId"] = after.UserId;
                return Reply.Ok(new JObject { ["status"] = "200" });
            });

            // GetIssueCustomerInfo: query accessToken. The issue's customer and product.
            server.Get("/issueservice/api/issues/{issueId}/customer/info", r =>
            {
                if (Reply.Caller(r) == null) return V2(401, "Unauthorized");
                var issue = r.Store.Table("issues").Find(r.Route("issueId"), "issueId");
                if (issue == null) return V2(404, "issue not found");
                string serviceCode = RecordTable.Text(issue, "serviceCode"), productCode = RecordTable.Text(issue, "productCode");
                var customer = r.Store.Table("customers").Find(serviceCode, "serviceCode");
                var product = r.Store.Table("products").Where(p => RecordTable.Text(p, "serviceCode") == serviceCode && RecordTable.Text(p, "productCode") == productCode).FirstOrDefault();
                return V2(200, "OK", new JObject
                {
                    ["customerServiceCode"] = serviceCode,
                    ["customerName"] = customer == null ? null : customer["customerName"],
                    ["productCode"] = productCode,
                    ["productName"] = product == null ? RecordTable.Text(issue, "productCategory") : RecordTable.Text(product, "productCategory")
                });
            });

            // GetIssueUpdateFileLog: query accessToken, isClient. The logs of the update file.
            // UpdateFileRead: query userId, accessToken; the issue's update files are read.
            server.Get("/issueservice/api/issues/{isusfId}/self/update/system/file/logs", r =>
            {
                if (Reply.Caller(r) == null) return V2(401, "Unauthorized");
                return V2(200, "OK", new JArray(r.Store.Table("issueUpdateLogs").Where(l => RecordTable.Text(l, "isusfId") == r.Route("isusfId"))));
            });
            server.Put("/issueservice/api/issues/{issueId}/self/update/system/file/read", r =>
            {
                if (Reply.Caller(r) == null) return V2(401, "Unauthorized");
                if (r.Store.Table("issues").Find(r.Route("issueId"), "issueId") == null) return V2(404, "issue not found");
                foreach (var file in r.Store.Table("issueUpdateFiles").Where(f => RecordTable.Text(f, "issueId") == r.Route("issueId")))
                {
                    file["readTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    file["readUserId"] = r.Q("userId");
                }
                return V2(200, "OK");
            });

            // GetCoefficientSettingProduct: headers sid, eid, token; query serviceRegion, productCode.
            // Data = the product settings. GetProductCoefficientInfo: also lang; Data = the coefficients.
            server.Get("/aiogateway/userv2/api/productsetting/modulelevel/coefficient/list", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                return Reply.Ok(new JObject { ["data"] = new JArray(ForProduct(r, "productSettings").Select(s => s.DeepClone())) });
            });
            server.Get("/aiogateway/userv2/api/cofficient/list", r =>
            {
                if (Reply.Caller(r) == null) return Reply.Unauthorized();
                var rows = ForProduct(r, "productCoefficients").Where(c => RecordTable.Text(c, "lang") == null || RecordTable.Text(c, "lang") == r.Q("lang"));
                return Reply.Ok(new JObject { ["data"] = new JArray(rows.Select(c => c.DeepClone())) });
            });

            // The customer's reseller (agent) quota, reference data a test seeds (table
            // "issueAgents": serviceCode, productCode, agentLimitIssueCount). CheckAgent: query
            // serviceCode, productCode, token; whether the product has one. GetAgentIssueCount: the
            // quota, the issues the customer submitted for the product (table "issues") and the
            // percentage used.
            server.Get("/issueservice/api/customer/agent/check", r =>
            {
                if (Reply.Caller(r) == null) return V2(401, "Unauthorized");
                return V2(200, "OK", Agent(r) != null);
            });
            server.Get("/issueservice/api/customer/agent/count", r =>
            {
                if (Reply.Caller(r) == null) return V2(401, "Unauthorized");
                var agent = Agent(r);
                if (agent == null) return V2(404, "no agent");
                var limit = (int?)agent["agentLimitIssueCount"] ?? 0;
                var used = r.Store.Table("issues").Where(i => RecordTable.Text(i, "serviceCode") == r.Q("serviceCode") && RecordTable.Text(i, "productCode") == r.Q("productCode")).Count;
                return V2(200, "OK", new JObject
                {
                    ["agentLimitIssueCount"] = limit, ["usedCount"] = used, ["percent"] = limit == 0 ? "0" : (used * 100 / limit).ToString()
                });
            });

            // EvaluateIssue: query desc (the grades as text), token; kept on the issue (a PUT).
            server.Put("/issueservice/api/issues/{issueId}/evaluate", r => Change(r, r.Route("issueId"), issue =>
            {
                issue["evaluateDesc"] = r.Q("desc");
                issue["evaluateTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            }));

            // SaveIssueUpdateFileLog: query userId, token; JSON body IssueSelfUpdateSystemLog (its
            // isusfId names the update file), kept with the file's logs (table "issueUpdateLogs").
            server.Post("/issueservice/api/issues/{issueId}/self/update/system/log", r =>
            {
                if (Reply.Caller(r) == null) return V2(401, "Unauthorized");
                if (r.Store.Table("issues").Find(r.Route("issueId"), "issueId") == null) return V2(404, "issue not found");
                var log = r.Json as JObject;
                if (log == null) return V2(400, "log missing");
                log.Remove("id");
                log["issueId"] = r.Route("issueId");
                log["operationUserId"] = RecordTable.Text(log, "operationUserId") ?? r.Q("userId");
                r.Store.Table("issueUpdateLogs").Add(log);
                return V2(200, "OK");
            });
        }

        private static JObject Agent(BackendRequest r)
        {
            return r.Store.Table("issueAgents").Where(a => RecordTable.Text(a, "serviceCode") == r.Q("serviceCode") && RecordTable.Text(a, "productCode") == r.Q("productCode")).FirstOrDefault();
        }

        /// <summary>The issue as the desk's IssueInfo reads it (the submitted Issue's fields under the IssueInfo names too).</summary>
        private static JObject AsIssueInfo(JObject issue)
        {
            var info = (JObject)issue.DeepClone();
            info["customerServiceCode"] = issue["serviceCode"];
            info["creatdatetime"] = issue["submitTime"];
            info["issuedescription"] = issue["issueDescription"];
            info["state"] = issue["issueStatus"];
            var contact = issue["userContact"] as JObject;
            if (contact != null)
            {
                info["contactname"] = contact["name"];
                info["mail"] = contact["email"];
                info["telephone"] = contact["phone01"];
                info["cellphone"] = contact["phone02"];
            }
            return info;
        }

        private static BackendResponse IssueResult(JArray result)
        {
            return BackendResponse.Json(new JObject { ["isError"] = false, ["errCode"] = 0, ["errInfo"] = string.Empty, ["result"] = result });
        }

        /// <summary>The issues of the staff member (handler; every staff's issues for a manager) that pass the desk's filters, newest first.</summary>
        private static System.Collections.Generic.IEnumerable<JObject> StaffIssues(BackendRequest r, string staffId)
        {
            string status = r.Q("issueStatus"), start = r.Q("startTime"), end = r.Q("endTime"), region = r.Q("machineRegion");
            var classifications = (r.Q("classificationStr") ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            Func<string, string, bool> matches = (field, value) => string.IsNullOrEmpty(value) || value == field;
            Func<string, string> day = t => t == null ? string.Empty : t.Replace('/', '-').Length > 10 ? t.Replace('/', '-').Substring(0, 10) : t.Replace('/', '-');
            return r.Store.Table("issues").Where(i =>
                    (staffId == null || RecordTable.Text(i, "serviceId") == staffId)
                    && (string.IsNullOrEmpty(status) || status.Split(',').Contains(RecordTable.Text(i, "issueStatus")))
                    && (string.IsNullOrEmpty(start) || string.CompareOrdinal(day(RecordTable.Text(i, "submitTime")), day(start)) >= 0)
                    && (string.IsNullOrEmpty(end) || string.CompareOrdinal(day(RecordTable.Text(i, "submitTime")), day(end)) <= 0)
                    && matches(RecordTable.Text(i, "machineRegion"), region)
                    && matches(RecordTable.Text(i, "custlevel"), r.Q("custLevel"))
                    && matches(RecordTable.Text(i, "serviceCode"), r.Q("serviceCode"))
                    && matches(RecordTable.Text(i, "productCode"), r.Q("productCode"))
                    && matches(RecordTable.Text(i, "serviceId"), r.Q("employeeId"))
                    && matches(RecordTable.Text(i, "crmId"), r.Q("crmId"))
                    && matches(RecordTable.Text(i, "supportId"), r.Q("supportId"))
                    && (r.Q("additionalExplanationReadType") != "0" || RecordTable.Text(i, "additionalExplanationReadType") == "0")
                    && (r.Q("serviceContact") != "1" || RecordTable.Text(i, "serviceContactRed") == "true")
                    && (r.Q("projectUpdate") != "1" || RecordTable.Text(i, "projectUpdateRed") == "true")
                    && (r.Q("serialNumberUpdate") != "1" || RecordTable.Text(i, "serialNumberUpdate") == "true")
                    && (classifications.Length == 0 || classifications.Contains(Classification(i))))
                .OrderByDescending(i => (long)i["id"]);
        }

        private static string Classification(JObject issue)
        {
            var detail = issue["issueCasedetail"] as JObject;
            return detail == null ? null : RecordTable.Text(detail, "issueClassification");
        }

        /// <summary>Applies a change to the issue (code "0", Data as given), or "-300" for an unknown issue.</summary>
        private static BackendResponse Change(BackendRequest r, string issueId, Action<JObject> change, string data = null)
        {
            if (Reply.Caller(r) == null) return Reply.Unauthorized();
            var issue = string.IsNullOrEmpty(issueId) ? null : r.Store.Table("issues").Find(issueId, "issueId");
            if (issue == null) return Reply.Fail("-300", "issue not found");
            change(issue);
            return Reply.Ok(null, data);
        }

        /// <summary>The progress records and status of an IssueInfo body (code "200").</summary>
        private static BackendResponse Progress(BackendRequest r, string defaultStatus)
        {
            if (Reply.Caller(r) == null) return Reply.Unauthorized();
            var body = r.Json as JObject;
            var issue = body == null ? null : r.Store.Table("issues").Find(RecordTable.Text(body, "issueId"), "issueId");
            if (issue == null) return Reply.Fail("-300", "issue not found");
            // The client writes its IssueStatus as a number (I, C, T, N, Y, D, P, V from 0).
            var status = RecordTable.Text(body, "state") ?? defaultStatus;
            int index;
            if (int.TryParse(status, out index)) status = index >= 0 && index < 8 ? "ICTNYDPV".Substring(index, 1) : defaultStatus;
            if (!string.IsNullOrEmpty(status)) issue["issueStatus"] = status;
            var detail = body.GetValue("issueCasedetail", StringComparison.OrdinalIgnoreCase) as JObject;
            if (detail != null) issue["issueCasedetail"] = detail;
            AddProgresses(r.Store, issue, body.GetValue("issueProgresses", StringComparison.OrdinalIgnoreCase) as JArray);
            return Reply.Envelope("200", null, null, null);
        }

        private static void AddProgresses(BackendStore store, JObject issue, JArray progresses)
        {
            var list = issue["issueProgresses"] as JArray ?? new JArray();
            foreach (var progress in (progresses ?? new JArray()).OfType<JObject>())
            {
                progress["id"] = store.NextId();
                progress["issueId"] = issue["issueId"];
                list.Add(progress);
            }
            issue["issueProgresses"] = list;
        }

        private static bool RemoveProgress(JObject issue, string progressId)
        {
            var list = issue["issueProgresses"] as JArray;
            var progress = list == null ? null : list.OfType<JObject>().FirstOrDefault(p => RecordTable.Text(p, "id") == progressId);
            if (progress == null) return false;
            list.Remove(progress);
            return true;
        }

        private static System.Collections.Generic.IEnumerable<JObject> Classifications(BackendRequest r)
        {
            return r.Store.Table("issueClassifications").Where(c => RecordTable.Text(c, "productCode") == r.Q("productCode"));
        }

        private static System.Collections.Generic.IEnumerable<JObject> OpenIssues(BackendRequest r)
        {
            var key = (r.Q("searchKey") ?? string.Empty).Trim();
            return r.Store.Table("issues").Where(i => RecordTable.Text(i, "serviceCode") == r.Q("serviceCode")
                && (string.IsNullOrEmpty(r.Q("serviceRegion")) || RecordTable.Text(i, "serviceRegion") == null || RecordTable.Text(i, "serviceRegion") == r.Q("serviceRegion"))
                && "ICN".Contains(RecordTable.Text(i, "issueStatus") ?? "-")
                && (key.Length == 0 || new[] { "issueId", "crmId", "issueDescription" }.Any(f => (RecordTable.Text(i, f) ?? string.Empty).IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0)));
        }

        private static System.Collections.Generic.IEnumerable<JObject> ForProduct(BackendRequest r, string table)
        {
            return r.Store.Table(table).Where(s => RecordTable.Text(s, "productCode") == r.Q("productCode")
                && (RecordTable.Text(s, "serviceRegion") == null || RecordTable.Text(s, "serviceRegion") == r.Q("serviceRegion"))
                && (RecordTable.Text(s, "sid") == null || string.IsNullOrEmpty(r.Header("sid")) || RecordTable.Text(s, "sid") == r.Header("sid")));
        }

        private static JObject Without(JObject row, string field)
        {
            var copy = (JObject)row.DeepClone();
            copy.Remove(field);
            return copy;
        }

        /// <summary>The { status, statusDescription, response } reply (BaseResponse and its kin).</summary>
        private static BackendResponse V2(int status, string description, JToken response = null)
        {
            return BackendResponse.Json(new JObject { ["status"] = status, ["statusDescription"] = description, ["response"] = response });
        }
    }
}

