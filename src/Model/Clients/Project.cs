/*
 * Converts an SDK project into a Project model, returning null for null input, with Active true
 * only when PrStatus is zero. GetNumber builds the Number from up to three linked project cards
 * joined by slashes, and falls back to the project's own PrNumber when none of them loads.
 */
using AcoSDK;
using System.Text;

namespace AcombaService.Model.Clients
{
    public class Project : LabelableEntity
    {
        private static readonly log4net.ILog LOG = log4net.LogManager.GetLogger(typeof(Project));

        public static Project CreateFromAcomba(AcoSDK.Project projectAcomba)
        {
            if (projectAcomba == null) return null;

            Project project = new Project()
            {
                Active = projectAcomba.PrStatus == 0,
                Cp = projectAcomba.Key_PrCardPos,
                Unique = projectAcomba.PrUnique,
                Label = projectAcomba.PrDescription,
            };

            project.Number = GetNumber(projectAcomba);

            return project;
        }

        private static string GetNumber(AcoSDK.Project acombaProject)
        {
            StringBuilder numbers = new StringBuilder();
            // Indexes 1 to 3 each give a value passed to GetCard; a card that fails to load is
            // skipped, so loaded numbers A and C give "A/C".
            for (int i = 1; i <= 3; i++)
            {
                AcoSDK.Project subProject = new AcoSDK.Project();
                int status = subProject.GetCard(acombaProject[i]);
                if (status == SDK.AcombaStatus.SUCCESS)
                {
                    if (numbers.Length > 0) numbers.Append('/');
                    numbers.Append(subProject.PrNumber);
                }
            }

            if (numbers.Length > 0) return numbers.ToString();

            return acombaProject.PrNumber;
        }
    }
}
