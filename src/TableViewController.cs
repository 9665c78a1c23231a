using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A scrolling list: one cell (a copy of cellBase) a row of tableData, stacked from the top of
/// the ScrollRect's content, each row as tall as CellHeightAtIndex says.
/// </summary>
[RequireComponent(typeof(ScrollRect))]
public class TableViewController<T> : ViewController
{
    protected List<T> tableData = new List<T>();

    public GameObject cellBase;

    private ScrollRect cachedScrollRect;

    public List<T> TableData
    {
        get { return tableData; }
    }

    public ScrollRect CachedScrollRect
    {
        get
        {
            if (cachedScrollRect == null)
            {
                cachedScrollRect = GetComponent<ScrollRect>();
            }
            return cachedScrollRect;
        }
    }

    protected virtual float CellHeightAtIndex(int index)
    {
        return 0.0f;
    }

    protected virtual void Awake()
    {
    }

    protected virtual void Start()
    {
    }

    /// <summary>
    /// Rebuilds the rows from tableData.
    /// </summary>
    public void UpdateContents()
    {
        RectTransform content = CachedScrollRect.content;
        foreach (Transform child in content)
        {
            Destroy(child.gameObject);
        }

        float top = 0.0f;
        for (int i = 0; i < tableData.Count; i++)
        {
            GameObject cellObject = Instantiate(cellBase) as GameObject;
            cellObject.SetActive(true);
            cellObject.transform.SetParent(content, false);
            TableViewCell<T> cell = cellObject.GetComponent<TableViewCell<T>>();
            cell.DataIndex = i;
            cell.Height = CellHeightAtIndex(i);
            cell.Top = new Vector2(0.0f, -top);
            cell.UpdateContent(tableData[i]);
            top += cell.Height;
        }

        Vector2 size = content.sizeDelta;
        size.y = top;
        content.sizeDelta = size;
    }
}
