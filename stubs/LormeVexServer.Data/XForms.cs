// Stand-in for the forms of the CMS: each form is an item of the data store's store "XForms" (see
// DynamicDataStore.cs), with its name and its form definition.

using System.Collections.Generic;
using System.Linq;
using LormeVexServer.Data.Dynamic;

namespace LormeVexServer.XForms
{
    public class XForm
    {
        public const string StoreName = "XForms";

        public int Id { get; private set; }

        public string FormName { get; set; }

        public string FormDefinition { get; set; }

        /// <summary>
        /// The store of the forms, or null when the site has none.
        /// </summary>
        public static DynamicDataStore GetStore()
        {
            return DynamicDataStoreFactory.Instance.GetStore(StoreName);
        }

        public static IEnumerable<XForm> GetForms()
        {
            DynamicDataStore store = GetStore();
            if (store == null)
            {
                return Enumerable.Empty<XForm>();
            }
            return store.LoadAllAsPropertyBag().Select(bag => new XForm
            {
                Id = bag.Id,
                FormName = (string)bag["FormName"],
                FormDefinition = (string)bag["FormDefinition"]
            }).ToList();
        }

        /// <summary>
        /// Writes every property of the form to its item in the store.
        /// </summary>
        public void Save()
        {
            PropertyBag bag = new PropertyBag { Id = Id };
            bag["FormName"] = FormName;
            bag["FormDefinition"] = FormDefinition;
            Id = GetStore().Save(bag);
        }
    }
}
