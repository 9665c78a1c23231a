/*
 * Manages saved car builds in numbered slots from 0 to slotNum - 1. Each slot has an availability
 * flag in BuildDataMetaDao and its car data in BuildDataTableDao, and it counts as occupied only
 * when both report it. The slot count comes from SlotSettingsDataManager when the component is
 * enabled, and it follows that manager's MaxNumChanged event. Set raises the static OnChanged
 * action after writing, while the name, updated-time and delete paths do not.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Dordevo;

public class BuildDataDataManager : MonoSingleton<BuildDataDataManager>
{
    /// <summary>
    /// Default until OnEnable reads the configured count; lowering the count hides cars in higher
    /// slots without deleting them.
    /// </summary>
    private int slotNum = 10;
    
    /// <summary>
    /// Starts as an empty delegate so it can be invoked without a null check.
    /// </summary>
    public static Action OnChanged = delegate() {};
    
    public int SlotNum
    {
        get
        {
            return slotNum;
        }
    }
    
    // Use this for initialization
    void Start () 
    {
    }
    
    // Update is called once per frame
    void Update () 
    {
    }

    void OnEnable()
    {
        slotNum = SlotSettingsDataManager.Instance.GetSlotNum();
        SlotSettingsDataManager.Instance.MaxNumChanged += OnSlotNumChanged;
    }    

    void OnDisable()
    {
        // Checks HasInstance first so unsubscribing does not go through Instance when no manager
        // exists during shutdown.
        if(SlotSettingsDataManager.HasInstance)
        {
            SlotSettingsDataManager.Instance.MaxNumChanged -= OnSlotNumChanged;
        }
    }

    void OnSlotNumChanged(int value)
    {
        slotNum = value;
    }
    
    /// <remarks>Setのラッパー。SpaceにEmptyが見つからない場合は失敗する </remarks>
    public bool Add(CarEntity entity, out int id)
    {
        // FindEmptySlot returns -1 when every slot is full, so the range check fails, id stays -1
        // and nothing is written.
        id = FindEmptySlot();
        
        if(id >= 0 && id < slotNum)
        {
            entity.id = id;

            return Set(entity);
        }
        return false;
    }
    
    public bool Set(CarEntity entity)
    {
        if(entity.id >= 0 && entity.id < slotNum)
        {
            // The availability flag is written before the data, and only then are listeners
            // notified.
            BuildDataMetaDao.Instance.Set(entity.id, BuildDataMetaDao.Available.AVAILABLE);
            BuildDataTableDao.Instance.Set(entity.id, entity);
            
            OnChanged();

            return true;
        }
        return false;
    }

    public bool SetName(int id, string name)
    {
       if(id >= 0 && id < slotNum)
       {
            BuildDataTableDao.Instance.SetName(id, name);

            return true;
       }
       return false;
    }

    public bool SetUpdated(int id)
    {
       if(id >= 0 && id < slotNum)
       {
            BuildDataTableDao.Instance.SetUpdated(id);

            return true;
       }
       return false;
    }
    
    public bool Has(int index)
    {
        if (BuildDataMetaDao.Instance.IsAvailable(index) && BuildDataTableDao.Instance.Has(index))
        {
            return true;
        }
        return false;
    }
    
    public CarEntity Get(int index)
    {
        // Unlike Has, this checks only the availability flag, not the table entry.
        if (BuildDataMetaDao.Instance.IsAvailable(index))
        {
            var entity = BuildDataTableDao.Instance.Get(index);

            return entity;
        }
        return null;
    }
    
    public List<CarEntity> GetAll()
    {
        List<CarEntity> retVal = new List<CarEntity>();
        
        for(int i = 0; i < slotNum; i++)
        {
            if(Has(i))
            {
                var entity = BuildDataTableDao.Instance.Get(i);
                retVal.Add(entity);
            }
        }

        if(retVal.Count == 0)
        {
            return retVal;
        }
        
        // Get中にクリアするかもしれないので注意
        retVal.Sort( (CarEntity a, CarEntity b)=>
                    {
                        return DateTime.Compare( DateTime.Parse(b.updated), DateTime.Parse( a.updated) );
                    }
            );

        return retVal;        
    }
    
    public int GetAllCount()
    {
        int retVal = 0;
        
        for(int i = 0; i < slotNum; i++)
        {
            if(Has(i))
            {
                retVal ++;
            }
        }
        return retVal;
    }

    public bool Delete(CarEntity entity)
    {
        BuildDataMetaDao.Instance.Set(entity.id, BuildDataMetaDao.Available.UNAVAILABLE);
        return Delete(entity.id);
    }
    
    /// <summary>
    /// Always returns true and does not raise OnChanged.
    /// </summary>
    public bool Delete(int id)
	{
	    BuildDataTableDao.Instance.Delete(id);
		BuildDataMetaDao.Instance.Set(id, BuildDataMetaDao.Available.UNAVAILABLE);
		return true;
	}

    /// <summary>
    /// Returns the lowest slot index that is not occupied, or -1 when none is.
    /// </summary>
    protected int FindEmptySlot()
    {
        for(int i = 0; i < slotNum; i++)
        {
            if(!Has(i))
            {
                return i;
            }
        }
        
        return -1;
    }
    
    public bool HasEmptySlot()
    {
        if(FindEmptySlot() != -1)
        {
            return true;
        }
        return false;
    }

    public void GiveInitialCar(CarEntity entity)
    {
        int id = 0;

        // Adds the car only when no car is stored; the out id is not used afterwards.
        if(GetAll().Count == 0)
        {
            Add( entity, out id);
        }
    }

    public void GiveInitialCar(CarTemplate template)
	{
		int id = 0;

		if(GetAll().Count == 0)
		{
            Add(template.ToEntity(), out id);
		}
	}

    public List<string> GetAllDataFileNames()
    {
        List<string> retVal = new List<string>();

        for (int i = 0; i < slotNum; i++)
        {
            if (Has(i))
			{
				// File names are gathered only for occupied slots, from each slot's table storage.
				var inst = BuildDataTableDao.Instance.GetTablePlayerPrefsInstance(i);
				
				retVal.Add(inst.SecureFileName);
	        }                    
        }

        return retVal;
    }
}
