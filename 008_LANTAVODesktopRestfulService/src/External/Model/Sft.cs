/*
 * Models the JSON body sent to and returned by the serial-number registration call. An Sft holds
 * std_data, which splits into a parameter part (request type, issue number, requery flag, serial
 * ids) and an execution part (code, sql code, description, machine code and per-serial results).
 * Each constructor creates its child objects and lists, so a new Sft can be filled through
 * sft.std_data.parameter.Serialdata without null checks.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.External.Model
{
    /// <summary>
    /// SFT
    /// </summary>
    public class Sft
    {
        public Sft()
        {
            this.std_data = new StdData();
        }

        public StdData std_data { set; get; }
    }

    public class StdData
    {
        public StdData() {
            this.parameter = new StdDataParameter();
            this.execution = new StdDataExecution();
        }
        public StdDataParameter parameter { set; get; }
        public StdDataExecution execution { set; get; }
    }

    public class StdDataParameter
    {
        public StdDataParameter()
        {
            this.Serialdata = new List<StdSerialdata>();
        }
        /// <summary>
        /// Each JsonProperty name equals its property name, so these members keep this exact casing
        /// in JSON even if the serializer applies a naming strategy.
        /// </summary>
        [JsonProperty("Type")]
        public string Type { set; get; } 
        [JsonProperty("Issue_no")]
        public string Issue_no { set; get; }
        [JsonProperty("ReQuery")]
        public string ReQuery { set; get; }
        [JsonProperty("Serialdata")]
        public List<StdSerialdata> Serialdata { set; get; }
    }

    public class StdDataExecution
    {
        public StdDataExecution()
        {
            this.Authorizedata = new List<StdAuthorizedata>();
        }

        /// <summary>
        /// code, sql_code and description have no JsonProperty, so their JSON names follow the
        /// serializer's default naming.
        /// </summary>
        public string code { set; get; }
        public string sql_code { set; get; }
        public string description { set; get; }
        [JsonProperty("Type")]
        public string Type { set; get; }
        [JsonProperty("Issue_no")]
        public string Issue_no { set; get; }
        [JsonProperty("MachineCode")]
        public string MachineCode { set; get; }
        [JsonProperty("Authorizedata")]
        public List<StdAuthorizedata> Authorizedata { set; get; }
    }

    public class StdSerialdata
    {
        [JsonProperty("Serial_id")]
        public string Serial_id { set; get; }
    }

    public class StdAuthorizedata
    {
        /// <summary>
        /// Serial_id sits beside the result and message, so each registration outcome is tied to
        /// one serial id.
        /// </summary>
        [JsonProperty("Serial_id")]
        public string Serial_id { set; get; }
        [JsonProperty("Regist_result")]
        public string Regist_result { set; get; }
        [JsonProperty("Message")]
        public string Message { set; get; } 
    }
}
