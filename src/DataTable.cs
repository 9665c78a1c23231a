/*
 * Table of named columns and rows; AddRow maps an ordered value array onto Columns by position.
 */
using System;
using System.Collections.Generic;

public class DataTable
{
	public DataTable()
	{
		Columns = new List<string>();
		Rows = new List<DataRow>();
	}

	public List<string> Columns { get; set; }

	public List<DataRow> Rows { get; set; }

	public DataRow this[int row]
	{
		get
		{
			return Rows [row];
		}
	}

	/// <summary>
	/// Example: Columns ["a","b"] with values [1,2] gives the row {a:1, b:2}; a repeated column
	/// name keeps the later value.
	/// </summary>
	public void AddRow(object[] values)
	{
		if (values.Length != Columns.Count)
		{
			throw new IndexOutOfRangeException ("The number of values in the row must match the number of column");
		}
		var row = new DataRow ();
		for (int idx = 0; idx < values.Length; idx++)
		{
			row [Columns [idx]] = values [idx];
		}
		Rows.Add (row);
	}
}
