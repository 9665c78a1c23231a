using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Loads the car being built and saves it: its design into its slot, with the cart paid and the
/// stock kept. Kept across the try-run.
/// </summary>
public class _GameSaveLoad : MonoSingleton<_GameSaveLoad>
{
    private const string artifactName = "Artifact";
    private const string newCarName = "New Car";

    public bool isNew;

    public CarEntity carEntity;

    public void Reset()
    {
        isNew = false;
        carEntity = null;
    }

    public void LoadBinary()
    {
        carEntity.items = BlockStore.DeserializeWithDecomporessionFromByteArray(carEntity.data);
    }

    public List<Transform> MakeObject(Transform parent)
    {
        return BlockStore.MakeObject(carEntity.items, parent, BlockSet.Instance);
    }

    /// <summary>
    /// Writes the blocks of the Artifact as the car's design, into a new slot for a new car.
    /// </summary>
    public void SaveBinary()
    {
        GameObject artifact = GameObject.Find(artifactName);
        if (carEntity == null)
        {
            carEntity = new CarEntity();
            carEntity.name = newCarName;
        }
        carEntity.items = BlockStore.Serialize(artifact.transform);
        carEntity.data = BlockStore.SerializeWithCompressionToByteArray(carEntity.items);

        if (isNew)
        {
            int id;
            if (BuildDataDataManager.Instance.Add(carEntity, out id))
            {
                carEntity.id = id;
                isNew = false;
            }
        }
        else
        {
            BuildDataDataManager.Instance.Set(carEntity);
        }

        InventoryCartDataManager.Instance.PayExpenses();
        InventoryItemStockDataManager.Instance.Flush();
    }
}
