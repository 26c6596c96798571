/*
 * Holds one shared instance of each of the order, goods, cart and evaluation services, created
 * when the class is first used and handed out through static getters; the private constructor
 * blocks instances.
 */
using LANTAVO.Desktop.RestfulService.Evaluation;
using LANTAVO.Desktop.RestfulService.Mall;
namespace LANTAVO.Desktop.Client.TelbeRa
{
    internal sealed class ServiceFactory
    {
        private static readonly IOrderService orderService = new OrderService();
        private static readonly IGoodsService goodsService = new GoodsService();
        private static readonly IShoppingCartService cartService = new ShoppingCartService();
        private static readonly IEvaluationService evaluationService = new EvaluationService();
        /// <summary>
        /// Null until RegisterPageManager is called; each call replaces the previous PageManager
        /// with one for the given window.
        /// </summary>
        private static PageManager pageManager;

        private ServiceFactory()
        {
        }

        public static IOrderService OrderService
        {
            get { return orderService; }
        }

        public static PageManager PageManager
        {
            get { return pageManager; }
        }

        public static IShoppingCartService CartService
        {
            get { return cartService; }
        }

        public static void RegisterPageManager(MainWindow parentWindow)
        {
            pageManager = new PageManager(parentWindow);
        }

        public static IGoodsService GoodsService
        {
            get { return goodsService; }
        }

        public static IEvaluationService EvaluationService
        {
            get { return evaluationService; }
        }
    }
}
