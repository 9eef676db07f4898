// Stand-in for the CMS engine: what the Community integration (036) calls of it: whether user profiles
// are on (the <profile enabled> setting of the site's web.config), the language of the user interface a
// user chose (table cms_profile_language; English when none), and the setting of that language for
// the current request.

using System.Globalization;
using System.Threading;
using System.Web.Profile;
using Npgsql;

namespace LormeVexServer.Personalization
{
    public partial class LormeVexServerProfile
    {
        /// <summary>
        /// Whether user profiles are on in the site.
        /// </summary>
        public static bool Enabled
        {
            get { return ProfileManager.Enabled; }
        }

        /// <summary>
        /// The language of the user interface the user chose, else English.
        /// </summary>
        public string Language
        {
            get
            {
                using (NpgsqlConnection connection = Database.Open())
                using (NpgsqlCommand command = Database.Command(connection,
                    "SELECT language FROM cms_profile_language WHERE user_name = @user", "user", _userName))
                {
                    return command.ExecuteScalar() as string ?? "en";
                }
            }
        }
    }
}

namespace LormeVexServer.Globalization
{
    /// <summary>
    /// The language of the CMS user interface.
    /// </summary>
    public class UserInterfaceLanguage
    {
        private static readonly UserInterfaceLanguage _instance = new UserInterfaceLanguage();

        public static UserInterfaceLanguage Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Shows the user interface of the current request in the given language.
        /// </summary>
        public virtual void SetCulture(string language)
        {
            Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo(language);
        }
    }
}
