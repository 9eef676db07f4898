// Stand-in for the CMS engine: its HTTP module, which tells the CMS's parts when the first request of
// the application begins (registered in the site's web.config), and the user profile with the file
// manager favourites (table cms_profile_favourite).

using System;
using System.Collections.Generic;
using System.Web;
using Npgsql;

namespace LormeVexServer.Web
{
    public class InitializationModule : IHttpModule
    {
        private static bool _firstRequestBegun;
        private static readonly object _lock = new object();

        /// <summary>
        /// Raised once, when the first request of the application begins.
        /// </summary>
        public static event EventHandler FirstBeginRequest;

        public void Init(HttpApplication context)
        {
            context.BeginRequest += BeginRequest;
        }

        public void Dispose()
        {
        }

        private static void BeginRequest(object sender, EventArgs e)
        {
            lock (_lock)
            {
                if (_firstRequestBegun)
                {
                    return;
                }
                _firstRequestBegun = true;
            }
            EventHandler handler = FirstBeginRequest;
            if (handler != null)
            {
                handler(sender, e);
            }
        }
    }
}

namespace LormeVexServer.Personalization
{
    public partial class LormeVexServerProfile
    {
        private readonly string _userName;

        public LormeVexServerProfile(string userName)
        {
            _userName = userName;
        }

        /// <summary>
        /// The profile of the logged-in user; null for an anonymous one.
        /// </summary>
        public static LormeVexServerProfile Current
        {
            get
            {
                HttpContext context = HttpContext.Current;
                if (context == null || context.User == null || !context.User.Identity.IsAuthenticated)
                {
                    return null;
                }
                return new LormeVexServerProfile(context.User.Identity.Name);
            }
        }

        /// <summary>
        /// The virtual paths of the user's favourite folders.
        /// </summary>
        public IList<string> FileManagerFavourites
        {
            get
            {
                List<string> paths = new List<string>();
                using (NpgsqlConnection connection = Database.Open())
                using (NpgsqlCommand command = Database.Command(connection,
                    "SELECT virtual_path FROM cms_profile_favourite WHERE user_name = @user ORDER BY virtual_path", "user", _userName))
                using (NpgsqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        paths.Add(reader.GetString(0));
                    }
                }
                return paths;
            }
        }
    }
}
