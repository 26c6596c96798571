/*
 * Holds a list of per-sequence records, each pairing a SeqId with a LastTime stamp and a
 * VNCConnectionInfo.
 */
using System;
using System.Collections.Generic;
using LANTAVO.Desktop.RestfulService;
using LANTAVO.Desktop.RestfulService.Remote.Model;

namespace LANTAVO.Desktop.Remote
{
    public class VNCLastConnectedTimeData
    {
        public VNCLastConnectedTimeData()
        {
            // Detail starts as an empty list rather than null, so callers can add entries at once.
            Detail = new List<VNCLastConnectedTimeDataDetail>();
        }

        public List<VNCLastConnectedTimeDataDetail> Detail { get; set; }
    }

    public class VNCLastConnectedTimeDataDetail
    {
        public VNCLastConnectedTimeDataDetail()
        {
        }

        public VNCLastConnectedTimeDataDetail(string seqId)
        {
            SeqId = seqId;
            // This constructor and UpdateLastTime take the time from EsCloudDateTimeService, not
            // DateTime.Now; the parameterless constructor leaves LastTime null.
            LastTime = EsCloudDateTimeService.Instence().Now;
        }

        public void UpdateLastTime()
        {
            LastTime = EsCloudDateTimeService.Instence().Now;
        }

        public string SeqId { get; set; }

        public DateTime? LastTime { get; set; }

        public VNCConnectionInfo ConnectionInfo { get; set; }
    }
}
