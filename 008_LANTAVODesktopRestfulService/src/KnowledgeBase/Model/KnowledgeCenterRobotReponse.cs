/*
 * Describes one reply from the knowledge robot, extending ResBase with the answer text and type,
 * knowledge number, classification and subject fields, and media paths. It also carries a
 * MessageId and two lists: feedback_data strings and recommend entries of KnowledgeCenterInfo.
 */
using System;
using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.KnowledgeBase.Model
{
    public class KnowledgeCenterRobotReponse : ResBase
    {
        /// <summary>
        /// Both lists start null and are created only when their getters are first read.
        /// </summary>
        private List<String> _feedback_data = null;
        private List<KnowledgeCenterInfo> _recommend = null;
        /// <summary>
        /// 知识库附件图片或视频地址
        /// </summary>
        public string preview_image_path { get; set; }
        /// <summary>
        /// 知识库编号
        /// </summary>
        public long knowledge_no { get; set; }
        /// <summary>
        /// 知识库答案
        /// </summary>
        public string answer { get; set; }
        /// <summary>
        /// 知识库类型1：调查,2答案
        /// </summary>
        public int answer_type { get; set; }
        /// <summary>
        /// 调查分析返回类型[AI,faq,node3,node4]
        /// </summary>
        public string knowledge_type { get; set; }
        /// <summary>
        /// 知识分类
        /// </summary>
        public string knowledge_classification { get; set; }
        /// <summary>
        /// 问题内容(用于反馈传送)
        /// </summary>
        public string query_content { get; set; }
        /// <summary>
        /// 知识标题
        /// </summary>
        public string knowledge_subject { get; set; }
        /// <summary>
        /// 原始标题
        /// </summary>
        public string original_knowledge_subject { get; set; }
        /// <summary>
        /// 视频或图片路径
        /// </summary>
        public string video_or_image_path { get; set; }
        /// <summary>
        /// 反馈时回传的值。
        /// </summary>
        public string MessageId { get; set; }
        /// <summary>
        /// 被点赞的问题列表(用于反馈传送)
        /// </summary>
        public List<string> feedback_data
        {
            // Creates and stores an empty list on first read, so feedback_data is never returned
            // as null. This property and query_content share their names with FeedbackRequest's
            // properties.
            get
            {
                if (_feedback_data == null)
                {
                    _feedback_data = new List<string>();
                }
                return _feedback_data;
            }
            set
            {
                _feedback_data = value;
            }
        }
        /// <summary>
        /// 推荐列表
        /// </summary>
        public List<KnowledgeCenterInfo> recommend
        {
            // Follows the same lazy rule as feedback_data: reading recommend never gives null, and
            // items added through the getter stay in the stored list. Assigning null makes the
            // next read create an empty list.
            get
            {
                if (_recommend == null)
                {
                    _recommend = new List<KnowledgeCenterInfo>();
                }
                return _recommend;
            }
            set
            {
                _recommend = value;
            }
        }


      
    }
}
