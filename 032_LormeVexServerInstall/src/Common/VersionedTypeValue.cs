/*
 * Two wrappers, one for value types and one for reference types, record the first non-null value
 * ever assigned as OriginalValue, while Value always holds the latest assignment. This lets
 * callers compare a setting's current value with its initial one.
 */
namespace LormeVexServer.Install.Common
{
	internal class VersionedNullableTypeValue<T> where T : struct
	{
		private T? _originalValue = null;
		private T? _value = null;
		internal VersionedNullableTypeValue()
		{
		}
		
		internal T? OriginalValue 
		{ 
			get 
			{
				return _originalValue;
			} 
		}

		internal T? Value 
		{
			get 
			{
				return _value;
			}
			set
			{
				// Assigning null leaves OriginalValue unset, so the next non-null assignment
				// becomes the original.
				if (!_originalValue.HasValue)
				{
					_originalValue = value;
				}

				_value = value;
			}
		}
	}

	public class VersionedReferenceTypeValue<T> where T : class
	{
		private T _originalValue = null;
		private T _value = null;

		public VersionedReferenceTypeValue()
		{
		}

		public T OriginalValue
		{
			get
			{
				return _originalValue;
			}
		}
		

		public T Value
		{
			get
			{
				return _value;
			}
			set
			{
				// After the first non-null value is captured, it is never replaced, even if Value
				// is later set back to null.
				if (_originalValue == null)
				{
					_originalValue = value;
				}

				_value = value;
			}
		}
	}
}
