/*
 * Builds an order on the client from either a list of Goods or a list of ShoppingCart rows, ready
 * for OrderService.SubmitOrder. Both factories follow one shape. They fill OrderDetailList and the
 * totals through a GetDetailData overload, mark the order Unpaid with a "Create Order" state, and
 * copy the user id and service code from UserSession.Current, which must be set before they run.
 * The derived OrderTpye is JSON-ignored and decided by the first detail line alone.
 */
using Newtonsoft.Json;
using LANTAVO.Desktop.Core.Session;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LANTAVO.Desktop.RestfulService.Mall
{
    public class Order
    {
        public int Id { get; set; }
        public string OrderCode { get; set; }
        public decimal TotalPrice { get; set; }
        public decimal PayPrice { get; set; }
        [JsonConverter(typeof(Desktop.Core.TimeZoneTransferConverter))]
        public DateTime CreateTime { get; set; }
        public string Remark { get; set; }
        public string UserId { get; set; }
        public bool IsShoppingCart { get; set; }
        public List<OrderDetail> OrderDetailList { get; set; }
        public OrderStateDetail OrderState { get; set; }
        public Invoice InvoiceInfo { get; set; }
        public Payment PaymentInfo { get; set; }
        public string CustomerServiceCode { get; set; }
        public Contract ContractInfo { get; set; }
        public CustomerInvoice CustomerInvoice { get; set; }
        /// <summary>
        /// Only OrderDetailList[0] is inspected. An org_RTK containing "service" (ordinal,
        /// case-sensitive) gives ServiceOrder; any other value, a null org_RTK, or an empty list
        /// gives CourseOrder.
        /// </summary>
        [JsonIgnore]
        public OrderTpye OrderTpye
        {
            get
            {
                if (OrderDetailList.Count > 0)
                {
                    if (OrderDetailList[0].org_RTK != null && OrderDetailList[0].org_RTK.Contains("service"))
                    {
                        return OrderTpye.ServiceOrder;
                    }
                    else
                    {
                        return OrderTpye.CourseOrder;
                    }
                }
                else
                {
                    return OrderTpye.CourseOrder;
                }
            }
        }

        /// <summary>
        /// Builds an unsaved order from goods bought directly, using each item's Quantity (default
        /// 1) as the line quantity; IsShoppingCart stays false.
        /// </summary>
        public static Order GetOrderByGoods(List<Goods> list)
        {
            Order order = new Order();
            GetDetailData(list, order);
            order.OrderState = new OrderStateDetail()
            {
                Operate = "Create Order",
                OrderStatus = OrderStatus.Unpaid,
                UserId = UserSession.Current.UserId,
            };
            order.CustomerServiceCode = UserSession.Current.ServiceCode;
            // Assigns the default DateTime value, not the current time.
            order.CreateTime = new DateTime();
            order.UserId = UserSession.Current.UserId;
            return order;
        }

        /// <summary>
        /// Cart overload: price and goods fields come from each row's Goods, while quantity and the
        /// running total come from the row itself. The total adds each row's TotalPrice as already
        /// set on the cart, not UnitPrice times Quantity. A row with price 10, quantity 3 and
        /// TotalPrice 30 adds 30, and an empty list gives 0.
        /// </summary>
        private static void GetDetailData(List<ShoppingCart> list, Order order)
        {
            order.OrderDetailList = new List<OrderDetail>();
            OrderDetail orderDetail = null;
            decimal totalPrice = 0;
            foreach (var item in list)
            {
                orderDetail = new OrderDetail();
                orderDetail.UnitPrice = item.Goods.Price;
                orderDetail.Quantity = item.Quantity;
                orderDetail.GoodsId = item.GoodsId;
                orderDetail.GoodsName = item.Goods.GoodsName;
                orderDetail.GoodsCode = item.Goods.GoodsCode;
                orderDetail.Description = item.Goods.Description;
                orderDetail.ImageAddress = item.Goods.ImageAddress;
                orderDetail.org_RTK = item.Goods.org_RTK;
                totalPrice += item.TotalPrice;
                order.OrderDetailList.Add(orderDetail);
            }
            // TotalPrice and PayPrice both receive the same sum.
            order.TotalPrice = order.PayPrice = totalPrice;
        }

        /// <summary>
        /// Same as GetOrderByGoods, but built from cart rows, and it sets IsShoppingCart to true.
        /// </summary>
        public static Order GetOrderByCart(List<ShoppingCart> list)
        {
            Order order = new Order();
            GetDetailData(list, order);
            order.IsShoppingCart = true;
            order.OrderState = new OrderStateDetail()
            {
                Operate = "Create Order",
                OrderStatus = OrderStatus.Unpaid,
                UserId = UserSession.Current.UserId,
            };
            order.CustomerServiceCode = UserSession.Current.ServiceCode;
            order.CreateTime = new DateTime();
            order.UserId = UserSession.Current.UserId;
            return order;
        }

        /// <summary>
        /// Goods overload: each line adds Price times Quantity. Goods priced 12.50 and 7.00, each
        /// with the default quantity 1, give a TotalPrice of 19.50.
        /// </summary>
        private static void GetDetailData(List<Goods> list, Order order)
        {
            order.OrderDetailList = new List<OrderDetail>();
            OrderDetail orderDetail = null;
            decimal totalPrice = 0;
            foreach (var item in list)
            {
                orderDetail = new OrderDetail();
                orderDetail.UnitPrice = item.Price;
                orderDetail.Quantity = item.Quantity;
                orderDetail.GoodsId = item.GoodsId;
                orderDetail.GoodsName = item.GoodsName;
                orderDetail.GoodsCode = item.GoodsCode;
                orderDetail.Description = item.Description;
                orderDetail.ImageAddress = item.ImageAddress;
                orderDetail.org_RTK = item.org_RTK;
                totalPrice += (orderDetail.UnitPrice * orderDetail.Quantity);
                order.OrderDetailList.Add(orderDetail);
            }
            order.TotalPrice = order.PayPrice = totalPrice;
        }
    }

}
