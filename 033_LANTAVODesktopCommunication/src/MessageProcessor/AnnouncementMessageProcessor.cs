/*
 * Filters announcement frames and raises AnnouncementMessage only for frames meant for this
 * client's product and user. The constructor caches the product code from the application context.
 * Handle then checks, in order, that the code is set, that the frame carries a productType header,
 * and that any non-empty targetUserId header matches the current user. Only after that does it
 * match the product and parse the JSON body into a title and content.
 */
namespace LANTAVO.Desktop.Communication.MessageProcessor
{
    using System;
    using LANTAVO.Common;
    using LANTAVO.Desktop.Communication.DataContract.Information;
    using LANTAVO.Desktop.Core;
    using LANTAVO.Desktop.Core.Communication.Websocket;
    using LANTAVO.Desktop.Core.Configuration;
    using LANTAVO.Desktop.Core.Events;

    public class AnnouncementMessageProcessor : IMessageProcesser, IComfirm
    {
		#region Construct
        private ICommunicationCenter _communicationCenter;
        private ApplicationContext _context;
        /// <summary>
        /// Stays empty when the context has no customer or product info, and an empty value makes
        /// Handle drop every frame.
        /// </summary>
        private string _product = "";

        public AnnouncementMessageProcessor(ICommunicationCenter communicationCenter, ApplicationContext context)
        {
            _communicationCenter = communicationCenter;
            _context = context;
            if (context.CustomerBasicInfo != null && context.CustomerBasicInfo.ProductInfo != null)
            {
                _product = context.CustomerBasicInfo.ProductInfo.ProductCode;
            }
        }
		#endregion
        #region Public & Protected methods

        public EventHandler<ConfirmRequestEventArgs> ConfirmRequest { get; set; }

        public EventHandler<AnnouncementMessageEventArgs> AnnouncementMessage { get; set; }

		#endregion
        public EventHandler<ChatMessageEventArgs> ChatMessage { get; set; }

        #region Private methods

        public void Handle(StompFrame frame)
        {
            if (string.IsNullOrWhiteSpace(_product))
            {
                return;
            }
            // Frames with no headers, or with no productType header, are dropped before any header
            // is read by index.
            if (frame.Headers == null || !frame.Headers.ContainsKey("productType"))
            {
                return;
            }
            // An absent or empty targetUserId means the announcement is for everyone; otherwise
            // only the named user gets it.
            if (frame.Headers.ContainsKey("targetUserId") && frame.Headers["targetUserId"] != "" && _context.UserBasicInfo.UserId != frame.Headers["targetUserId"])
            {
                return;
            }
            var customerServiceCode = _context.CustomerBasicInfo.CustomerServiceCode;
            // The annId header is optional; without it the raised event carries an empty id,
            // because the body's own id is not used here.
            string id = "";
            if (frame.Headers.ContainsKey("annId"))
            {
                id = frame.Headers["annId"];
            }
            string productType = frame.Headers["productType"];
            if (productType == null)
            {
                return;
            }
            // A productType of "all" reaches every product. For example, with _product "X", a
            // header of "X" or "all" is raised and "Y" is ignored.
            if (_product == productType || productType == "all")
            {
                AnnouncementMessage message = JsonHelper.DeserializeJsonToObject<AnnouncementMessage>(frame.Content,false);
                AnnouncementMessageEventArgs e = new AnnouncementMessageEventArgs();
                e.Title = message.Title;
                e.Content = message.Content;
                e.Id = id;
                AnnouncementMessage(this, e);
            }
        }

        /// <summary>
        /// 记录已经读过的Notify的ID
        /// </summary>
        /// <param name="id"></param>
        private void RecordNotifyID(string id) {
            INotifyConfigService notifyConfigService = new NotifyConfigService();
            NotifyConfig notifyConfig = notifyConfigService.Read();
            NotifyData notifyData = new NotifyData();
            notifyData.ReadId = id;
            notifyConfig.NotifyDatas.Add(notifyData);
            try
            {
                notifyConfigService.Write(notifyConfig);
            }
            catch (Exception e)
            {
                LoggerUtils.Error("Record NotifyID Error", e.Message, e);
            }
        }

        #endregion
    }
}
