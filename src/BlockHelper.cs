/*
 * Derives a block's geometry from its cells, which are the children of the "BuildingColliders"
 * child. Each cell's localPosition is a cell center, and most methods rotate it by the block's
 * world rotation before taking per-axis extremes. Size, center, face cells, lengths and grid units
 * all come from those extremes, with ATOMICITY as one cell's edge. The class also recolors a
 * block's model and snaps rotations to quarter turns.
 */
using UnityEngine;
using System.Collections.Generic;

public class BlockHelper
{
	/// <summary>
	/// Name of the child that holds the cell children; every extent method returns Vector3.zero
	/// when it is missing.
	/// </summary>
	public const string COLLIDER_PARENT = "BuildingColliders";
	/// <summary>
	/// Edge length of one cell. Sizes add one cell to the span between cell centers, centers pad
	/// each cell by half of it, and unit values divide by it.
	/// </summary>
	public static float ATOMICITY = 0.25f;

	/// <summary>
	/// The new color is also kept on the Block, so GetColor reads it back without touching any
	/// renderer.
	/// </summary>
	public static void SetColor(Transform target, Color color)
	{
		Block block = target.GetComponent<Block> ();
		Transform model = block.model;
		SetColorRecursive (model, color, block);
		block.color = color;
	}
	
	/// <summary>
	/// Walks the model and all of its descendants. Body and accessory blocks are tinted through
	/// vertex colors, and every other type through its material color.
	/// </summary>
	private static void SetColorRecursive (Transform target, Color color, Block block)
	{
		Renderer renderer = target.GetComponent<Renderer>();
		if(renderer)
		{
			if(block.type == Block.BlockType.BODY || block.type == Block.BlockType.ACCESSORY)
			{
				MeshFilter mesh = target.GetComponent<MeshFilter>();
				if(mesh != null && mesh.sharedMesh != null)
				{	
					int vertexCount = mesh.sharedMesh.vertexCount;
					Color[] colors = new Color[vertexCount];
					for(int i = 0; i < vertexCount; i++)
					{
						colors[i] = color;
					}	
					// Assigning through mesh.mesh gives this object its own mesh instance, so the
					// shared mesh asset keeps its colors.
					mesh.mesh.colors = colors;
				}
			} 
			else
			{
				// renderer.material returns a per-renderer material instance, so other blocks that
				// share the material keep their color.
				renderer.material.color = color;
			}
		}
		if(target.childCount > 0)
		{
			foreach(Transform child in target) 
			{
				SetColorRecursive(child, color, block);
			}
		}
	}

	public static Color GetColor(Transform target)
	{
		Block block = target.GetComponent<Block> ();
		return block.color;
	}

	/// <summary>
	/// Returns the rotated bounding size in world units, measured from cell centers plus one cell.
	/// </summary>
	public static Vector3 GetSize(Transform target)
	{
		float sizeX = 0, sizeY = 0, sizeZ = 0;

		float maxX = float.MinValue;
		float maxY = float.MinValue;
		float maxZ = float.MinValue;

		float minX = float.MaxValue;
		float minY = float.MaxValue;
		float minZ = float.MaxValue;

		Transform colliders = target.FindChild(COLLIDER_PARENT);

		if(!colliders)
		{
			return Vector3.zero;
		}

		foreach(Transform child in colliders)
		{
			Vector3 rotatedPosition = target.rotation * child.localPosition;
			maxX = Mathf.Max(rotatedPosition.x, maxX);
			maxY = Mathf.Max(rotatedPosition.y, maxY);
			maxZ = Mathf.Max(rotatedPosition.z, maxZ);
			minX = Mathf.Min(rotatedPosition.x, minX);
			minY = Mathf.Min(rotatedPosition.y, minY);
			minZ = Mathf.Min(rotatedPosition.z, minZ);
		}
		// Example: cells at x = -0.25, 0 and 0.25 give 0.25 + 0.25 + 0.25 = 0.75.
		sizeX = ATOMICITY + maxX - minX;
		sizeY = ATOMICITY + maxY - minY;
		sizeZ = ATOMICITY + maxZ - minZ;

		return MathUtil.TruncateVector3(new Vector3(sizeX, sizeY, sizeZ));
	}

	/// <summary>
	/// Pads each rotated cell by half a cell and takes the midpoint. For example, cells at x = 0
	/// and 0.5 give max 0.625 and min -0.125, so the center is 0.25.
	/// </summary>
	public static Vector3 GetCenter(Transform target)
	{
		float centerX = 0, centerY = 0, centerZ = 0;

		float maxX = float.MinValue;
		float maxY = float.MinValue;
		float maxZ = float.MinValue;
		
		float minX = float.MaxValue;
		float minY = float.MaxValue;
		float minZ = float.MaxValue;

		float atom = ATOMICITY / 2;

		Transform colliders = target.FindChild(COLLIDER_PARENT);
		
		if(!colliders)
		{
			return Vector3.zero;
		}

		foreach(Transform child in colliders)
		{
			Vector3 rotatedPosition = target.rotation * child.localPosition;
			maxX = MathUtil.Max(rotatedPosition.x + atom, maxX);
			maxY = MathUtil.Max(rotatedPosition.y + atom, maxY);
			maxZ = MathUtil.Max(rotatedPosition.z + atom, maxZ);
			minX = MathUtil.Min(rotatedPosition.x - atom, minX);
			minY = MathUtil.Min(rotatedPosition.y - atom, minY);
			minZ = MathUtil.Min(rotatedPosition.z - atom, minZ);
		}
		centerX = maxX + minX;
		centerY = maxY + minY;
		centerZ = maxZ + minZ;

		centerX /= 2f;
		centerY /= 2f;
		centerZ /= 2f;

		return MathUtil.TruncateVector3(new Vector3(centerX, centerY, centerZ));
	}

	/// <summary>
	/// Works on unrotated local positions. The bounds start as a zero box at the origin, so the
	/// origin is always inside them: cells at x = 1 and 2 give bounds 0..2 and center 1.
	/// </summary>
	public static Vector3 GetColliderCenter(Transform target)
	{
		Transform colliders = target.FindChild(COLLIDER_PARENT);

		if(!colliders)
		{
			return Vector3.zero;
		}

		Bounds bounds = new Bounds(Vector3.zero, Vector3.zero);
		foreach(Transform child in colliders)
		{
			bounds.Encapsulate(child.localPosition);
		}

		return bounds.center;
	}

	/// <summary>
	/// Gives the largest rotated cell center per axis. With no cells the float.MinValue seeds come
	/// back unchanged, and the truncation matches the truncated positions that GetFacePositions
	/// compares against.
	/// </summary>
	public static Vector3 GetMax(Transform target)
	{
		float x = float.MinValue, y = float.MinValue, z = float.MinValue;
		Transform colliders = target.FindChild(COLLIDER_PARENT);
		
		if(!colliders)
		{
			return Vector3.zero;
		}

		for(int i = 0; i < colliders.childCount; i ++)
		{
			Transform child = colliders.GetChild(i);
			Vector3 rotatedPosition = target.rotation * child.localPosition;
			x = Mathf.Max(rotatedPosition.x, x);
			y = Mathf.Max(rotatedPosition.y, y);
			z = Mathf.Max(rotatedPosition.z, z);
		}
		return MathUtil.TruncateVector3(new Vector3(x, y, z));
	}
	public static Vector3 GetMin(Transform target)
	{
		float x = float.MaxValue, y = float.MaxValue, z = float.MaxValue;
		Transform colliders = target.FindChild(COLLIDER_PARENT);

		if(!colliders)
		{
			return Vector3.zero;
		}
		
		for(int i = 0; i < colliders.childCount; i ++)
		{
			Transform child = colliders.GetChild(i);
			Vector3 rotatedPosition = target.rotation * child.localPosition;
			x = Mathf.Min(rotatedPosition.x, x);
			y = Mathf.Min(rotatedPosition.y, y);
			z = Mathf.Min(rotatedPosition.z, z);
		}
		return MathUtil.TruncateVector3(new Vector3(x, y, z));
	}

	/// <summary>
	/// Forward, right and up return the negated minimum, while back, left and down return the
	/// maximum. Any other direction logs and returns one cell.
	/// </summary>
	public static float GetLength(Transform target, Vector3 direction)
	{
		Vector3 max = GetMax(target);
		Vector3 min = GetMin(target);

		if(direction == Vector3.forward)
		{
			return -1 * min.z;
		} 
		else if(direction == Vector3.back)
		{
			return max.z;
		}
		else if(direction == Vector3.left)
		{
			return max.x;
		}
		else if(direction == Vector3.right)
		{
			return -1 * min.x;
		}
		else if(direction == Vector3.up)
		{
			return -1 * min.y;
		}
		else if(direction == Vector3.down)
		{
			return max.y;
		}
		Debug.Log("dir unknwn");
		return ATOMICITY;
	}

	/// <summary>
	/// Collects the cells lying on one face: a cell counts when its rotated position meets the
	/// rotated extreme, both truncated alike.
	/// </summary>
	public static List<Vector3> GetFacePositions(Transform target, Vector3 face) 
	{
		Vector3 max = GetMax(target);
		Vector3 min = GetMin(target);
		List<Vector3> hitTestList = new List<Vector3>();

		Transform colliders = target.FindChild(COLLIDER_PARENT);
		// Each cell is compared using its rotated, truncated position but stored as its unrotated
		// localPosition. A face that is not one of the six axes gives an empty list.
		foreach(Transform child in colliders)
		{
			Vector3 rotatedPosition = MathUtil.TruncateVector3(target.rotation * child.localPosition);
			if(face == Vector3.up)
			{
				if(max.y == rotatedPosition.y)
				{
					hitTestList.Add(child.localPosition);
				}
			}
			else if(face == Vector3.down)
			{
				if(min.y == rotatedPosition.y)
				{
					hitTestList.Add(child.localPosition);
				}
			}
			else if(face == Vector3.forward)
			{
				if(max.z == rotatedPosition.z)
				{
					hitTestList.Add(child.localPosition);
				}
			}
			else if(face == Vector3.back)
			{
				if(min.z == rotatedPosition.z)
				{
					hitTestList.Add(child.localPosition);
				}
			}
			else if(face == Vector3.right)
			{
				if(max.x == rotatedPosition.x)
				{
					hitTestList.Add(child.localPosition);
				}
			}
			else if(face == Vector3.left)
			{
				if(min.x == rotatedPosition.x)
				{
					hitTestList.Add(child.localPosition);
				}
			}
		}
		return hitTestList;
	}

	/// <summary>
	/// Accepts a local position only when every axis is zero or a whole multiple of the grid
	/// length, tested by float modulo. With a grid length of 0.25, x = 0.75 passes.
	/// </summary>
	public static bool ValidatePositions(Transform target)
	{
		Vector3 pos = target.localPosition;
		float atom = GridManager.gridLength;
		if(pos.x == 0 || Mathf.Abs(pos.x) % atom == 0)
		{
			if(pos.y == 0 || Mathf.Abs(pos.y) % atom == 0)
			{
				if(pos.z == 0 || Mathf.Abs(pos.z) % atom == 0)
				{
					return true;
				}
			}
		}
		return false;
	}
	
	/// <summary>
	/// Size in cells. For example, a size of 0.75 by 0.25 by 0.25 gives 3, 1, 1.
	/// </summary>
	public static Vector3 GetUnitSize(Transform target)
	{
		Vector3 size = GetSize(target);
		Vector3 result = size / ATOMICITY;
		return result;
	}

	/// <summary>
	/// The minimum rotated cell center expressed in cells, which is negative when cells lie below
	/// the pivot.
	/// </summary>
	public static Vector3 GetUnitOffset(Transform target)
	{
		Vector3 min = GetMin(target);
		Vector3 result = min / ATOMICITY;
		return result;
	}

	/// <summary>
	/// Rounds each Euler angle to the nearest 90 degrees. For example, 100 becomes round(1.11) * 90
	/// = 90, and 268 becomes round(2.98) * 90 = 270.
	/// </summary>
	public static Quaternion NormalizeRotation(Quaternion rotation)
	{
		Vector3 euler = rotation.eulerAngles;
		euler.x = Mathf.Round (euler.x / 90.0f) * 90.0f;
		euler.y = Mathf.Round (euler.y / 90.0f) * 90.0f;
		euler.z = Mathf.Round (euler.z / 90.0f) * 90.0f;
		euler = MathUtil.TruncateVector3(euler, 10);

		return Quaternion.Euler(euler);
	}
}
