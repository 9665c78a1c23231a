/*
 * A single connection is opened in the constructor and used by every statement until Close.
 * Library errors are rethrown as the game's own SqliteException, carrying only the message.
 */
using System;
using System.IO;
using Microsoft.Data.Sqlite;
using UnityEngine;

/// <summary>
/// A SQLite database file in persistentDataPath, first copied there from StreamingAssets when the
/// game ships one of that name. One connection stays open, so a transaction spans statements.
/// INTEGER values are read as int, TEXT as string; a failed statement raises SqliteException.
/// </summary>
public class SqliteDatabase
{
    private readonly SqliteConnection connection;

    public SqliteDatabase(string dbFile)
    {
        string path = Path.Combine(Application.persistentDataPath, dbFile);
        string shipped = Path.Combine(Application.streamingAssetsPath, dbFile);
        if (!File.Exists(path) && File.Exists(shipped))
        {
            // The shipped file is copied only when no local one exists, so later writes are never
            // overwritten by it.
            File.Copy(shipped, path);
        }
        // With pooling off, closing this connection releases the database file rather than keeping
        // it pooled.
        connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Pooling = false }.ToString());
        connection.Open();
    }

    public void ExecuteNonQuery(string query)
    {
        try
        {
            using (var command = new SqliteCommand(query, connection))
            {
                command.ExecuteNonQuery();
            }
        }
        catch (Microsoft.Data.Sqlite.SqliteException e)
        {
            // Only the message is passed on, so the original exception is not kept as an inner
            // exception.
            throw new SqliteException(e.Message);
        }
    }

    public DataTable ExecuteQuery(string query)
    {
        try
        {
            var table = new DataTable();
            using (var command = new SqliteCommand(query, connection))
            using (var reader = command.ExecuteReader())
            {
                // Columns are added before any row is read, so a query with no rows still yields
                // named columns.
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    table.Columns.Add(reader.GetName(i));
                }
                while (reader.Read())
                {
                    var values = new object[reader.FieldCount];
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        object value = reader.IsDBNull(i) ? null : reader.GetValue(i);
                        // Microsoft.Data.Sqlite returns INTEGER as long. Convert.ToInt32 throws
                        // OverflowException outside int range, for example on 3000000000.
                        values[i] = value is long ? (object)Convert.ToInt32(value) : value;
                    }
                    table.AddRow(values);
                }
            }
            return table;
        }
        catch (Microsoft.Data.Sqlite.SqliteException e)
        {
            throw new SqliteException(e.Message);
        }
    }

    public void Close()
    {
        // Any statement run after this fails, because the shared connection is closed.
        connection.Close();
    }
}
