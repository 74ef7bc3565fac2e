namespace Ixlano.Service.DataBase.EntityModel
{
    /// <summary>
    /// A setting: the row whose PROPERTY is a project number and whose TYPE is "CONVERTPATH"
    /// holds that project's base convert folder in VALUE.
    /// </summary>
    public class PROPERTIES
    {
        public int ID { get; set; }
        public string PROPERTY { get; set; }
        public string TYPE { get; set; }
        public string VALUE { get; set; }
    }
}
