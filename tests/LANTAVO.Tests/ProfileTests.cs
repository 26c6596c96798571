using System;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.RestfulService.Authentication;
using Xunit;
using static LANTAVO.Tests.TestRuns;

namespace LANTAVO.Tests
{
    /// <summary>
    /// 013's home page (ProfilePage, WPF): its type initializer builds WPF key frames, so no page is
    /// made; the tests make the calls under its buttons as the page makes them.
    /// </summary>
    [Collection(BackendFixture.Collection)]
    public class ProfileTests : IDisposable
    {
        private readonly BackendFixture _backend;
        private readonly ApplicationContext _context = BackendFixture.EnsureApplicationContext();

        public ProfileTests(BackendFixture backend)
        {
            _backend = backend;
            backend.Server.Reset();
        }

        public void Dispose()
        {
            _context.ClearSession();
        }

        [Fact]
        public void MallSignOnToken_IsOneTheBackendIssuedToTheSignedInUser()
        {
            var user = _backend.Store.AddUser("market.user", "pw", "SC13");
            _context.UserId = user.UserId;

            // TryGetSignOnToken_V2 (imgShoppingMall): the signed-in user's id and service code; its token goes into the sso-login link.
            var result = Run(new AuthorizeService().TryGetSignOnToken(_context.UserId, _context.CustomerBasicInfo.CustomerServiceCode));

            Assert.Same(user, _backend.Store.UserByToken(result.token));
        }
    }
}
