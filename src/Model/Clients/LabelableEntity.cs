/*
 * Base entity that adds a string Number and Label for the lookup models.
 */
namespace AcombaService.Model.Clients
{
    public class LabelableEntity : BaseEntity
    {
        public string Number { get; set; }
        public string Label { get; set; }
    }
}
