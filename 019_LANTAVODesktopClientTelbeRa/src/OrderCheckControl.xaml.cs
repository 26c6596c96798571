/*
 * Shows an order's total price and detail lines for review, and passes submit, pay and cancel
 * clicks on to subscribers of its three events. OrderData must be set before Window_Loaded runs
 * InitData, which reads it; submit and pay first copy the remark box into the order.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using LANTAVO.Desktop.RestfulService.Mall;

namespace LANTAVO.Desktop.Client.TelbeRa
{
    /// <summary>
    /// OrderCheckControl.xaml 的交互逻辑
    /// </summary>
    public partial class OrderCheckControl : UserControl
    {
        public event EventHandler<RoutedEventArgs> PayClicked;
        public event EventHandler<RoutedEventArgs> SubmitOrderClicked;
        public event EventHandler<RoutedEventArgs> CancelClicked;
        public Order OrderData { get; set; }

        public OrderCheckControl()
        {
            InitializeComponent();
        }

        public OrderCheckControl(Order order) : this()
        {
            this.OrderData = order;
        }

        void InitData()
        {
            // Concatenating with a missing "YUAN" resource adds nothing, so only the number shows.
            this.totalPrice.Text = this.OrderData.TotalPrice.ToString() + this.TryFindResource("YUAN");
            this.orderlist.ItemsSource = this.OrderData.OrderDetailList;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.InitData();
        }

        private void checkButton_Click(object sender, RoutedEventArgs e)
        {
            // With no subscriber the click does nothing, and the remark is not copied.
            if (this.SubmitOrderClicked != null)
            {
                this.OrderData.Remark = this.remark.Text;
                this.SubmitOrderClicked(sender, e);
            }
        }

        private void payButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.PayClicked != null)
            {
                this.OrderData.Remark = this.remark.Text;
                this.PayClicked(sender, e);
            }
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.CancelClicked != null)
            {
                this.CancelClicked(sender, e);
            }
        }
    }
}
