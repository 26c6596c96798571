/*
 * Carries a feedback payload of query text, product code, user id and a list of strings. Each is
 * exposed through an overridable property backed by a private field.
 */
using System;
using System.Collections.Generic;

namespace LANTAVO.Desktop.RestfulService.KnowledgeBase.Model
{
    public class FeedbackRequest
    {
        private string _query_content;
        private string _product_no;
        private string _userId;
        private List<String> _feedback_data;

        /// <summary>
        /// 客户对话内容
        /// </summary>
        public virtual string query_content
        {
            get
            {
                return _query_content;
            }
            set
            {
                _query_content = value;
            }
        }
        /// <summary>
        /// 被点赞的问题列表
        /// </summary>
        public virtual List<string> feedback_data
        {
            // Creates and stores an empty list on first read, so the getter never returns null and
            // items added through it are kept. Assigning null only makes the next read create a
            // fresh list.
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
        /// 产品代码
        /// </summary>
        public virtual string product_no
        {
            get
            {
                return _product_no;
            }
            set
            {
                _product_no = value;
            }
        }
        /// <summary>
        /// 使用者id
        /// </summary>
        public virtual string userId
        {
            get
            {
                return _userId;
            }
            set
            {
                _userId = value;
            }
        }
    }
}
