/*
 * Keeps the player's money, gem and medal totals in a single posession row with id 1.
 * GetMyPosession reads that row, and UpdateMyPosession forces id 1 and writes with INSERT OR
 * REPLACE, so the first update creates the row. Each Consume and Obtain method reads the row,
 * adjusts one total and writes it back. Any exception makes it return false, including the
 * NullReferenceException thrown when the row does not exist yet.
 */
using System;
using UnityEngine;

public class PosessionDAO : AbstractSqliteDAO<PosessionDAO>
{
	public PosessionDAO()
	{
	}

	public bool CreateTable()
	{
		// Returns true regardless; errors are not caught here.
		var sql = "CREATE TABLE IF NOT EXISTS posession ('id' INTEGER PRIMARY KEY AUTOINCREMENT,'money' INTEGER,'gem' INTEGER,'medal' INTEGER,'created' TEXT,'updated' TXET)";
		sqlDB.ExecuteNonQuery(sql);
		return true;
	}

	public bool Insert(PosessionEntity entity)
	{
		// id is omitted so that AUTOINCREMENT assigns it; GetMyPosession only sees the row whose
		// id is 1.
		string sql = "INSERT INTO posession(" +
		             "'money'," +
		             "'gem'," +
		             "'medal'," +
		             "'created'," +
		             "'updated')" +
		             "VALUES(" +
		             "'" + entity.money + "'," +
		             "'" + entity.gem + "'," +
		             "'" + entity.medal + "'," +
		             "'" + DateTimeFormatNow() + "'," +
		             "'" + DateTimeFormatNow() + "')";
		try
		{
			sqlDB.ExecuteNonQuery(sql);
			return true;
		}
		catch (SqliteException ex)
		{
			Debug.LogError(ex.ToString());
			return false;
		}
	}

	public bool InsertOrReplace(PosessionEntity entity)
	{
		// Giving an id makes REPLACE overwrite that row, which also resets created to now.
		string sql = "INSERT OR REPLACE INTO posession(" +
		             "'id'," +
		             "'money'," +
		             "'gem'," +
		             "'medal'," +
		             "'created'," +
		             "'updated')" +
		             "VALUES(" +
		             "'" + entity.id + "'," +
		             "'" + entity.money + "'," +
		             "'" + entity.gem + "'," +
		             "'" + entity.medal + "'," +
		             "'" + DateTimeFormatNow() + "'," +
		             "'" + DateTimeFormatNow() + "')";
		try
		{
			sqlDB.ExecuteNonQuery(sql);
			return true;
		}
		catch (SqliteException ex)
		{
			Debug.LogError(ex.ToString());
			return false;
		}
	}

	public PosessionEntity GetOne(int id)
	{
		var entity = new PosessionEntity();
		// Null when no row matches or on any exception, including a cast failure.
		var sql = "SELECT * FROM posession WHERE id = " + id;
		try
		{
			DataTable dt = sqlDB.ExecuteQuery(sql);
			var rows = dt.Rows;
			if(rows.Count > 0) {
				var row = rows[0];
				SetEntityFromRow(row, entity);
			} else {
				return null;
			}
		}
		catch (SqliteException ex)
		{
			Debug.LogError(ex.ToString());
			return null;
		} catch(Exception e) {
			Debug.LogError(e.ToString());
			return null;
		}
		return entity;
	}

	public PosessionEntity GetMyPosession()
	{
		return GetOne(1);
	}

	public bool UpdateMyPosession(PosessionEntity entity)
	{
		try
		{
			// Overwrites the caller's id, so the entity passed in is changed too.
			entity.id = 1;
			return InsertOrReplace(entity);
		}
		catch (Exception e)
		{
			return false;
		}
	}

	public bool ConsumeMoney(long value)
	{
		try
		{
			var entity = GetMyPosession();
			// Example: money 100 and value 30 stores 70, while value 150 returns false and writes
			// nothing; value 0 still rewrites the row's timestamps.
			if (entity.money >= value)
			{
				entity.money -= value;
				return UpdateMyPosession(entity);
			}
			else
			{
				return false;
			}
		}
		catch (Exception e)
		{
			return false;
		}
	}

	public bool ConsumeGem(long value)
	{
		try
		{
			var entity = GetMyPosession();
			if (entity.gem >= value)
			{
				entity.gem -= value;
				return UpdateMyPosession(entity);
			}
			else
			{
				return false;
			}
		}
		catch (Exception e)
		{
			return false;
		}
	}

	public bool ObtainMoney(long value)
	{
		try
		{
			var entity = GetMyPosession();
			// With no row yet, entity is null and the caught exception returns false, so only
			// UpdateMyPosession can create the row.
			entity.money += value;
			return UpdateMyPosession(entity);
		}
		catch (Exception e)
		{
			return false;
		}
	}

	public bool ObtainGem(long value)
	{
		try
		{
			var entity = GetMyPosession();
			entity.gem += value;
			return UpdateMyPosession(entity);
		}
		catch (Exception e)
		{
			return false;
		}
	}

	public bool ObtainMedal(int value)
	{
		try
		{
			var entity = GetMyPosession();
			entity.medal += value;
			return UpdateMyPosession(entity);
		}
		catch (Exception e)
		{
			return false;
		}
	}

	private void SetEntityFromRow(DataRow row, PosessionEntity entity)
	{
		// Each number is unboxed as int, and money and gem are then widened to long, so every
		// numeric column must arrive as a boxed int.
		entity.id = (int) row ["id"];
		entity.money = (int) row ["money"];
		entity.gem = (int) row ["gem"];
		entity.medal = (int) row ["medal"];
		entity.created = (string) row ["created"];
		entity.updated = (string) row ["updated"];
	}
}
