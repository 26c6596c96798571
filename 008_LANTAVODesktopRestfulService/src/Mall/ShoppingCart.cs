/*
 * A shopping cart row that wraps one Goods with a quantity and the user, and notifies bound views
 * through INotifyPropertyChanged. Quantity, Checked and TotalPrice raise PropertyChanged on every
 * set, even when the value is unchanged. TotalPrice is never derived from Quantity here, so
 * whoever changes the quantity must also set it before Order.GetOrderByCart sums it. Checked,
 * TotalPrice, CartItem and IsValid are JSON-ignored client state.
 */
using Newtonsoft.Json;
using LANTAVO.Desktop.Core;
using LANTAVO.Desktop.Core.Session;
using System;
using System.ComponentModel;

namespace LANTAVO.Desktop.RestfulService.Mall
{
    public class ShoppingCart : INotifyPropertyChanged
    {
       private int _quantity;
       private bool _checked;
       private decimal _totalPrice;

       public event PropertyChangedEventHandler PropertyChanged;

       /// <summary>
       /// Creates an unsaved row for the current session user. goods must be non-null because its
       /// GoodsId is copied; Id and CreateTime stay at their defaults, and TotalPrice stays 0 until
       /// set.
       /// </summary>
       public static ShoppingCart GetShoppingCart(int quantity,Goods goods)
       {
           return new ShoppingCart()
           {
               Goods=goods,
               Quantity=quantity,
               UserId=UserSession.Current.UserId,
               GoodsId=goods.GoodsId
           };
       }

       public int Id { get; set; }

       public string UserId { get; set; }

       public Goods Goods { get; set; }

       public int GoodsId { get; set; }

       public int Quantity
       {
           get { return _quantity; }
           set
           {
               _quantity = value;
               if (PropertyChanged != null)
               {
                   PropertyChanged(this, new PropertyChangedEventArgs("Quantity"));
               }
           }
       }

       [JsonConverter(typeof(TimeZoneTransferConverter))]
       public DateTime CreateTime { get; set; }
       [JsonIgnore]
       public ShoppingCartItem CartItem { get; set; }
       [JsonIgnore]
       public bool Checked
       {
           get { return _checked; }
           set
           {
               _checked = value;
               if (PropertyChanged != null)
               {
                   PropertyChanged(this, new PropertyChangedEventArgs("Checked"));
               }
           }
       }
       [JsonIgnore]
       public decimal TotalPrice
       {
           get{ return _totalPrice;}
           set
           {
               _totalPrice = value;
               if (PropertyChanged != null)
               {
                   PropertyChanged(this,new PropertyChangedEventArgs("TotalPrice"));
               }
           }
       }
       /// <summary>
       /// False when Goods is missing or its Status is anything other than GoodsStatus.Shelf.
       /// </summary>
       [JsonIgnore]
       public bool IsValid
       {
           get
           {
               if (this.Goods == null || this.Goods.Status != GoodsStatus.Shelf)
               {
                   return false;
               }
               return true;
           }
       }
    }

    /// <summary>
    /// Flat copy of goods fields for one cart row, tied to a cart by CartId; ShoppingCart exposes
    /// one as CartItem.
    /// </summary>
    public class ShoppingCartItem
    {
        public int Id { get; set; }
        public int CartId { get; set; }
        public String GoodsName { get; set; }
        public decimal UnitPrice { get; set; }
        public String GoodsCode { get; set; }
        public String Description { get; set; }
        public String org_RTK { get; set; }
        public String ImageAddress { get; set; }
    }


}
