/*
 * Manages one body part's stack of image layers: layers are added from textures, reordered,
 * deleted and cleared, and removed layers go to a pool for reuse instead of being destroyed.
 * layers and layerNames are parallel lists that each operation keeps in step, and layerIndex marks
 * the current layer, -1 meaning none. Pointer-downs from PassClick are hit-tested against the mask
 * sprite's alpha to toggle this part's selection. Each frame every layer's, the template's and the
 * overlays' Follow objects are moved to their targets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
public class Part : MonoBehaviour
{
    public BeFollow bgBeFollow;
    public Layer layerTemplate;
    public BeFollow maskBeFollow;
    public FindCenter findCenter;
    public BeFollow innerLineBeFollow;
    public BeFollow aoBeFollow;
    private List<Layer> layersPool = new List<Layer>();
    /// <summary>
    /// CurrentLayer and CurrentLayerName index with this directly, so they throw while it is -1 or
    /// past the end; CanEdit checks the range.
    /// </summary>
    private int layerIndex = -1;
    public int LayerIndex
    {
        get { return layerIndex; }
        set
        {
            layerIndex = value;
        }
    }

   
    private List<Layer> layers = new List<Layer>();//Layer
    private List<string> layerNames = new List<string>();//layerName
    public List<Layer> Layers => layers;
    public Layer CurrentLayer => layers[layerIndex];
    public List<string> LayerNames => layerNames;

    public string CurrentLayerName => layerNames[layerIndex];

    private bool selected;
    public bool Selected//是否选中部位
    {
        get { return selected; }
        set
        {
            selected = value;
            // Deselecting also turns off dragging and the cursor change on the current layer, but
            // only while layerIndex points at a layer.
            if (selected)
            {
                innerLineBeFollow.gameObject.SetActive(true);
            }
            else
            {
                innerLineBeFollow.gameObject.SetActive(false);
                //只有已激活过的人体部位能被修改
                if (CanEdit)
                {
                    layers[layerIndex].GetComponent<MyDrag>().IsEnabled = false;
                    layers[layerIndex].GetComponent<SetCursor>().enabled = false;
                }
            }
        }
    }
    /// <summary>
    /// Unlike Selected alone, this also toggles the inner line's Follow object, so both halves of
    /// the inner line change together.
    /// </summary>
    public void SetSelectStateImmediately(bool select)
    {
        Selected = select;
        if (select)
        {
            innerLineBeFollow.gameObject.SetActive(true);
            innerLineBeFollow.follow.gameObject.SetActive(true);
        }
        else
        {
            innerLineBeFollow.gameObject.SetActive(false);
            innerLineBeFollow.follow.gameObject.SetActive(false);
        }
    }
    private Color color = Color.white;
    public Color Color
    {
        get { return color; }
        set
        {
            color = value;
            maskBeFollow.GetComponent<Graphic>().color = color;
        }
    }

    void Start()
    {
        layers.Clear();
        layerNames.Clear();
        innerLineBeFollow.gameObject.SetActive(false);
        // Subscribed here and removed in OnDestroy, so a destroyed part stops receiving clicks.
        EventCenter.PassClick += PassClick;
    }
    void Update()
    {
        layers.ForEach(layer=>layer.Follow.FollowTarget());
        layerTemplate.Follow.FollowTarget();
        layersPool.ForEach(layer => layer.Follow.FollowTarget());
        maskBeFollow.follow.FollowTarget();
        innerLineBeFollow.follow.FollowTarget();
        aoBeFollow.follow.FollowTarget();
    }
    private void PassClick(PointerEventData eventData)
    {
        // Every part receives every pass-through click, so inactive parts drop out here.
        if (!gameObject.activeInHierarchy)
            return;

        Vector2 localPosition = Vector2.zero;
        RectTransform rectTransform = maskBeFollow.GetComponent<RectTransform>();
        // The click is mapped into the mask rect, then to texture pixels; the half-size offset
        // moves the rect's centred origin to the texture corner. E.g. a 200-wide rect over a
        // 100-pixel texture with local x = 50 gives 50 / 2 + 50 = 75.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, eventData.position, eventData.pressEventCamera, out localPosition);
        Texture2D tex = maskBeFollow.Image.sprite.texture;
        int x = (int)(localPosition.x / (rectTransform.sizeDelta.x / tex.width) + tex.width / 2);
        int y = (int)(localPosition.y / (rectTransform.sizeDelta.y / tex.height) + tex.height / 2);

        // Only an opaque mask pixel counts as a hit; the part's key is its object name without the
        // part_ prefix.
        if (tex.GetPixel(x, y).a > 0)
        {
            EventCenter.ReverseSelect(transform.name.Replace("part_", ""));
        }
    }
    private void OnDestroy()
    {
        EventCenter.PassClick -= PassClick;
    }
        
    public bool Changed
    {
        get
        {
            if (color != Color.white)
            {
                return true;
            }
            return layers.ToList().Any((layer) => layer.Changed);
        }
    }
    public bool CanEdit
    {
        get
        {
            return layerIndex >= 0 && layerIndex < layers.Count;
        }
    }

    /// <summary>
    /// Returns the part to no current layer, with each layer reset and the colour white;
    /// resetInnerLine false keeps the current selection state.
    /// </summary>
    public void Reset(float width, float height,bool resetInnerLine=true)
    {
        if (resetInnerLine)
        {
            Selected = false;
        }

        layers.ForEach(layer => layer.Reset());


        Color = Color.white;

        layerIndex = -1;
        aoBeFollow.gameObject.SetActive(true);
    }
    public void Clear()
    {
        //清理掉所有图片
        var tex = ResourcesLoader.Instance.LoadTexture2D(Common.Instance.AlphaTex);
        // One alpha sprite is shared by every pooled layer and by the mask, inner line and ao
        // images.
        var alphaSprite = Sprite.Create(tex, new Rect(0.0f, 0.0f, tex.width, tex.height),
                    Vector2.one / 2);

        // Active layers join the pool blanked but still active; layerIndex is left as it is, but
        // with the lists empty CanEdit reads false until AddLayer sets it again.
        layersPool.AddRange(layers);
        layersPool.ForEach(layer =>
        {
            layer.Sprite = alphaSprite;
            layer.Follow.FollowTarget();
        });
        layers.Clear();
        layerNames.Clear();

        maskBeFollow.Image.sprite = alphaSprite;
        innerLineBeFollow.Image.sprite = alphaSprite;
        aoBeFollow.Image.sprite = alphaSprite;
    }
    public void AddLayer(Texture2D tex, string imageRelativePath, string layerName = "")
    {
        Layer layer = null;
        // A pooled layer is reactivated and made the last sibling so it draws above the others.
        if (layersPool.Count > 0)
        {
            layer = layersPool[0];
            layersPool.RemoveAt(0);
            layer.gameObject.SetActive(true);
            layer.transform.SetAsLastSibling();
        }
        else
        {
            // A new layer gets its own copy of the template's Follow, under the same parent,
            // linked back to the layer.
            layer = Instantiate<Layer>(layerTemplate, layerTemplate.transform.parent);
            layer.Init();
            layer.TexPath = Common.Instance.AlphaTex;
            layer.OriTexPath = Common.Instance.AlphaTex;
            Follow follow = Instantiate(layerTemplate.Follow, layerTemplate.Follow.transform.parent);
            layer.Follow = follow;
            follow.beFollow = layer.BeFollow;
        }
        layer.Sprite = Sprite.Create(tex, new Rect(0.0f, 0.0f, tex.width, tex.height),
                                                  Vector2.one / 2);
        layer.Image.SetNativeSize();

        layer.TexPath = imageRelativePath;
        layer.OriAnchoredPosition = layer.AnchoredPosition = findCenter.CenterPosition();
        layers.Add(layer);
        // Unnamed layers get the Layer tip text followed by the new count, e.g. the tip text plus
        // 3 for the third layer; the new layer then becomes current.
        LayerNames.Add(string.IsNullOrWhiteSpace(layerName) ? $"{Language.GetTips("Layer")}" + $"{layers.Count}" : layerName);
        layerIndex = layers.Count - 1;

        aoBeFollow.gameObject.SetActive(true);
    }

    public void DeleteLayer()
    {
        // Requires CanEdit; the layer is reset, hidden and pooled, and both lists drop the same
        // index.
        Layer layer = layers[layerIndex];
        layer.Reset();
        layer.gameObject.SetActive(false);
        layersPool.Add(layer);
        layers.RemoveAt(layerIndex);
        layerNames.RemoveAt(layerIndex);

        // Only deleting the last entry moves the index back: with 3 layers and index 2 it becomes
        // 1; with index 0 it stays 0 and now names the former second layer; deleting the only
        // layer leaves -1.
        if (layerIndex == layers.Count)
        {
            layerIndex--;
        }
    }
    /// <summary>
    /// Requires 1 &lt;= index &lt; layers.Count. Swaps the layer with the one before it in the list,
    /// and takes that layer's place in both sibling orders (pooled layers may lie between them).
    /// </summary>
    public void LayerUp(int index)
    {
        layers[index].transform.SetSiblingIndex(layers[index - 1].transform.GetSiblingIndex());
        layers[index].Follow.transform.SetSiblingIndex(layers[index - 1].Follow.transform.GetSiblingIndex());
        // Captured before the swap so any other current layer is found again by reference; with no
        // current layer it is null and IndexOf gives -1.
        Layer current = LayerIndex != -1 ? layers[LayerIndex] : null;
        Layer target = layers[index - 1];
        layers[index - 1] = layers[index];
        layers[index] = target;

        string layerName = layerNames[index - 1];
        layerNames[index - 1] = layerNames[index];
        layerNames[index] = layerName;
        // The index follows the layer it pointed at: current 3 with LayerUp(3) becomes 2, and
        // current 2 becomes 3.
        if (layerIndex == index)
        {
            LayerIndex = index - 1;
        }
        else if (layerIndex == index - 1)
        {
            LayerIndex = index;
        }
        else
        {
            LayerIndex = layers.IndexOf(current);
        }
    }

    /// <summary>
    /// Mirror of LayerUp: requires 0 &lt;= index &lt; layers.Count - 1 and swaps the layer with the
    /// next one in the list and in both sibling orders.
    /// </summary>
    public void LayerDown(int index)
    {
        layers[index].transform.SetSiblingIndex(layers[index + 1].transform.GetSiblingIndex());
        layers[index].Follow.transform.SetSiblingIndex(layers[index + 1].Follow.transform.GetSiblingIndex());

        Layer current = LayerIndex != -1 ? layers[LayerIndex] : null;
        Layer target = layers[index + 1];
        layers[index + 1] = layers[index];
        layers[index] = target;

        string layerName = layerNames[index + 1];
        layerNames[index + 1] = layerNames[index];
        layerNames[index] = layerName;

        if (layerIndex == index)
        {
            LayerIndex = index + 1;
        }
        else if (layerIndex == index + 1)
        {
            LayerIndex = index;
        }
        else
        {
            LayerIndex = layers.IndexOf(current);
        }
    }
}
