namespace Ixlano.Service.DataBase.EntityModel
{
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations.Schema;

    /// <summary>
    /// Page information of a converted document; its pages load when first read.
    /// </summary>
    public class DOCINFO
    {
        public string ID { get; set; }
        public string PROJECT_NO { get; set; }
        public string DOCUMENT_ID { get; set; }
        public string ORIGINAL_FILE { get; set; }
        public int PAGE_COUNT { get; set; }

        [ForeignKey("DOCINFO_ID")]
        public virtual ICollection<DOCPAGE> DOCPAGE { get; set; }
    }
}
