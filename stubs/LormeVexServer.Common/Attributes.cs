// Stand-in for the Common framework (LormeVexServer.Common): complex attribute data types and query
// criteria. An attribute whose values are entities (users, groups, ...) is stored as the entities'
// IDs; a data type provider (<attributeDataTypeProviders>) turns those stored values into typed
// values, each through an attribute value class that looks the entity up through the entity provider
// of its type. Criteria select entities by attribute values (used by the Community queries).

using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using LormeVexServer.Common.Configuration;
using LormeVexServer.Common.Data;
using LormeVexServer.Common.Security;

namespace LormeVexServer.Common.Attributes.DataTypes
{
    public interface IAttributeDataType
    {
        Type ComplexType { get; }

        IList Values { get; }
    }

    public interface IAttributeDataTypeProvider
    {
        Type[] SupportedTypes { get; }

        IAttributeDataType GetDataTypeInstance(Type complexType, List<object> dbValues);
    }

    /// <summary>
    /// An entity-valued attribute: each stored value is given to the attribute value class, whose
    /// Value is the entity.
    /// </summary>
    [Serializable]
    public abstract class ComplexAttributeDataTypeBase<T> : IAttributeDataType
    {
        private readonly List<object> m_dbValues;
        private readonly Type m_attributeValueType;
        private readonly Type m_criterionType;

        protected ComplexAttributeDataTypeBase(List<object> dbValues, Type attributeValueType, Type criterionType)
        {
            m_dbValues = dbValues;
            m_attributeValueType = attributeValueType;
            m_criterionType = criterionType;
        }

        public Type ComplexType
        {
            get { return typeof(T); }
        }

        public Type CriterionType
        {
            get { return m_criterionType; }
        }

        public IList Values
        {
            get
            {
                List<T> values = new List<T>();
                foreach (object dbValue in m_dbValues)
                {
                    AttributeValueBase value = (AttributeValueBase)Activator.CreateInstance(m_attributeValueType, dbValue);
                    values.Add((T)value.Value);
                }
                return values;
            }
        }
    }

    public abstract class AttributeValueBase
    {
        private readonly object m_dbValue;

        protected AttributeValueBase(object dbValue)
        {
            m_dbValue = dbValue;
        }

        public object DbValue
        {
            get { return m_dbValue; }
        }

        public abstract object Value { get; }

        protected object GetEntity(Type entityType)
        {
            return EntityProviderHandler.GetEntityProvider(entityType).GetEntityInstance(entityType, Convert.ToInt32(m_dbValue));
        }
    }

    public class UserAttributeValue : AttributeValueBase
    {
        public UserAttributeValue(object dbValue) : base(dbValue)
        {
        }

        public override object Value
        {
            get { return GetEntity(typeof(IUser)); }
        }
    }

    public class GroupAttributeValue : AttributeValueBase
    {
        public GroupAttributeValue(object dbValue) : base(dbValue)
        {
        }

        public override object Value
        {
            get { return GetEntity(typeof(IGroup)); }
        }
    }

    /// <summary>
    /// Finds the configured provider that supports a complex type and lets it build the data type.
    /// </summary>
    public static class AttributeDataTypeHandler
    {
        public static IAttributeDataType GetDataType(Type complexType, List<object> dbValues)
        {
            foreach (TypeElement element in LormeVexServerCommonSection.Instance.AttributeDataTypeProviders)
            {
                IAttributeDataTypeProvider provider = (IAttributeDataTypeProvider)Settings.CreateInstance(element.Type, "GetProviderInstance");
                if (Array.IndexOf(provider.SupportedTypes, complexType) >= 0)
                    return provider.GetDataTypeInstance(complexType, dbValues);
            }
            throw new NotSupportedException("No attribute data type provider supports '" + complexType + "'.");
        }
    }
}

namespace LormeVexServer.Common.Queries
{
    public abstract partial class CriterionBase
    {
    }

    public partial class StringCriterion : CriterionBase
    {
        private string m_value;

        public string Value
        {
            get { return m_value; }
            set { m_value = value; }
        }
    }

    /// <summary>
    /// Selects users by their attribute values: criterion[attributeName] = ....
    /// </summary>
    public class UserCriterion : CriterionBase
    {
        private readonly Dictionary<string, CriterionBase> m_attributes = new Dictionary<string, CriterionBase>();

        public CriterionBase this[string attributeName]
        {
            get
            {
                CriterionBase criterion;
                m_attributes.TryGetValue(attributeName, out criterion);
                return criterion;
            }
            set { m_attributes[attributeName] = value; }
        }

        public IDictionary<string, CriterionBase> Attributes
        {
            get { return m_attributes; }
        }
    }
}
