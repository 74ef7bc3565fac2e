namespace Ixlano.Service.DataBase.EntityModel
{
    /// <summary>
    /// Settings of a convert service, found by the service's ID.
    /// </summary>
    public class SERVICE_PROPERTIES
    {
        public string ID { get; set; }
    }
}
