/*
 * Exercises the evaluation and version-notes services through BackendFixture's shared server. Each
 * test seeds tables in the fixture's store, issues a token for a new user, calls a service and
 * then checks what a later call returns. The constructor resets the server before every test,
 * because the assertions on exact item names and on a single listed row assume the store holds
 * only what that test adds. Run blocks on each service task, so every step has finished before the
 * next call reads its effect.
 */
using System.Collections.Generic;
using System.Linq;
using LANTAVO.Desktop.Components.Common;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Evaluation;
using LANTAVO.Desktop.RestfulService.Evaluation.Model;
using LANTAVO.Desktop.RestfulService.VersionNotes;
using Newtonsoft.Json.Linq;
using Xunit;
using static LANTAVO.Tests.TestRuns;

namespace LANTAVO.Tests
{
    /// <summary>
    /// 004's dialogs run their requests in their windows; these tests make the same calls with the
    /// same values against the stand-in backend (the windows themselves need WPF).
    /// </summary>
    [Collection(BackendFixture.Collection)]
    public class ComponentsCommonTests
    {
        private readonly BackendFixture _backend;

        public ComponentsCommonTests(BackendFixture backend)
        {
            _backend = backend;
            backend.Server.Reset();
        }

        /// <summary>
        /// EvaluationGradeWindow: load the grade of each object, stamp object and user, rate the
        /// items, submit the list; the next load shows the ratings and the comment.
        /// </summary>
        [Fact]
        public void EvaluationGrade_SubmittedAsTheWindowDoes_IsLoadedBack()
        {
            var user = _backend.Store.AddUser("eva.user", "pw");
            var token = _backend.Store.IssueToken(user);
            // Two items under category 3 make up the grade's item list, and the load returns them
            // in the order they were added: Speed, then Quality.
            _backend.Store.Table("evaluationItems").Add(new JObject { ["categoryId"] = 3, ["itemId"] = 1, ["itemName"] = "Speed" });
            _backend.Store.Table("evaluationItems").Add(new JObject { ["categoryId"] = 3, ["itemId"] = 2, ["itemName"] = "Quality" });
            // Only the category and the object of this object reach the service calls; IsReadOnly
            // is set as the window sets it but is not read here.
            var obj = new EvaluationGradeObject { Evaluation_category = 3, Evaluation_object = "1001", IsReadOnly = false };
            var service = new EvaluationService();

            // On the first load of an object no one has graded, the grade still comes back with
            // the category's items, each valued 0, ready for the window to fill in.
            var loaded = Run(service.GetEvaluationGrade(token, obj.Evaluation_category, obj.Evaluation_object, user.UserId));
            Assert.Equal("0", loaded.Code);
            var grade = loaded.EvaluationGrade;
            Assert.Equal(new[] { "Speed", "Quality" }, grade.EvaluationGradeItems.Select(i => i.Evaluation_item_name));
            Assert.All(grade.EvaluationGradeItems, i => Assert.Equal(0d, i.Evaluation_grade_value));

            // The loaded grade is stamped with the object and the user as the window stamps it,
            // before anything is submitted.
            grade.Evaluation_object_id = obj.Evaluation_object;
            grade.Evaluation_grade_user_id = user.UserId;
            grade.EvaluationGradeItems[0].Evaluation_grade_value = 8;
            grade.EvaluationGradeItems[1].Evaluation_grade_value = 6;
            // The overall value is set directly, not computed. With 8 and 6 it equals their mean
            // of 7, and the later load must return exactly 7.
            grade.Evaluation_grade_value = 7;
            // The comment carries the same category 3 and object 1001 as the grade, so the next
            // load of that pair returns it with the grade.
            grade.EvaluateComments = new List<EvaluationComment2> { new EvaluationComment2 { CategoryId = 3, ObjectId = "1001", CommentUserId = user.UserId, CommentContent = "quick and right", ParentId = "" } };
            Assert.Equal("0", Run(service.SubmitEvaluationGradeList(new List<EvaluationGrade> { grade }, token)).Code);

            // Literal 3 and "1001" are used instead of obj, which shows the saved data is found by
            // category, object and user and not by the grade instance.
            var again = Run(service.GetEvaluationGrade(token, 3, "1001", user.UserId)).EvaluationGrade;
            Assert.Equal(7d, again.Evaluation_grade_value);
            Assert.Equal(new[] { 8d, 6d }, again.EvaluationGradeItems.Select(i => i.Evaluation_grade_value));
            Assert.Equal("quick and right", again.EvaluateComments.Single().CommentContent);
        }

        /// <summary>
        /// VersionNotesWindow(true) lists platform "1" and opens the detail of a listed version;
        /// unreleased versions and other platforms stay out of the list.
        /// </summary>
        [Fact]
        public void VersionNotes_ListsTheReleasedVersionsOfThePlatform_AndReadsADetail()
        {
            var token = _backend.Store.IssueToken(_backend.Store.AddUser("notes.user", "pw"));
            var notes = _backend.Store.Table("versionNotes");
            // This is the only row that is both released (versionStatus "1") and on platform 1.
            // Add returns the stored row with the id the store assigned, and that id is compared
            // against the detail later.
            var released = notes.Add(new JObject
            {
                ["versionName"] = "V3.2", ["platformId"] = 1, ["versionStatus"] = "1", ["releaseTime"] = "2024-05-01 10:00:00", ["langStr"] = "zh-TW,en-US",
                ["items"] = new JArray(new JObject { ["type"] = 0, ["descHtmlUS"] = "<p>New <b>search</b></p>" })
            });
            // V3.3 is unreleased and V9.0 belongs to platform 2, so the list must leave both out
            // and return a single entry.
            notes.Add(new JObject { ["versionName"] = "V3.3", ["platformId"] = 1, ["versionStatus"] = "0", ["langStr"] = "en-US" });
            notes.Add(new JObject { ["versionName"] = "V9.0", ["platformId"] = 2, ["versionStatus"] = "1", ["langStr"] = "en-US" });
            var service = new VersionNotesService();

            // The first argument is the platform id, and the second value is passed on exactly as
            // the window passes it.
            var list = Run(service.GetVersionNotesList("1", "241199971893824", token));
            Assert.Equal(200, list.status);
            var listed = Assert.Single(list.response.list);
            Assert.Equal("V3.2", listed.versionName);

            // The detail is requested with the id taken from the list entry, as a string, so the
            // test also checks that the list and the detail agree on ids.
            var detail = Run(service.GetVersionNotesDetail(listed.id.ToString(), "241199971893824", token));
            Assert.Equal(200, detail.status);
            Assert.Equal((long)released["id"], detail.response.id);
            var item = Assert.Single(detail.response.items);
            Assert.Equal(0, item.type);
            // The item's HTML comes back verbatim; it is not converted on the way.
            Assert.Equal("<p>New <b>search</b></p>", item.descHtmlUS);
        }
    }
}
