using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Configuration.Provider;
using System.Data.Common;
using System.Globalization;
using System.Reflection;


namespace LormeVexServer.DataStorage.Dynamic
{
    /// <summary>
    /// Implements an abstract provider class used when dealing with the dynamic data store
    /// </summary>
    public abstract class DataStoreProviderBase : ProviderBase
    {
        #region Public methods - Dynamic Data Store

        /// <summary>
        /// Saves the specified context.
        /// </summary>
        /// <param name="context">The context.</param>
        protected internal abstract void Save(ProviderCallContext context);

        /// <summary>
        /// Loads the specified store name.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <returns></returns>
        protected internal abstract IDictionary<string, object> Load(ProviderCallContext context);

        /// <summary>
        /// Loads the specified store name.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <returns></returns>
        protected internal abstract T Load<T>(ProviderCallContext context);

        /// <summary>
        /// Deletes the specified id.
        /// </summary>
        /// <param name="storeName">The name of the store.</param>
        /// <param name="tableName">The name of the table.</param>
        /// <param name="id">The id.</param>
        /// <param name="typeStoreInfo">The type store info.</param>
        protected internal abstract void Delete(string storeName, string tableName, Identity id,
            IDictionary<Type, TypeStoreInfo> typeStoreInfo);

        /// <summary>
        /// Gets the table information.
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        /// <returns></returns>
        protected internal abstract TableInformation GetTableInformation(string tableName);

        /// <summary>
        /// Gets the reference table information.
        /// </summary>
        /// <returns></returns>
        protected internal abstract TableInformation GetReferenceTableInformation();

        #endregion



        #region Methods and properties specific to storing store info meta-data

        /// <summary>
        /// Loads the store info.
        /// </summary>
        /// <param name="storeName">Name of the store.</param>
        /// <returns></returns>
        protected internal abstract IList<FieldMap> LoadStoreInfo(string storeName);

        /// <summary>
        /// Saves the store info.
        /// </summary>
        /// <param name="storeName">Name of the store.</param>
        /// <param name="tableName">Name of the table.</param>
        /// <param name="fields">The fields.</param>
        /// <param name="overrideOldValue">if set to <c>true</c> [override old value].</param>
        protected internal abstract void SaveStoreInfo(string storeName, string tableName,
            IList<FieldMap> fields, bool overrideOldValue);

        /// <summary>
        /// Deletes the store info.
        /// </summary>
        /// <param name="storeName">Name of the store.</param>
        protected internal abstract void DeleteStoreInfo(string storeName);

        /// <summary>
        /// Returns the number of entries in the given field where the value is greater than <paramref name="maxValue"/>
        /// </summary>
        /// <param name="storeName">Name of the store.</param>
        /// <param name="field">The field.</param>
        /// <param name="maxValue">A value that is the maximum allowed for the specified group</param>
        /// <returns></returns>
        protected internal abstract int GetValueOverflowCount(string storeName, InlineFieldMap field, object maxValue);

        #endregion




        #region Provider internals
        /// <summary>
        /// For internal use only
        /// Gets the query object.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="store">The store calling this method</param>
        /// <returns></returns>
        internal abstract Query<T> GetQueryObject<T>(DynamicDataStoreBase store);

        /// <summary>
        /// For internal use only
        /// Executes the query returning a collection of strongly typed object that corresponds to the
        /// generated query.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="context">The context.</param>
        /// <param name="query">The query object.</param>
        /// <returns></returns>
        internal abstract IList<T> ExecuteList<T>(ProviderCallContext context, Query query);

        /// <summary>
        /// For internal use only
        /// Executes the query and returns a scalar value that corresponds to the first value of the generated
        /// query.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="query">The query.</param>
        /// <returns></returns>
        internal abstract T ExecuteScalar<T>(Query query);
        #endregion


        /// <summary>
        /// Stores the name value collection.
        /// </summary>
        private NameValueCollection _dataStoreNameValueCollection;

        /// <summary>
        /// Gets the data store name value collection.
        /// </summary>
        /// <value>The data store name value collection.</value>
        protected NameValueCollection DataStoreNameValueCollection
        {
            get { return _dataStoreNameValueCollection; }
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="DataStoreProviderBase"/> class.
        /// </summary>
        protected DataStoreProviderBase()
        {
            // An empty collection keeps DataStoreNameValueCollection non-null for a provider that
            // is never initialized.
            _dataStoreNameValueCollection = new NameValueCollection();
        }

        /// <summary>
        /// Initializes the provider.
        /// </summary>
        /// <param name="name">The friendly name of the provider.</param>
        /// <param name="config">A collection of the name/value pairs representing the provider-specific attributes specified in the configuration for this provider.</param>
        /// <exception cref="T:System.ArgumentNullException">The name of the provider is null.</exception>
        /// <exception cref="T:System.ArgumentException">The name of the provider has a length of zero.</exception>
        /// <exception cref="T:System.InvalidOperationException">An attempt is made to call <see cref="M:System.Configuration.Provider.ProviderBase.Initialize(System.String,System.Collections.Specialized.NameValueCollection)"/> on a provider after the provider has already been initialized.</exception>
        /// <remarks>
        /// Override this method if you want to initilize custom values.
        /// </remarks>
        public override void Initialize(string name, NameValueCollection config)
        {
            // The collection is kept before base.Initialize runs; ProviderBase may remove entries
            // it consumes, such as description, so derived classes see whatever is left in the
            // same instance.
            _dataStoreNameValueCollection = config;
            base.Initialize(name, config);
        }

        /// <summary>
        /// Creates the instance.
        /// </summary>
        /// <param name="providerSettings">The provider settings.</param>
        /// <returns></returns>
        public static DataStoreProviderBase CreateInstance(ProviderSettings providerSettings)
        {
            Type type = Type.GetType(providerSettings.Type);
            // A type that is the base class itself, or unrelated, is rejected here; if the type
            // name does not resolve, GetType returns null and the call throws before this message
            // is built.
            if (!type.IsSubclassOf(typeof(DataStoreProviderBase)))
                throw new ArgumentException(
                    string.Format(CultureInfo.CurrentCulture, 
                    "Configured provider {0} is not a derived class of {1}", 
                    providerSettings.Name, typeof(DataStoreProviderBase).ToString()));
            
            // Only a public parameterless constructor is used, so a provider needs one to be
            // created from configuration.
            DataStoreProviderBase provider = (DataStoreProviderBase)type.Assembly.CreateInstance(
                type.FullName, false, BindingFlags.CreateInstance, null, new object[0], null, new object[0]);
            
            // Initialize runs at once, so a returned provider already holds its configuration
            // values.
            provider.Initialize(providerSettings.Name, providerSettings.Parameters);
            return provider;
        }

        /// <summary>
        /// Adapts the name of the store by combining the table name and the store name,
        /// separated by an underscore.
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        /// <param name="storeName">Name of the store.</param>
        /// <returns></returns>
        public virtual string AdaptStoreName(string tableName, string storeName)
        {
            // For example, table "tblBigTable" and store "Orders" give "tblBigTable_Orders";
            // derived providers can override this naming.
            return string.Format("{0}_{1}", tableName, storeName);
        }
    }
}
