namespace Utilities
{
    /// <summary>
    /// Command-server settings. The password is kept in XML but never written to JSON.
    /// </summary>
    public class PLiveConfig
    {
        public string Url { get; set; }

        public string Username { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public string Password { get; set; }
    }
}
