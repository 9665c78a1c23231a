/*
 * Reads and writes per-block quantities in the inventory_item table, where blockId is UNIQUE, so
 * each block has at most one row. Each method builds its SQL text from entity fields and runs it
 * through the inherited sqlDB, logging SqliteException failures and turning them into false or
 * null. IncreaseQuantity combines GetOneByBlockId with Insert or Update inside one transaction and
 * rolls back when a step fails.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class InventoryItemDAO : AbstractSqliteDAO<InventoryItemDAO>
{
	public InventoryItemDAO()
	{
	}

	/// <summary>
	/// IF NOT EXISTS makes repeated calls harmless; it returns true regardless, and any exception
	/// propagates.
	/// </summary>
	public bool CreateTable()
	{
		var sql = "CREATE TABLE IF NOT EXISTS inventory_item ('blockId' INTEGER UNIQUE,'quantity' INTEGER,'created' TEXT,'updated' TXET)";
		sqlDB.ExecuteNonQuery(sql);
		return true;
	}

	public bool Insert(InventoryItemEntity entity)
	{
		// Both timestamps get the current time, and a second row for the same blockId violates
		// UNIQUE; only SqliteException is caught, so other exceptions propagate.
		string sql = "INSERT INTO inventory_item(" +
		             "'blockId'," +
		             "'quantity'," +
		             "'created'," +
		             "'updated')" +
		             "VALUES(" +
		             "'" + entity.blockId + "'," +
		             "'" + entity.quantity + "'," +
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

	public bool InsertOrReplace(InventoryItemEntity entity)
	{
		// Under SQLite's REPLACE, a row with the same blockId is deleted first, so created is
		// reset to now as well.
		string sql = "INSERT OR REPLACE INTO inventory_item(" +
		             "'blockId'," +
		             "'quantity'," +
		             "'created'," +
		             "'updated')" +
		             "VALUES(" +
		             "'" + entity.blockId + "'," +
		             "'" + entity.quantity + "'," +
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

	public bool Update(InventoryItemEntity entity)
	{
		// Only quantity and updated change; a blockId with no row updates nothing and still
		// returns true.
		var sql = "UPDATE inventory_item" +
		          " SET quantity = '" + entity.quantity + "', updated = '" + DateTimeFormatNow() + "'"+
		          " WHERE blockId = " + entity.blockId;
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

	public InventoryItemEntity GetOneByBlockId(int id)
	{
		// Returns null both when no row matches and on any exception, including a failed cast in
		// SetEntityFromRow.
		var entity = new InventoryItemEntity();
		var sql = "SELECT * FROM inventory_item WHERE blockId = " + id;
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

	public List<InventoryItemEntity> GetAll(int maxCount = 10, int offset = 0)
	{
		var entityList = new List<InventoryItemEntity>();
		// Newest rowid first; for example, maxCount 10 and offset 20 return the 21st to 30th
		// newest rows.
		var sql = "SELECT * FROM inventory_item ORDER BY rowid DESC LIMIT " + maxCount + " OFFSET " + offset;
		try
		{
			var dt = sqlDB.ExecuteQuery(sql);
			foreach (DataRow row in dt.Rows)
			{
				if (row == null) continue;
				var entity = new InventoryItemEntity();
				SetEntityFromRow(row, entity);
				entityList.Add(entity);
			}
		}
		catch (SqliteException ex)
		{
			Debug.LogError(ex.ToString());
			// Null on a query failure, but an empty list when the table has no rows.
			return null;
		}
		return entityList;
	}

	public bool IncreaseQuantity(int blockId, int additionalQuantity)
	{
		try
		{
			// The lookup and the write run between BeginTransaction and EndTransaction, and a
			// failure in either rolls both back.
			BeginTransaction();
			var entity = GetOneByBlockId(blockId);
			bool isSucc;
			// Null also comes from a lookup error, and then an Insert is tried. Example: no row
			// and additionalQuantity 3 inserts 3, while a row holding 5 becomes 8.
			if (entity == null)
			{
				isSucc = Insert(new InventoryItemEntity(){blockId = blockId, quantity = additionalQuantity});
			}
			else
			{
				isSucc = Update(new InventoryItemEntity(){blockId = blockId, quantity = (entity.quantity + additionalQuantity)});
			}
			if (!isSucc)
			{
				RollbackTransaction();
				return false;
			}
			EndTransaction();
			return true;
		}
		catch (Exception e)
		{
			// Any exception rolls back and returns false without logging.
			RollbackTransaction();
			return false;
		}
	}

	private void SetEntityFromRow(DataRow row, InventoryItemEntity entity)
	{
		// The unboxing casts need the row to hold boxed int and string values exactly; any other
		// type throws InvalidCastException.
		entity.blockId = (int) row ["blockId"];
		entity.quantity = (int) row ["quantity"];
		entity.created = (string) row ["created"];
		entity.updated = (string) row ["updated"];
	}
}
