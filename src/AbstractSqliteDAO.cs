/*
 * Gives each DAO subclass one lazily created shared instance whose constructor opens the game
 * database; subclasses run SQL through it, with transaction helpers and a UTC timestamp formatter.
 */
using System;

/// <summary>
/// One instance a DAO class, over the game's database file.
/// </summary>
public abstract class AbstractSqliteDAO<T> where T : AbstractSqliteDAO<T>, new()
{
    private const string dbFile = "game.db";

    /// <summary>
    /// Static fields are per closed generic type, so each subclass T keeps its own instance.
    /// </summary>
    private static T instance;

    protected SqliteDatabase sqlDB;

    protected AbstractSqliteDAO()
    {
        sqlDB = new SqliteDatabase(dbFile);
    }

    public static T GetInstance()
    {
        if (instance == null)
        {
            instance = new T();
        }
        return instance;
    }

    protected string DateTimeFormatNow()
    {
        return DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff");
    }

    /// <summary>
    /// Must be followed by EndTransaction or RollbackTransaction on the same database.
    /// </summary>
    protected void BeginTransaction()
    {
        sqlDB.ExecuteNonQuery("BEGIN TRANSACTION");
    }

    protected void EndTransaction()
    {
        sqlDB.ExecuteNonQuery("COMMIT");
    }

    protected void RollbackTransaction()
    {
        sqlDB.ExecuteNonQuery("ROLLBACK");
    }
}
