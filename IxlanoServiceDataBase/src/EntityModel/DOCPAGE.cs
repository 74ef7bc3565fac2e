namespace Ixlano.Service.DataBase.EntityModel
{
    /// <summary>
    /// A page of a DOCINFO.
    /// </summary>
    public class DOCPAGE
    {
        public int ID { get; set; }
        public string DOCINFO_ID { get; set; }
    }
}
