using System;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Threading.Tasks;
using BackendStandIn.Areas;
using LANTAVO.Common;
using LANTAVO.Desktop.Client.TelbeRa;
using LANTAVO.Desktop.Core.Communication.SharedMemory;
using LANTAVO.Desktop.Core.Session;
using LANTAVO.Desktop.RestfulService.Mall;
using RestSharp;
using Xunit;

namespace LANTAVO.Tests
{
    /// <summary>
    /// 019's pages are WPF (none can be made under Mono): these tests make the calls the goods
    /// grid, the detail pages, the cart page and the purchase window make, through the program's
    /// ServiceFactory and with their arguments, against the stand-in. The user comes from the
    /// shared session, as the program takes it.
    /// </summary>
    [Collection(BackendFixture.Collection)]
    public class MallTests : IDisposable
    {
        /// <summary>The pages' DataPager defaults: 10 rows, pages counted from 1.</summary>
        private const int PageSize = 10;
        private const string Product = "P19";
        private readonly MemoryMappedFile _session = MappedFileServer.CreateMappedFile(UserSession.SessionKey);
        private readonly BackendFixture _backend;
        private readonly string _userId;
        private readonly string _token;

        public MallTests(BackendFixture backend)
        {
            _backend = backend;
            backend.Server.Reset();
            var user = backend.Store.AddUser("mall.buyer", "pw", "SC19");
            _userId = user.UserId;
            _token = backend.Store.IssueToken(user);
            var session = new UserSession { UserId = _userId, AccessToken = _token, ServiceCode = "SC19", ServiceRegion = "CN" };
            session.CustomerBasicInfo.ProductInfo.ProductCode = Product;
            BackendFixture.WriteSession(session);
        }

        public void Dispose()
        {
            _session.Dispose();
        }

        private static T Run<T>(Task<IRestResponse<T>> request) where T : LANTAVO.Desktop.RestfulService.ResponseBase
        {
            T data = TestRuns.Run(request);
            Assert.Equal("0", data.Code);
            return data;
        }

        [Fact]
        public void GoodsList_OfATab_IsPagedForTheUsersProduct()
        {
            for (int i = 0; i < 11; i++) MallArea.AddGoods(_backend.Store, "Course " + i, "mall_course", Product, 100);
            MallArea.AddGoods(_backend.Store, "Package", "mall_coursepackage", Product, 300);
            MallArea.AddGoods(_backend.Store, "Service", "mall_service", Product, 50);
            MallArea.AddGoods(_backend.Store, "Other product", "mall_course", "P99", 100);
            var session = UserSession.Current;
            var product = session.CustomerBasicInfo.ProductInfo.ProductCode;

            // UniFormGrid.ReloadData for the "course" tab: the pager's total, then each page.
            Assert.Equal("12", Run(ServiceFactory.GoodsService.GetGoodsCountByRtk("course", product, session.AccessToken)).Data);
            var first = Run(ServiceFactory.GoodsService.GetGoodsListByRtk("course", PageSize, 1, product, session.AccessToken)).GoodsList;
            var second = Run(ServiceFactory.GoodsService.GetGoodsListByRtk("course", PageSize, 2, product, session.AccessToken)).GoodsList;
            Assert.Equal(10, first.Count);
            Assert.Equal(2, second.Count);
            Assert.Equal(12, first.Concat(second).Select(g => g.GoodsId).Distinct().Count());
            Assert.Contains(second, g => g.org_RTK == "mall_coursepackage" && g.Price == 300 && g.Status == GoodsStatus.Shelf);

            Assert.Equal("Service", Assert.Single(Run(ServiceFactory.GoodsService.GetGoodsListByRtk("service", PageSize, 1, product, session.AccessToken)).GoodsList).GoodsName);
        }

        [Fact]
        public void Order_PlacedFromTheCart_TakesTheValidLines_AndIsListed()
        {
            var course = MallArea.AddGoods(_backend.Store, "Ledger course", "mall_course", Product, 200).ToObject<Goods>();
            var service = MallArea.AddGoods(_backend.Store, "On-site service", "mall_service", Product, 50).ToObject<Goods>();
            var withdrawn = MallArea.AddGoods(_backend.Store, "Withdrawn", "mall_course", Product, 80, (int)GoodsStatus.UnShelf).ToObject<Goods>();
            var session = UserSession.Current;

            // The course detail page adds a course as one item; the service page adds its quantity.
            Run(ServiceFactory.CartService.SubmitCart(ShoppingCart.GetShoppingCart((int)CartType.UserCart, course), session.AccessToken));
            Run(ServiceFactory.CartService.SubmitCart(ShoppingCart.GetShoppingCart(3, service), session.AccessToken));
            Run(ServiceFactory.CartService.SubmitCart(ShoppingCart.GetShoppingCart(1, withdrawn), session.AccessToken));

            // CartListPage: the count, the page of lines with their totals, all checked, the valid ones bought.
            Assert.Equal("3", Run(ServiceFactory.CartService.GetCartCount(session.UserId, session.AccessToken)).Data);
            var lines = Run(ServiceFactory.CartService.GetCartList(PageSize, 1, session.UserId, session.AccessToken)).CartList;
            lines.ForEach(p => { p.TotalPrice = p.Goods == null ? 0 : p.Quantity * p.Goods.Price; p.Checked = true; });
            var order = Order.GetOrderByCart(lines.Where(p => p.Checked && p.IsValid).ToList());

            // PurchaseWindow: the submitted order comes back as "<code>;<id>".
            var placed = Run(ServiceFactory.OrderService.SubmitOrder(order, session.AccessToken)).Data.Split(';');

            // OrderListPage: the order is listed with its lines; the cart keeps only the withdrawn goods.
            Assert.Equal("1", Run(ServiceFactory.OrderService.GetMyOrderCount(session.UserId, session.AccessToken)).Data);
            var listed = Assert.Single(Run(ServiceFactory.OrderService.GetOrderList(PageSize, 1, session.UserId, session.AccessToken)).OrderList);
            Assert.Equal(placed[0], listed.OrderCode);
            Assert.Equal(int.Parse(placed[1]), listed.Id);
            Assert.Equal(350m, listed.TotalPrice);
            Assert.Equal(OrderStatus.Unpaid, listed.OrderState.OrderStatus);
            Assert.Equal(new[] { 1, 3 }, listed.OrderDetailList.OrderBy(d => d.Quantity).Select(d => d.Quantity));
            Assert.Equal(withdrawn.GoodsId, Assert.Single(Run(ServiceFactory.CartService.GetCartList(PageSize, 1, session.UserId, session.AccessToken)).CartList).GoodsId);
        }
    }
}
