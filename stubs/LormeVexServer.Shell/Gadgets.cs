// Stand-in for the Shell's gadgets: the attributes that mark a controller as a gadget and its actions,
// and the per-gadget, per-user settings store, kept in PostgreSQL (table shell_gadget_settings, see
// schema.sql beside this file; the connection string "LormeVexServer" of the site's web.config).

using System;
using System.ComponentModel.Composition;
using System.Configuration;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using Npgsql;

namespace LormeVexServer.Shell.Gadgets
{
    /// <summary>
    /// Marks a controller as a gadget of the Shell dashboard.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class GadgetAttribute : Attribute
    {
        public string Name { get; set; }
        public string Area { get; set; }
        public Type ResourceType { get; set; }
        public string DefaultAction { get; set; }
    }

    /// <summary>
    /// Marks a gadget action that the Shell offers in the gadget's menu.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class GadgetActionAttribute : Attribute
    {
        public GadgetActionAttribute(Contracts.ActionType actionType)
        {
            ActionType = actionType;
        }

        public Contracts.ActionType ActionType { get; private set; }
        public string Text { get; set; }
        public string TextResourceKey { get; set; }
        public Type ResourceType { get; set; }
    }
}

namespace LormeVexServer.Shell.Gadgets.Contracts
{
    /// <summary>
    /// Where the Shell offers a gadget action.
    /// </summary>
    public enum ActionType
    {
        Settings,
        Edit,
        PropertyAction,
        Menu
    }

    /// <summary>
    /// Stores the settings of one gadget instance for one user.
    /// </summary>
    public interface IGadgetSettingsProvider
    {
        bool TryLoad<T>(Guid gadgetId, string userName, out T settings);
        void Save(Guid gadgetId, object settings, string userName);
    }

    /// <summary>
    /// The settings store: each settings object is kept as its data contract XML.
    /// </summary>
    [Export(typeof(IGadgetSettingsProvider))]
    public class GadgetSettingsProvider : IGadgetSettingsProvider
    {
        public bool TryLoad<T>(Guid gadgetId, string userName, out T settings)
        {
            settings = default(T);
            using (NpgsqlConnection connection = Open())
            using (NpgsqlCommand command = new NpgsqlCommand("SELECT data FROM shell_gadget_settings WHERE gadget_id = @id AND user_name = @user", connection))
            {
                command.Parameters.AddWithValue("id", gadgetId);
                command.Parameters.AddWithValue("user", userName ?? string.Empty);
                string data = command.ExecuteScalar() as string;
                if (data == null)
                {
                    return false;
                }
                using (XmlReader reader = XmlReader.Create(new StringReader(data)))
                {
                    settings = (T)new DataContractSerializer(typeof(T)).ReadObject(reader);
                }
                return true;
            }
        }

        public void Save(Guid gadgetId, object settings, string userName)
        {
            StringWriter data = new StringWriter();
            using (XmlWriter writer = XmlWriter.Create(data))
            {
                new DataContractSerializer(settings.GetType()).WriteObject(writer, settings);
            }
            using (NpgsqlConnection connection = Open())
            using (NpgsqlCommand command = new NpgsqlCommand(
                "INSERT INTO shell_gadget_settings (gadget_id, user_name, data) VALUES (@id, @user, @data) " +
                "ON CONFLICT (gadget_id, user_name) DO UPDATE SET data = EXCLUDED.data", connection))
            {
                command.Parameters.AddWithValue("id", gadgetId);
                command.Parameters.AddWithValue("user", userName ?? string.Empty);
                command.Parameters.AddWithValue("data", data.ToString());
                command.ExecuteNonQuery();
            }
        }

        private static NpgsqlConnection Open()
        {
            NpgsqlConnection connection = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["LormeVexServer"].ConnectionString);
            connection.Open();
            return connection;
        }
    }
}
