using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Diagnostics;
using System.Reflection.Emit;
using log4net;

namespace LormeVexServer.DataStorage.Dynamic
{
    /// <summary>
    /// Turns property name/type bags into field maps (reference, collection or inline column) for a
    /// store's table, and keeps them persisted and cached per store name.
    /// </summary>
    public class TypeMapper
    {
        private DataStoreProviderBase _provider;
        private TableInformation _referenceTableInfo;

        public TypeMapper(DataStoreProviderBase dsProvider)
            : this(dsProvider, false)
        {
        }

        public TypeMapper(DataStoreProviderBase dsProvider, bool mapReferenceTable)
        {
            this._provider = dsProvider;

            // With mapReferenceTable set, the reference table is read now. Otherwise
            // MapReferenceTableField reads it on first use.
            if (mapReferenceTable)
            {
                this._referenceTableInfo = this._provider.GetReferenceTableInformation();
            }
        }

        public InlineFieldMap MapReferenceTableField(string propertyName, Type type)
        {
            if (this._referenceTableInfo == null)
            {
                this._referenceTableInfo = this._provider.GetReferenceTableInformation();
            }

            var column = this._referenceTableInfo.GetColumnForClrType(type);

            // Reference table fields never use multiple rows, whatever the table supports.
            var counter = new InlineFieldMapCounter(false, column);

            return counter.Create(propertyName, type);
        }

        /// <summary>
        /// The cache is static, so every TypeMapper and every provider shares it, keyed by store
        /// name alone.
        /// </summary>
        private static Cache<string, IList<FieldMap>> _fieldMapCache = new Cache<string, IList<FieldMap>>();

        public IList<FieldMap> GetStoreMappings(string storeName, IDictionary<string, Type> typeBag, string tableName, bool createIfMissing)
        {
            // Without a typeBag there is nothing to generate mappings from, so creation needs one.
            if (createIfMissing && typeBag == null)
            {
                throw new ArgumentNullException("typeBag", "The typeBag cannot be null if the store information is to be created");
            }

            IList<FieldMap> mappings = null;

            // A cached entry is returned as it is. The typeBag comparison below runs only when a
            // store is first loaded into the cache.
            if (_fieldMapCache.TryGetValue(storeName, out mappings))
            {
                return mappings;
            }

            return _fieldMapCache.Set(storeName, false, false,
                () =>
                {
                    if (typeBag != null && typeBag.ContainsKey("Id") && typeBag["Id"].GetType() == typeof(Identity))
                    {
                        // we want the Id property to be of type identity so that we an get it accurate map to
                        // a column.  However we don't want Id to be built in.  Id is special and gets used 
                        // in query parameters also etc. so we want it to be a field map and not a inline field map
                        // as I don't want to come back and find all the places that id is to be used.
                        // we don't want Id to be in the fields of the Metadata as that will make it need a row
                        // which in not OK.
                        typeBag.Remove("Id");
                    }

                    // Check if mappings exists in the current configuration
                    mappings = _provider.LoadStoreInfo(storeName);

                    // If we requested a specific type, we need to check that the
                    // mappings actually represents that type.
                    if (mappings != null && typeBag != null)
                    {
                        // Both sides are generated in upper-invariant key order, the same order
                        // used at creation, so equal definitions give equal lists whatever order
                        // the caller's dictionary has.
                        if (mappings.Equal(GenerateStoreInfo(from k in typeBag orderby k.Key.ToUpperInvariant() select k, tableName)) == false)
                        {
                            throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, "The persisted mappings for store '{0}' do not match the passed typeBag parameter", storeName));
                        }
                    }

                    // If no, generate mappings
                    if (mappings == null && createIfMissing)
                    {
                        // Reaching this point with createIfMissing true means the null check at
                        // the top already passed.
                        Debug.Assert(typeBag != null, "Parameters typeBag and createIfMissing should have been validated higher up");

                        mappings = GenerateStoreInfo(from k in typeBag orderby k.Key.ToUpperInvariant() select k, tableName);

                        // Post generation, persist to DB.
                        _provider.SaveStoreInfo(storeName, tableName, mappings, false);
                    }

                    // This is null when nothing is stored and createIfMissing is false.
                    return mappings;
                }
            );
        }


        /// <summary>
        /// Attempts to change the definition (newTypeBag) of an existing store (existingMappings), preserving existing data
        /// </summary>
        public IList<FieldMap> MergeStoreMappings(string storeName, IList<FieldMap> existingMappings, IDictionary<string, Type> newTypeBag, string tableName)
        {

            // grab the typebag for the existing FieldMap
            // this is a crude mix of the FieldMaps provided in the parameters and the inability to recreate the typebag from storage
            var typeBag = new Dictionary<string,Type>();
            // Add throws on a duplicate field name, so existing mappings must have unique names.
            foreach(var fieldMap in existingMappings)
            {
                typeBag.Add(fieldMap.FieldName, fieldMap.FieldType);
            }

            // Determine if there are any properties that exist on both the old version and the new version
            // but that do not have the same type and that are NOT convertible from the old type to the new type
            // in such cases we will throw an exception!
            var violations = from key in typeBag.Keys
                        where
                        newTypeBag.ContainsKey(key) &&
                        typeBag[key] != newTypeBag[key]
                        select key;
            StringBuilder message = new StringBuilder();
            foreach (var key in violations)
            {
                if (TypeMapper.IsDynamicData(newTypeBag[key]) && TypeMapper.IsDynamicData(typeBag[key]))
                {
                    // continue on with the merge loop
                    // we don't care that the old property was of type X and the new property is of type Y 
                    // both are dynamic data, the store mapping will not preserve the data anyway and we can't
                    // convert forth and back at runtime from one class/interface into another.
                }
                else if (IsConvertableBetween(typeBag[key], newTypeBag[key]))
                {
                    // if the type is changed, we need to check for overflow
                    int violationCount = 0;
                    // Only convertible type pairs reach here. The conversion test proves the pair
                    // can convert, but not that every stored value fits.
                    if (WillCauseOverflowException(
                        storeName,
                        (InlineFieldMap)existingMappings.FirstOrDefault(field => field.FieldName == key),
                        newTypeBag[key],
                        out violationCount))
                    {
                        // Messages collect for every failing property before the single throw, so
                        // the caller sees all conflicts at once.
                        message.AppendFormat("\r\nThe property {0} exists on both the old and new definitions but does not have the same type and converting it between the types would cause an OverflowException on {1} object instance(s).", key, violationCount);
                        continue;
                    }
                }
                else
                {
                    message.AppendFormat("\r\nThe property {0} exists on both the old and new definitions but does not have the same type and is not convertible between the types.", key);
                }
            }

            // now throw the exception if one or more properties are causing problems
            if (message.Length > 0)
            {
                // ouch, some properties are type mismatched and not convertible
                throw new InvalidOperationException(message.ToString());
            }

            // create type bag so that we overwrite the none used columns with a new definition where the unused is kept
            var allProperties = typeBag.Concat(from pair in newTypeBag where typeBag.ContainsKey(pair.Key) == false select pair);

            // generate the new field maps iteration 1 - definitions of properties
            var typedFields = GenerateStoreInfo(allProperties, tableName);

            // the exists on both the old and new definition and we need run thourgh and make sure the types are correct.
            // Note: the info says typebag value is the old info
            foreach (var key in violations)
            {
                // The violations query is lazy and runs again here. It reads only the two bags,
                // which are unchanged, so it yields the same keys as before.
                var newField = typedFields.FirstOrDefault(f=>f.FieldName == key);
                if (newField != null)
                {
                    // Only FieldType is replaced. The column was chosen from the old type, which
                    // keeps existing data in place.
                    newField.FieldType = newTypeBag[key];
                }
            }

            // remove any existing field maps that are not in the new field map
            typedFields = typedFields.Where(field => newTypeBag.ContainsKey(field.FieldName)).ToList();

            // save the new info or merged info
            _provider.SaveStoreInfo(storeName, tableName, typedFields, true);
            // refresh the cached reference, anyone attempting to create a new DynamicData with the same name after altering the DynamicData at runtime can get into trouble unless we rebuild it.
            _fieldMapCache[storeName] = typedFields;

            // The result holds only properties in the new definition. Properties present only in
            // the old definition were generated first and then filtered out.
            return typedFields;
        }

        /// <summary>
        /// Removes the store information both in the database and in the cache.
        /// </summary>
        public void DeleteStoreMappings(string storeName)
        {
            // The database entry is removed before the cache entry. If the delete throws, the
            // cached mappings stay in step with storage.
            _provider.DeleteStoreInfo(storeName);
            _fieldMapCache.Remove(storeName);
        }

        #region Private Methods

        private List<FieldMap> GenerateStoreInfo(
            IEnumerable<KeyValuePair<string, Type>> typeBag,
            string tableName)
        {
            TableInformation info = this._provider.GetTableInformation(tableName);
            // Fields whose columns share a DbType share one counter, regardless of their CLR type.
            var dic = new Dictionary<DbType, InlineFieldMapCounter>();
            var fields = new List<FieldMap>();

            foreach (KeyValuePair<string, Type> item in typeBag)
            {
                string fieldName = item.Key;

                Type type = item.Value;
                Type[] interfaces = type.GetInterfaces();
                bool handled = false;

                // An Id of type Identity is skipped and gets no field map. Any other Id type is
                // mapped like a normal property.
                if (string.Equals(fieldName, "Id", StringComparison.Ordinal) && type == typeof(Identity))
                {
                    // the id property is always added by the DynamicData and valueobject implementations and is present
                    // so we should not generate a store impl for it.
                    continue;
                }

                // Check if data type should be stored as a reference
                if (interfaces.Contains(typeof(IDynamicData)))
                {
                    fields.Add((FieldMap)new ReferenceFieldMap(fieldName, type));
                    handled = true;
                }
                else if ((interfaces.Contains(typeof(ICollection<byte>)) || interfaces.Contains(typeof(ICollection<char>))) && type.IsArray)
                {
                    // byte and char arrays are stored in a column.
                }
                // Check if data type is a known serializable type.
                else if (
                    interfaces.Contains(typeof(IList)) || interfaces.Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ICollection<>)) || 
                    interfaces.Contains(typeof(IDictionary)) || interfaces.Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>)))
                {
                    fields.Add(new CollectionFieldMap(fieldName, type));
                    handled = true;
                }

                // Haven't yet handled, find column for type.
                if (handled == false)
                {
                    // nullable value would be of that value type while this is a mix of the two
                    Type storedType = type;
                    // for nullable types, get the base type so that we can determine a data type for it.
                    if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
                    {
                        Type[] genericArguments = type.GetGenericArguments();
                        // Nullable<> always has exactly one argument, so this guard only rejects
                        // what cannot occur.
                        if (1 != genericArguments.Length) throw new NotSupportedException("The generic type is not supported");
                        storedType = genericArguments[0];
                    }

                    // The column is looked up by the unwrapped type, for example int for int?.
                    // Create below still receives the nullable type.
                    var column = info.GetColumnForClrType(storedType);

                    InlineFieldMapCounter counter;

                    if (!dic.TryGetValue(column.DataType, out counter))
                    {
                        counter = new InlineFieldMapCounter(info.SupportsMultipleRows, column);
                        dic.Add(column.DataType, counter);
                    }

                    // Names are compared ignoring case, against every field added so far,
                    // including reference and collection fields. So "Name" and "name" throw here.
                    if (fields.Exists(p => p.FieldName.Equals(fieldName, StringComparison.OrdinalIgnoreCase)))
                    {
                        throw new NotSupportedException(string.Format("Two columns can not have same name: {0}", fieldName));
                    }

                    fields.Add(counter.Create(fieldName, type));
                }
            }

            return fields;
        }

        /// <summary>
        /// This should be considered an EXPERIMENTAL hacky method while getting convert dynamicdata to valueobjects or vice versa to work is hard
        /// </summary>
        static bool IsDynamicData(Type t)
        {
            return typeof(IDynamicData).IsAssignableFrom(t);
        }

        static bool IsConvertableBetween(Type from, Type to)
        {
            // we need to check that we don't evaluate the convert on a non IConvertable otherwise we get a exception
            if (from.GetInterface(typeof(IConvertible).FullName) != null)
            {
                // no need to check to for IConvertable as it comes as part of the System.Convert method
                object value = Activator.CreateInstance(from);
                // The test converts the default value of the old type, for example 0 for Int32
                // converted to Int16. Only InvalidCastException means "not convertible". Any other
                // exception propagates.
                try
                {
                    Convert.ChangeType(value, Nullable.GetUnderlyingType(to) ?? to, System.Globalization.CultureInfo.InvariantCulture);
                    return true;
                }
                catch (InvalidCastException)
                {
                    // not convertible, fall through and return false.
                }
            }
            return false;
        }

        /// <summary>
        /// We are about to alter the field type on the store, this may cause data loss as a number, a double, a long may be to large to fit.
        /// This is especially relevant in the case where we have a int and change it to a short and store a long value that is out of bounds.
        /// You can go from and int to a long without a problem
        /// </summary>
        private bool WillCauseOverflowException(string storeName, InlineFieldMap field, Type newType, out int violationCount)
        {
            // initialise the out parameter for the types that are not checked.
            violationCount = 0;

            // Only the new type's upper bound is passed. For an Int32 to Int16 change the limit is
            // 32767.
            switch (Type.GetTypeCode(Nullable.GetUnderlyingType(newType) ?? newType))
            {
                case TypeCode.Byte:
                    violationCount = this._provider.GetValueOverflowCount(storeName, field, Byte.MaxValue);
                    break;
                case TypeCode.Int16:
                    violationCount = this._provider.GetValueOverflowCount(storeName, field, Int16.MaxValue);
                    break;
                case TypeCode.Int32:
                    violationCount = this._provider.GetValueOverflowCount(storeName, field, Int32.MaxValue);
                    break;
                case TypeCode.Int64:
                    violationCount = this._provider.GetValueOverflowCount(storeName, field, Int64.MaxValue);
                    break;
                case TypeCode.Single:
                    violationCount = this._provider.GetValueOverflowCount(storeName, field, Single.MaxValue);
                    break;
                // Other type codes, such as Decimal, Double, unsigned types and String, are not
                // checked. The count stays 0 and the change is allowed.
                default: 
                    break;
                // if the type is a string, then it ought to be varchar in the store, varchar can't overflow/
                // or it is something we don't support, in which case we don't want to check it anyhow.
            }

            // if the violation count is 0, there is no overflow, we can perform the type change
            // as the store is then compatible with all the existing members.
            return violationCount != 0;
        }
        #endregion
    }
}
