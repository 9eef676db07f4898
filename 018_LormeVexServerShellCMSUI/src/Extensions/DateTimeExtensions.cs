using System;
using LormeVexServer.Core;

namespace LormeVexServer.Shell.CMS.UI.Extensions
{
    /// <summary>
    /// DateTime extensions to support Shell UI.
    /// </summary>
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Returns Today for the current day, Yesterday for day before, or date for anything after.
        /// </summary>
        /// <param name="dateTime">DateTime</param>
        /// <returns>String of DateTime Extenions</returns>
        public static string ToDateString(this DateTime dateTime)
        {
            if (dateTime.Date == DateTime.Now.Date)
            {
                return LanguageManager.Instance.Translate("/shell/common/today");
            }
            if (dateTime.Date == DateTime.Now.AddDays(-1).Date)
            {
                return LanguageManager.Instance.Translate("/shell/common/yesterday");
            }            
            return dateTime.ToString("g");
        }
    }
}
