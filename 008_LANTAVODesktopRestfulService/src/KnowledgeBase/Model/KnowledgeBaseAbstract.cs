/*
 * Holds one knowledge base entry as a plain record, with eight private fields each backing one
 * public property that reads or writes it unchanged, without checks or conversion. Any value, null
 * included, is stored as given, and every property is virtual, so a derived type can override any
 * accessor.
 */
using System;

namespace LANTAVO.Desktop.RestfulService.KnowledgeBase.Model
{
    public class KnowledgeBaseAbstract
    {
        /// <summary>
        /// Sets nothing, so a new instance starts with a KnowledgeBaseId of 0 and null in every
        /// string field.
        /// </summary>
        public KnowledgeBaseAbstract()
        {
        }
        private long knowledgeBaseId;
        private string title;
        private string content;
        private String fileName;
        private String previewImageFileName;
        private string knowledgeBaseCategory;
        private string md5Str;
        /// <summary>
        /// This flag is kept as a string rather than a bool, so no set of allowed values is
        /// enforced here.
        /// </summary>
        private string isWechatSearched;

        /// <summary>
        /// 知识库Id
        /// </summary>
        public virtual long KnowledgeBaseId
        {
            get { return knowledgeBaseId; }
            set { knowledgeBaseId = value; }
        }

        /// <summary>
        /// 标题
        /// </summary>
        public virtual string Title
        {
            get { return title; }
            set { title = value; }
        }

        /// <summary>
        /// 文章内容
        /// </summary>
        public virtual string Content
        {
            get { return content; }
            set { content = value; }
        }

        /// <summary>
        /// 知识库类别
        /// </summary>
        public virtual string KnowledgeBaseCategory
        {
            get { return knowledgeBaseCategory; }
            set { knowledgeBaseCategory = value; }
        }



        /// <summary>
        /// MD5验证码
        /// </summary>
        public virtual string Md5Str
        {
            // The class only stores this value and never computes it or compares it against
            // Content or any file.
            get { return md5Str; }
            set { md5Str = value; }
        }

        /// <summary>
        /// 是否已经在微信近期搜索过
        /// </summary>
        public virtual string IsWechatSearched
        {
            get { return isWechatSearched; }
            set { isWechatSearched = value; }
        }

        /// <summary>
        /// Both file names are stored as given, with no check on their format or on whether the
        /// files exist.
        /// </summary>
        public virtual String FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }
        public virtual String PreviewImageFileName
        {
            get { return previewImageFileName; }
            set { previewImageFileName = value; }
        }
    }
}
