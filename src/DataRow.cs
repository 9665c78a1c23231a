/*
 * Dictionary whose string indexer returns null for a missing column and adds a new one on write.
 */
using System.Collections.Generic;

public class DataRow : Dictionary<string, object>
{
	public DataRow()
	{
	}

	/// <summary>
	/// Declared with new, so it hides the base indexer only through a DataRow-typed reference;
	/// through a Dictionary reference a missing key still throws.
	/// </summary>
	public new object this[string column]
	{
		get
		{
			if (ContainsKey (column))
			{
				return base[column];
			}
			else
			{
				return null;
			}
		}
		set
		{
			if (ContainsKey (column))
			{
				base[column] = value;
			}
			else
			{
				Add (column, value);
			}
		}
	}
}
