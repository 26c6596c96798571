using System;
using System.Reflection;
using System.Runtime.Serialization;
using LANTAVO.Common.Command;
using LANTAVO.Desktop.Client.IM;
using LANTAVO.Desktop.Components.IM;
using Xunit;

namespace LANTAVO.Tests
{
    /// <summary>
    /// 005 Client.IM: ChatMainWindow's start logic, on a window made without its constructor, so
    /// that no WPF member runs (GetArgs and CheckReleaseNumberCore touch only fields).
    /// </summary>
    public class ClientIMTests : IDisposable
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.NonPublic;

        private readonly ChatMainWindow _window = (ChatMainWindow)FormatterServices.GetUninitializedObject(typeof(ChatMainWindow));

        public void Dispose()
        {
            App.My_CommandArg = null;
            ChatConst.IsShowRobot = false;
        }

        private object Call(string name, params object[] args)
        {
            return typeof(ChatMainWindow).GetMethod(name, Flags).Invoke(_window, args);
        }

        private object this[string field]
        {
            get { return typeof(ChatMainWindow).GetField(field, Flags).GetValue(_window); }
            set { typeof(ChatMainWindow).GetField(field, Flags).SetValue(_window, value); }
        }

        /// <summary>App parses the command line into My_CommandArg; Loaded reads it through GetArgs.</summary>
        private ParamsContext GetArgs(params string[] commandLine)
        {
            App.My_CommandArg = commandLine.Length == 0 ? null : CommandLine.Parse(commandLine);
            _window.SessionKey = string.Empty; // as the constructor leaves it
            return (ParamsContext)Call("GetArgs");
        }

        [Fact]
        public void GetArgs_ReadsTheMessageCentreLaunch()
        {
            // As 016 ShellMessageManager.StartChatWindow(toUserId, "EXCLUSIVE_TEXT", productCode, applyId, true) starts the program.
            var context = GetArgs("-sessionKey", "scp_session", "-chat", "staff01", "-isOwner", "-isContactClient", "-applyId", "a1", "-productCode", "02");

            Assert.Equal("scp_session", _window.SessionKey);
            Assert.Equal("staff01", context.SelectUserId);
            Assert.True(context.IsOwner);
            Assert.True(context.IsContactClient);
            Assert.False(context.IsAudio);
            Assert.Equal("a1", context.ApplyId);
            Assert.Equal("02", context.ProductCode);

            // The shell's IM command and StartChatWindow(bool) pass the robot switch as false / True.
            GetArgs("-isShowRobot", "True", "-sessionKey", "scp_session");
            Assert.True(ChatConst.IsShowRobot);
            GetArgs("-isShowRobot", "false", "-sessionKey", "scp_session");
            Assert.False(ChatConst.IsShowRobot);
        }

        [Fact]
        public void GetArgs_WithoutSessionKey_LeavesTheKeyEmpty()
        {
            // Loaded then shows LoginError and ends the process; the rest is still read.
            var context = GetArgs("-imSource", "DmpPlan", "-dmpPlanId", "p1", "-dmpPlanProductCode", "02");
            Assert.Equal(string.Empty, _window.SessionKey);
            Assert.Equal("DmpPlan", context.ImSource);
            Assert.Equal("p1", context.DmpPlanId);
            Assert.Equal("02", context.DmpPlanProductCode);

            // No arguments at all: no context, Loaded makes an empty one.
            Assert.Null(GetArgs());
            Assert.Equal(string.Empty, _window.SessionKey);
        }

        [Fact]
        public void CheckReleaseNumber_StartsTheNoticeNumbersAgainOnANewDay()
        {
            this["_toDayValue"] = DateTime.Today.AddDays(-1);
            this["_webNotifyNumberCount"] = 7;
            this["_teamNotifyNumberCount"] = 3;
            this["_exclusiveNotifyNumberCount"] = 5;

            Call("CheckReleaseNumberCore", (object)null);
            Assert.Equal(DateTime.Today, this["_toDayValue"]);
            Assert.Equal(0, this["_webNotifyNumberCount"]);
            Assert.Equal(0, this["_teamNotifyNumberCount"]);
            Assert.Equal(0, this["_exclusiveNotifyNumberCount"]);

            // The same day keeps counting.
            this["_webNotifyNumberCount"] = 4;
            Call("CheckReleaseNumberCore", (object)null);
            Assert.Equal(4, this["_webNotifyNumberCount"]);
        }
    }
}
