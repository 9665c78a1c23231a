using UnityEngine;

/// <summary>
/// Generic cell class to be used to fill the data list in the TableView.
/// Holds an index to the list, that will access the backing object on Update.
/// </summary>
public class TableViewCell<T> : ViewController 
{
    public TableViewCell(){}

    /// <summary>
    /// This method is called after the data at the current index is updated.
    /// Called after the first create also.
    /// </summary>
    /// <param name="itemData">Source data for this index.</param>
    public virtual void UpdateContent(T itemData)
    {
    }

    /// <summary>
    /// Gets or sets the index of the item this cell is currently representing.
    /// </summary>
    /// <value>The data index.</value>
    public int DataIndex { get;set; }

    /// <summary>
    /// Returns or sets the cached height of this cell. Determined in the inspector of a prefab.
    /// </summary>
    /// <value>The height.</value>
    public float Height
    {
        // sizeDelta.y equals the rect height only when the top and bottom anchors coincide.
        get { return CachedRectTransform.sizeDelta.y; }
        set
        {
            var size = CachedRectTransform.sizeDelta;
            size.y = value;
			CachedRectTransform.sizeDelta = size;
        }
    }

    /// <summary>
    /// Returns or sets the top position of this cell's RectTransform.
    /// </summary>
    /// <value>The top.</value>
    public Vector2 Top
    {
        get
        {
            // Local corners run bottom-left, top-left, top-right, bottom-right relative to the
            // pivot, so [1] is the top edge. Example: height 100, pivot y 0.5, anchored y -200
            // gives a top of -150.
            Vector3[] corners = new Vector3[4];
            this.CachedRectTransform.GetLocalCorners(corners);
            return CachedRectTransform.anchoredPosition + new Vector2(0, corners[1].y);
        }
        set
        {
            var corners = new Vector3[4];
            CachedRectTransform.GetLocalCorners(corners);
            // Inverse of the getter; x passes through unchanged.
            CachedRectTransform.anchoredPosition = value - new Vector2(0, corners[1].y);
        }
    }

    /// <summary>
    /// Returns or sets the bottom position of this cell's RectTransform.
    /// </summary>
    /// <value>The bottom.</value>
    public Vector2 Bottom
    {
        get
        {
            var corners = new Vector3[4];
            CachedRectTransform.GetLocalCorners(corners);
            // Corner [3] is the bottom edge. With height 100 and pivot y 0.5 it lies at -50.
            return CachedRectTransform.anchoredPosition + new Vector2(0, corners[3].y);
        }
        set
        {
            var corners = new Vector3[4];
			this.CachedRectTransform.GetLocalCorners(corners);
			CachedRectTransform.anchoredPosition = value - new Vector2(0, corners[3].y);
        }
    }

}
