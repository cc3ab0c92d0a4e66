/*
 * Base for model entities: each one starts out Active, carries Cp and Unique, and prints itself as
 * JSON with null properties left out.
 */
using Newtonsoft.Json;

namespace AcombaService.Model
{
    public class BaseEntity
    {
        /// <summary>
        /// A public, non-readonly static field, so changing it changes every ToString output.
        /// </summary>
        public static JsonSerializerSettings JSON_SERIALIZER_SETTINGS = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore
        };

        protected BaseEntity()
        {
            Active = true;
        }

        public int Cp { get; set; }

        public int Unique { get; set; }

        public bool Active { get; set; }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this, JSON_SERIALIZER_SETTINGS);
        }

    }
}
