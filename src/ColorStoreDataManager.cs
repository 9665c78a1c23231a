/*
 * Keeps a recently used color list, most recent first, stored as one array through ColorStoreDao
 * and capped at maxNum entries. Every method reads the whole array, changes it and writes it back
 * in full. Awake keeps the singleton's object across scene loads and destroys any duplicate.
 */
using UnityEngine;
using System.Collections.Generic;

using Dordevo;

public class ColorStoreDataManager : MonoSingleton<ColorStoreDataManager>
{
    private bool isDirty = false;
	private int maxNum = 20;
    private Dictionary<int, Color> colorList = new Dictionary<int, Color>();

    // Use this for initialization
    void Start () 
    {
    }
    
    // Update is called once per frame
    void Update () 
    {

    }
    
    void Awake()
    {
        if(ColorStoreDataManager.Instance == this)
        {
            DontDestroyOnLoad(this);
        }
        else
        {
            Destroy(this.gameObject);
        }        
    }


    public List<Color> GetAll(int count = 20)
    {
		var colorArray = ColorStoreDao.Instance.GetArray();

		// For 25 stored colors and a count of 10 this returns the first 10; the length never
		// exceeds the stored count.
		int retNum = Mathf.Min( colorArray.Count, maxNum, count );

		return colorArray.GetRange(0, retNum);
	}

	public Color GetColorAt(int index)
	{
		if(index >= 0 && index < maxNum)
		{
			var colorList = GetAll(20);
			
			if( colorList.Count > index )
			{
				return colorList[index];
			}
		}

		// White is returned for any index outside 0 to maxNum - 1 or beyond the stored colors.
		return Color.white;
	}
    
    public bool SetColorAt(int index, Color color)
    {
        if(index >= 0 && index < maxNum)
        {
			var colorArray = ColorStoreDao.Instance.GetArray();

			// Only existing entries are overwritten; the list never grows here.
			if( colorArray.Count > index )
			{
				colorArray[index] = color;
				
				ColorStoreDao.Instance.SetArray( colorArray );

				return true;
			}	
        }
        
        return false;
    }

	public void Add( Color color )
	{
		List<Color> colorArray = ColorStoreDao.Instance.GetArray();

		// With 20 stored and maxNum 20, RemoveRange(19, 1) leaves 19 entries and the insert brings
		// the list back to 20.
		if( colorArray.Count >= maxNum )
		{
			// 最大数以上の場合は末尾要素を削除
			colorArray.RemoveRange(maxNum - 1, colorArray.Count - maxNum + 1);
			colorArray.Insert(0, color);
		}
		else
		{
			colorArray.Insert(0, color);
		}
		
		ColorStoreDao.Instance.SetArray( colorArray );
	}
    
    // 指定indexのカラーデータを一番起点に移動する
    public void MoveFirst(int index)
    {
        var colorArray = ColorStoreDao.Instance.GetArray();
        
        // The index must lie inside the stored list, since List indexing throws otherwise.
        var color = colorArray[index];
        colorArray.RemoveAt(index);
        colorArray.Insert(0, color);

        ColorStoreDao.Instance.SetArray( colorArray );
    }
    
}
