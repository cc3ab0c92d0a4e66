// Stand-in for the accounting program's SDK entry points. Not the real SDK: it opens a company
// kept in company.json in the data folder, holds it in memory for the life of the process, and
// checks the user's password from that file. It adds no licence or subscription of its own.
using System.IO;

namespace AcoSDK
{
    public class AcoSDKX
    {
        public int VaVersionSDK
        {
            get { return 33; }
        }

        public int Start(int version)
        {
            return 0;
        }
    }

    public class AcombaX
    {
        public int CompanyExists(string dataPath)
        {
            return File.Exists(Store.CompanyFile(dataPath)) ? 1 : 0;
        }

        /// <summary>
        /// Loads the company once; opening it again keeps what the jobs wrote.
        /// </summary>
        public int OpenCompany(string installationPath, string dataPath)
        {
            lock (Store.Lock)
            {
                if (!File.Exists(Store.CompanyFile(dataPath)))
                    return 8;
                if (Store.Tables == null || Store.DataPath != dataPath)
                    Store.Load(dataPath);
                return 0;
            }
        }

        /// <summary>
        /// 0 only for the password of the user card at userCp.
        /// </summary>
        public int LogCurrentUser(int userCp, string password)
        {
            var user = new User();
            if (user.GetCard(userCp) != 0)
                return 10;
            return user.UsPassword == password ? 0 : 12;
        }

        public void CloseCompany()
        {
        }

        public string GetErrorMessage(int error)
        {
            switch (error)
            {
                case 0: return "Success";
                case 1: return "Maintenance in progress";
                case 2: return "Entry destroyed";
                case 3: return "Entry not reserved";
                case 4: return "Entry in use";
                case 5: return "Entry archived";
                case 6: return "Entry being created";
                case 7: return "Number already used";
                case 8: return "Number does not exist";
                case 9: return "Empty index";
                case 10: return "Not found";
                case 12: return "Invalid password";
                case 311: return "Expired subscription";
                default: return "Error " + error;
            }
        }
    }
}
