using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Keeps four inspector-filled block lists and caches their concatenation on the first GetAll,
/// which lookups by id then search.
/// </summary>
public class BlockSet : MonoInstance<BlockSet>
{
    private const int defaultBlockId = 100;
    public List<Block> bodies = new List<Block>();
    public List<Block> weapons = new List<Block>();
    public List<Block> tyres = new List<Block>();
    public List<Block> misc = new List<Block>();
    private List<Block> all = new List<Block>();

	void Awake ()
    {
        base.Awake ();
    }

    public Block GetDefault()
    {
        return GetOneById(defaultBlockId);
    }

    public Block GetOneById(int id)
    {
        // Linear search in the order bodies, weapons, tyres, misc; the first matching id wins, and
        // null is returned when there is none.
        foreach (Block item in GetAll())
        {
            if (item.id == id)
            {
                return item;
            }
        }
        return null;
    }

    public List<Block> GetAll()
    {
        // The cache is filled only while empty, so later edits to the four lists are not seen.
        if (all.Count == 0)
        {
            foreach (var item in ConcatAll())
            {
                all.Add(item);
            }
        }
        return all;
    }

    IEnumerable<Block> ConcatAll()
    {
        return bodies.Concat(weapons).Concat(tyres).Concat(misc);
    }
}
