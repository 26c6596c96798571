using System.Linq;
using LANTAVO.Common;
using LANTAVO.Desktop.Components.IM;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.Domain.Model;
using LANTAVO.Desktop.MessageCenter.Implement;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.KnowledgeBase.Implement;
using LANTAVO.Desktop.RestfulService.KnowledgeBase.Model;
using LANTAVO.Desktop.WPF.Utility;
using Newtonsoft.Json.Linq;
using Xunit;
using static LANTAVO.Tests.TestRuns;

namespace LANTAVO.Tests
{
    /// <summary>
    /// The customer's robot chat of TextServiceChatControl (027). The control is a WPF UserControl
    /// and decides inside itself (which robot answers, the turn-to-a-person keyword and count); these
    /// tests make its calls with the values it passes against the stand-in backend, and run the
    /// in-depth AI answer through 027's own ChatService.
    /// </summary>
    [Collection(BackendFixture.Collection)]
    public class TextServiceChatTests
    {
        private readonly BackendFixture _backend;
        private readonly UserSession _customer;
        private readonly string _token;

        public TextServiceChatTests(BackendFixture backend)
        {
            _backend = backend;
            backend.Server.Reset();
            var user = backend.Store.AddUser("robot.customer", "pw", "SC100");
            _token = backend.Store.IssueToken(user);
            _customer = new UserSession { UserId = user.UserId, AccessToken = _token, Token = _token, ServiceCode = "SC100", ServiceRegion = "TW", Language = "zh-TW", Sid = 7 };
            _customer.CustomerBasicInfo = new CustomerBasicInfo { CustomerServiceCode = "SC100", ProductInfo = new ProductInfo { ProductCode = "02" } };
            ChatConst.CurrentUser = _customer;
            var knowledge = backend.Store.Table("robotKnowledge");
            knowledge.Add(new JObject { ["productCode"] = "02", ["keywords"] = "invoice,receipt", ["subject"] = "Void an invoice", ["answer"] = "Open the invoice and choose Void.", ["knowledgeNo"] = 501, ["knowledgeType"] = "0", ["kbTitles"] = "Void an invoice,Invoice numbers" });
        }

        /// <summary>
        /// The knowledge check list tells which robots the customer has; the knowledge-center robot
        /// answers a question by its keyword, read as GetRobotMessage_KnowledgeCenter reads it, and
        /// a question it does not know comes back without an answer (the control counts it).
        /// </summary>
        [Fact]
        public void KnowledgeCenterRobot_CheckListAndKeywordAnswer()
        {
            _backend.Store.Table("robotAw").Add(new JObject { ["serviceCode"] = "SC100", ["productCode"] = "02", ["serviceRegion"] = "TW", ["applicationCode"] = "kc", ["data"] = true });
            var service = new KnowledgeBaseService();

            var aw = Run(service.GetAwList("SC100", "02", "7", "0", "TW"));
            Assert.Equal(200, aw.status);
            Assert.True(aw.response.Single(a => a.applicationCode == "kc").data);
            Assert.Empty(Run(service.GetAwList("SC999", "02", "7", "0", "TW")).response);

            var res = Run(service.GetKnowledgeCenterRobotChat("how do I void an invoice?", "02", "zh-TW", "TW", "robot"));
            Assert.Equal("0", res.Code);
            var kc = JsonHelper.DeserializeJsonToObject<KnowledgeCenterRobotReponse>(JsonHelper.SerializeObject(res.Data, true), false);
            Assert.Equal("Open the invoice and choose Void.", kc.answer);
            Assert.Equal(501, kc.knowledge_no);
            Assert.Equal("Void an invoice", kc.recommend.Single().original_knowledge_subject);

            var unknown = Run(service.GetKnowledgeCenterRobotChat("the printer is jammed", "02", "zh-TW", "TW", "robot"));
            Assert.True(string.IsNullOrEmpty(JsonHelper.DeserializeJsonToObject<KnowledgeCenterRobotReponse>(JsonHelper.SerializeObject(unknown.Data, true), false).answer));
        }

        /// <summary>
        /// Turn to a person: the keyword and count settings of the product, then the application
        /// the control makes with the keyword's service group (ticket, then requirement).
        /// </summary>
        [Fact]
        public void TurnToAPerson_KeywordSettingsAndApplication()
        {
            _backend.Store.Table("robotKeywords").Add(new JObject { ["productCode"] = "02", ["serviceRegion"] = "TW", ["keyword"] = "agent,person", ["changeMechanismId"] = 1, ["serviceGroupKeyword"] = "ERP", ["serviceGroupAttribute"] = "080A", ["changeToProductCode"] = "10" });
            _backend.Store.Table("robotTurnCount").Add(new JObject { ["productCode"] = "02", ["serviceRegion"] = "TW", ["count"] = 3 });
            var service = new TextCustomerService();

            var keyword = Run(service.GetTurnChatServiceKeyWords(_token, "7", "TW", "02")).Data.Single();
            Assert.Equal(1, keyword.changeMechanismId);
            Assert.Equal("10", keyword.changeToProductCode);
            Assert.Equal(3, Run(service.GetTurnChatServiceCount(_token, "7", "TW", "02")).Data.Single().count);

            Assert.Equal("200", Run(service.ApplyCustomerServiceTicket(_customer.UserId, "apply1", keyword.changeToProductCode, _token, "PC1", "1.0", "TW", "TW", "zh-TW", keyword.serviceGroupAttribute, keyword.serviceGroupKeyword)).Code);
            var apply = _backend.Store.Table("textServiceApplies").Find("apply1", "applyId");
            Assert.Equal(new[] { "10", "080A", "ERP", "ticket" }, new[] { (string)apply["productCode"], (string)apply["classificationNo"], (string)apply["keyword"], (string)apply["status"] });
            Assert.Equal("200", Run(service.RequireCustomerService("apply1", _token)).Code);
            Assert.Equal("required", (string)apply["status"]);
        }

        /// <summary>
        /// A knowledge answer is cleared of markup before the robot shows it: a character reference
        /// goes, and the text after it up to a later semicolon stays.
        /// </summary>
        [Fact]
        public void KnowledgeAnswer_ClearHtmlKeepsTextAfterCharacterReference()
        {
            Assert.Equal("Opentheinvoice;thenchooseVoid.", TextServiceChatControl.ClearHtml("<p>Open&#160;the invoice; then choose Void.</p>"));
        }

        /// <summary>
        /// The in-depth AI robot (027's ChatService over the AI text stream): the streamed answer,
        /// the knowledge list sent as a text reply, and the failure of an unknown question.
        /// </summary>
        [Fact]
        public void InDepthAiRobot_AnswersFromTheStream()
        {
            var result = ChatService.Instance.SmartQA("invoice void?", null, "", _token, _customer.UserId, "", null).feedResult;
            Assert.Equal("Open the invoice and choose Void.", result["CONTENT"]);
            Assert.Equal(new[] { "Void an invoice", "Invoice numbers" }, JsonHelper.DeserializeJsonToList<LANTAVO.Desktop.RestfulService.IndepthAi.Model.aiKbInfo>(result["AI_KB"]).Select(k => k.title));

            var failed = ChatService.Instance.SmartQA("the printer is jammed", null, "", _token, _customer.UserId, "", null).feedResult;
            Assert.False(failed.ContainsKey("CONTENT"));
            Assert.Equal("no answer.", failed["ERROR"]);
        }
    }
}
