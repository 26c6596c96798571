/*
 * Keeps four values fixed at construction, three strings and one flag, each exposed through a
 * get-only property.
 */
namespace LANTAVO.Desktop.Remote
{
    class VNCInfo
    {
        public VNCInfo(string seqId, string id, string repeaterId, bool mode)
        {
            _connectedSeqId = seqId;
            _id = id;
            _repeaterId = repeaterId;
            _mode = mode;
        }

        string _connectedSeqId;
        public string ConnectedSeqId
        {
            get
            {
                return _connectedSeqId;
            }
        }

        string _id;
        public string Id
        {
            get
            {
                return _id;
            }
        }

        string _repeaterId;
        public string RepeaterId
        {
            get
            {
                return _repeaterId;
            }
        }

        /// <summary>
        /// The constructor's mode argument is stored here and returned unchanged as IsOldMode, so
        /// passing true reads back as IsOldMode true.
        /// </summary>
        bool _mode;
        public bool IsOldMode
        {
            get
            {
                return _mode;
            }
        }
    }
}
