/*
 * Holds a Detail record. By the OData builder's naming convention, Id serves as its key.
 */
namespace KenodGridWithOData.Models
{
    public class Detail
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
