using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.Objects.DataClasses;
using System.Xml.Serialization;

namespace CaldaBex.Data {
        /// <summary>
        /// 栏目
        /// </summary>
        public class TbClass {
        	/// <summary>
        	/// Primary key. Topics and tags point to a class through this Guid.
        	/// </summary>
        	public System.Guid Guid { get; set; }

            /// <summary>
            /// 栏目名称
            /// </summary>
        	public string Name { get; set; }

            /// <summary>
            /// 邀请码
            /// </summary>
        	public string Meta { get; set; }

            /// <summary>
            /// 排序
            /// </summary>
        	public int Sorting { get; set; }

            /// <summary>
            /// 是否开启
            /// </summary>
        	public bool IsShow { get; set; }

            /// <summary>
            /// 资讯数
            /// </summary>
        	public int PostCount { get; set; }

            /// <summary>
            /// 回复数
            /// </summary>
        	public int ReplyCount { get; set; }

            /// <summary>
            /// 主题数
            /// </summary>
        	public int TopicCount { get; set; }

            /// <summary>
            /// 区域
            /// </summary>
        	public string Local { get; set; }

            /// <summary>
            /// 页尺寸
            /// </summary>
        	public int PageSize { get; set; }

            /// <summary>
            /// 积分门限
            /// </summary>
        	public int LimitPoints { get; set; }

            /// <summary>
            /// 列表页面
            /// </summary>
        	public string ListViewName { get; set; }

            /// <summary>
            /// 信息页面
            /// </summary>
        	public string InfoViewName { get; set; }

            /// <summary>
            /// 用户发帖
            /// </summary>
        	public bool IsUserPost { get; set; }

            /// <summary>
            /// 可评论
            /// </summary>
        	public bool IsPostReview { get; set; }

            /// <summary>
            /// The collections start empty rather than null, so tags or topics can be added to a
            /// new class before it is saved. Entity Framework fills them when it loads a row.
            /// </summary>
            public TbClass()
            {
                this.TbTag = new HashSet<TbTag>();
                this.TbTopic = new HashSet<TbTopic>();
            }
    
            /// <summary>
            /// Virtual so Entity Framework can lazy-load and track the related tags and topics.
            /// Replacing a loaded collection with a new instance can detach it from change
            /// tracking.
            /// </summary>
            public virtual ICollection<TbTag> TbTag { get; set; }
            public virtual ICollection<TbTopic> TbTopic { get; set; }
        }
}
