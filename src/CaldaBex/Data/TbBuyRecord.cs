using System;
using System.ComponentModel.DataAnnotations;
using System.Data.Objects.DataClasses;
using System.Xml.Serialization;

namespace CaldaBex.Data {
        /// <summary>
        /// 购买记录
        /// </summary>
        public class TbBuyRecord {
            /// <summary>
            /// 主表编号
            /// </summary>
        	public System.Guid Guid { get; set; }

            /// <summary>
            /// 用户ID
            /// </summary>
        	public System.Guid UserGuid { get; set; }

            /// <summary>
            /// 账户号
            /// </summary>
            public string UserUsername { get; set; }

            /// <summary>
            /// 昵称号
            /// </summary>
            public string UserNickname { get; set; }

            /// <summary>
            /// 购买时间
            /// </summary>
        	public System.DateTime BuyTime { get; set; }

            /// <summary>
            /// 点数（散花点数）
            /// </summary>
        	public int Points { get; set; }

            /// <summary>
            /// 游戏币
            /// </summary>
        	public decimal Golds { get; set; }

            /// <summary>
            /// 主题ID
            /// </summary>
            public System.Guid TopicGuid { get; set; }


            /// <summary>
            /// Virtual so Entity Framework proxies can load the related topic and user on first
            /// access. Points is an int and Golds a decimal, so the two amounts are kept in
            /// separate units.
            /// </summary>
            public virtual TbTopic TbTopic { get; set; }
            public virtual TbUser TbUser { get; set; }
        }
}
