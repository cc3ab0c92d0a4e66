/*
 * Builds a bare reference holding only Cp and Unique; a zero Cp gives null instead.
 */
namespace AcombaService.Model
{
    public class EntityRef : BaseEntity
    {
        public static EntityRef CreateRef(int cp, int unique)
        {
            if (cp == 0) return null;

            return new EntityRef
            {
                Cp = cp,
                Unique = unique
            };
        }
    }
}
