/*
 * Two string settings: the executable path and the data path.
 */
namespace AcombaService.Model
{
    public class Config
    {
        public string AcombaExecutable { get; set; }

        public string DataPath { get; set; }

    }
}
