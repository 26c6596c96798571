using Newtonsoft.Json.Linq;


namespace LANTAVO.Desktop.MessageCenter
{
    /// <summary>
    /// Answer from the bot; the lower-case property names match the JSON fields of its reply.
    /// </summary>
    public class RobotReponse
    {
        //“正确” 也有可能返回 为 null 
        // -1 ：没有任何理解。
        /// 0：没有找到答案，不进行回复。领域也没有类似问题的通用回复。
        /// 1：没有找到答案。回复通用回复。
        /// 2：明确的知识型问题。回复相关@摘要 或 答案的第一条摘要。
        /// 5：明确的问题场景。回复答案第一条摘要 或 领域的通用回复。
        /// 10： 完全匹配。所有回复都是基于提供的信息 
        public int understanding
        {
            get;set; 
        }
        /// <summary>
        /// 基于 localtime+客户id
        /// </summary>
        public string serial
        {
            get;
            set;
        }

        /// <summary>
        /// //0，废气，1，警告2，废水，3，安防，4，零售O2O,5,其他
        /// </summary>
        public string category
        {
            get;
            set;
        }
        /// <summary>
        /// 知识库中问题的摘要
        /// </summary>
        public string summary
        {
            get;
            set;
        }
        /// <summary>
        /// 知识库中问题的解决方案
        /// </summary>
        public string answer
        {
            get;
            set;
        }

        public string time
        {
            get;set; 
        }
        
      
    }
    
}
