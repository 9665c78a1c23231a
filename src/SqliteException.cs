/*
 * Exception type that the DAOs catch to log database failures and return false or null.
 */
using System;

public class SqliteException : Exception
{
	public SqliteException(string message) : base(message)
	{
	}
}
