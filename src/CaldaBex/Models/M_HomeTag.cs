/*
 * Carries a tag list for a view, on top of _ModelBase.
 */
using System.Collections.Generic;
using CaldaBex.Data;
namespace CaldaBex.Models
{
    public class M_HomeTag : _ModelBase
    {
        public List<TbTag> TagList { get; set; }
    }
}
