/*
 * Shows a list of layer rows next to a background row, reusing row objects between Init calls.
 * Init fills the itemCaches pool in order from the names and textures, cloning the template when
 * the pool runs short, and hides the rows left over; the template row is the background and is
 * reported as index -1. The On* methods turn a row event into that row's position in itemCaches
 * and pass it to the matching Action. Moving a row swaps it with its neighbour in both the pool
 * and the sibling order, so the two stay in step, and lastSelectItem tracks the one highlighted
 * row.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class LayerList : MonoBehaviour
{
    /// <summary>
    /// Background row: Init shows and selects it, and each new pooled row is cloned from it under
    /// the same parent.
    /// </summary>
    public LayerItem template;
    public RectTransform normalRectTransform;
    public RectTransform colorRectTransform;

    private RectTransform rectTransform;
    private string part;
    private string clothes;
    private List<LayerItem> itemCaches = new List<LayerItem>();
    // The rows in use; hidden rows stay pooled in itemCaches after it.
    private int count;

    public Action<int> LayerSelected;
    public Action<int, string> ChangeLayerName;
    public Action<int> LayerUp;
    public Action<int> LayerDown;
    private LayerItem lastSelectItem;

    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        NormalSize();
    }

    /// <summary>
    /// Copies size and anchored position from normalRectTransform; ColorSize does the same from
    /// colorRectTransform, so the panel switches between two laid-out placements.
    /// </summary>
    public void NormalSize()
    {
        rectTransform.sizeDelta = normalRectTransform.sizeDelta;
        rectTransform.anchoredPosition = normalRectTransform.anchoredPosition;
    }

    public void ColorSize()
    {
        rectTransform.sizeDelta = colorRectTransform.sizeDelta;
        rectTransform.anchoredPosition = colorRectTransform.anchoredPosition;
    }

    /// <summary>
    /// layerTexture2ds needs at least as many entries as layerNames, since both are read at i. An
    /// empty name list leaves only the selected background row showing.
    /// </summary>
    public void Init(string part, string clothes, List<string> layerNames, List<Texture2D> layerTexture2ds)
    {
        this.part = part;
        this.clothes = clothes;
        count = layerNames.Count;
        template.gameObject.SetActive(true);
        template.BackGround = true;
        template.Select();
        lastSelectItem = template;

        int index = 0;

        for (int i = 0; i < layerNames.Count; i++)
        {
            LayerItem tempItem = null;

            if (i < itemCaches.Count)
            {
                tempItem = itemCaches[i];
            }
            else
            {
                tempItem = Instantiate(template, template.transform.parent);
                itemCaches.Add(tempItem);
            }

            tempItem.UnSelect();
            tempItem.gameObject.SetActive(true);
            tempItem.Init(layerNames[i], layerTexture2ds[i]);
            tempItem.BackGround = false;
            tempItem.IsFirst = i == 0;
            tempItem.IsLast = i == layerNames.Count - 1;

            index++;
        }

        // index equals layerNames.Count here, so this hides every pooled row beyond the current
        // layers.
        for (; index < itemCaches.Count; index++)
        {
            itemCaches[index].gameObject.SetActive(false);
        }
    }

    public void OnLayerNameChanged(LayerItem item)
    {
        ChangeLayerName(itemCaches.IndexOf(item), item.layerName.text);
    }

    public void HideAllItem()
    {
        template.UnSelect();
        template.gameObject.SetActive(false);

        itemCaches.ForEach(item =>
        {
            item.UnSelect();
            item.gameObject.SetActive(false);
        });
    }

    /// <summary>
    /// index is a position in itemCaches, or -1 for the background; any other value has to be below
    /// the pool size.
    /// </summary>
    public void SelectLayer(int index)
    {
        // Unselects the previous item even when index is -1, which selects the template.
        lastSelectItem?.UnSelect();

        if (index == -1)
        {
            lastSelectItem = template;
            template.Select();
            return;
        }

        if (lastSelectItem != itemCaches[index])
        {
            lastSelectItem = itemCaches[index];
        }

        itemCaches[index].Select();
    }

    /// <summary>
    /// The background row maps to -1. LayerSelected fires even when the row was already selected.
    /// </summary>
    public void OnLayerSelected(LayerItem layerItem)
    {
        int index = -1;

        if (!layerItem.BackGround)
        {
            index = itemCaches.IndexOf(layerItem);
        }

        if (lastSelectItem != layerItem)
        {
            lastSelectItem?.UnSelect();
            lastSelectItem = layerItem;
            lastSelectItem?.Select();
        }

        LayerSelected(index);
    }

    public void OnLayerUp(LayerItem item)
    {
        // The item must not be the first row, or index - 1 is -1. LayerUp receives the position
        // the row had before the move.
        int siblingIndex = item.transform.GetSiblingIndex();
        item.transform.SetSiblingIndex(siblingIndex - 1);
        int index = itemCaches.IndexOf(item);
        LayerItem tempItem = itemCaches[index - 1];
        itemCaches[index - 1] = itemCaches[index];
        itemCaches[index] = tempItem;
        // Example: moving index 1 up puts the item at 0, so it becomes first; the one swapped down
        // to 1 is last only if there are 2 layers.
        item.IsFirst = index - 1 == 0;
        item.IsLast = false;
        itemCaches[index].IsFirst = false;
        itemCaches[index].IsLast = index == count - 1;

        LayerUp(index);
    }

    public void OnLayerDown(LayerItem item)
    {
        // The item must not be the last layer row. Example with count 3: moving index 1 down puts
        // it at 2, so it becomes last, and the row swapped up to 1 is neither first nor last.
        int siblingIndex = item.transform.GetSiblingIndex();
        item.transform.SetSiblingIndex(siblingIndex + 1);
        int index = itemCaches.IndexOf(item);
        LayerItem tempItem = itemCaches[index + 1];
        itemCaches[index + 1] = itemCaches[index];
        itemCaches[index] = tempItem;
        item.IsFirst = false;
        item.IsLast = index + 1 == count - 1;
        itemCaches[index].IsFirst = index == 0;
        itemCaches[index].IsLast = false;

        LayerDown(index);
    }
}
