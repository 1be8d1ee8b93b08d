/*
 * Entity for one favourite, recording which user saved which topic and when, keyed by its own
 * Guid.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Data.Objects.DataClasses;
using System.Xml.Serialization;

namespace CaldaBex.Data {
        /// <summary>
        /// 收藏
        /// </summary>
        public class TbFav {
            /// <summary>
            /// 主表编号
            /// </summary>
        	public System.Guid Guid { get; set; }

            /// <summary>
            /// 用户ID
            /// </summary>
        	public System.Guid UserGuid { get; set; }

            /// <summary>
            /// 资讯ID
            /// </summary>
        	public System.Guid TopicGuid { get; set; }

            /// <summary>
            /// 收藏时间
            /// </summary>
        	public System.DateTime FavTime { get; set; }


            /// <summary>
            /// Navigation properties to the saved topic and the owning user; being virtual lets
            /// Entity Framework load them lazily when proxies are enabled.
            /// </summary>
            public virtual TbTopic TbTopic { get; set; }
            public virtual TbUser TbUser { get; set; }
        }
}
