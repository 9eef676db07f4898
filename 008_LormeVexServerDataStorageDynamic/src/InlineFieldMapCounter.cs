/*
 * Hands out consecutive column and row positions for InlineFieldMap objects of one
 * ColumnInformation, filling columns 1 to InstanceCount before moving to the next row. Each Create
 * call advances the shared counters, so call order fixes each field's position.
 */
using System.Globalization;
using System;

namespace LormeVexServer.DataStorage.Dynamic
{
	internal class InlineFieldMapCounter
	{
		protected ColumnInformation columnInformation;

		protected bool multirow = false;

		protected int CurrentColumn = 1;

		protected int CurrentRow = 1;

		// Parameters:
		//   supportsDoMultiRow:
		//     True if it should count multi row.
		//
		//   ci:
		//     The ci.
		public InlineFieldMapCounter(bool supportsDoMultiRow, ColumnInformation ci)
		{
			if (!(ci.InstanceCount > 0))
			{
				throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, "Cannot have a table with a count of {0} of the specified type: {1}", ci.InstanceCount, ci.Name));
			}
			multirow = supportsDoMultiRow;
			columnInformation = ci;
		}

		// Parameters:
		//   fieldName:
		//     Name of the field.
		//
		//   fieldType:
		//     Type of the field.
		public InlineFieldMap Create(string fieldName, Type fieldType)
		{
			// With InstanceCount 3, the fourth call sees CurrentColumn 4: multirow wraps it to
			// column 1 of row 2, otherwise it throws.
			if (CurrentColumn > columnInformation.InstanceCount)
			{
				if (!multirow)
				{
					throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, "Table does not support multirow and the number of used columns has reached the available {0}", columnInformation.InstanceCount));
				}
				CurrentColumn = 1;
				CurrentRow++;
			}
			InlineFieldMap f = new InlineFieldMap(fieldName, fieldType, columnInformation);
			// Post-increment assigns the current column, then advances it for the next call.
			f.ColumnIndex = CurrentColumn++;
			f.RowIndex = CurrentRow;
			return f;
		}
	}
}
