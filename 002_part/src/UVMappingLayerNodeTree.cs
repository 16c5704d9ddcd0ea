/*
 * Builds and restores an editor scene of UV parts: one UI object and one render-texture object per
 * model part, plus a render texture that a camera draws into. Init sizes the canvas and replaces
 * the shared render texture in Common.Instance. GenerateOriginalNodeTree then fills the tree,
 * reusing cached part pairs by index and loading sprites through a name-keyed cache. Apply
 * restores each part's colour, AO visibility and layers from an XDocument shaped like the one
 * GenerateXml writes. ClearNodeTree and Reset put the cached parts back to a starting state, and
 * OnDestroy destroys the cached sprites and part objects.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UVMappingLayerNodeTree : MonoBehaviour
{
    /// <summary>
    /// Init sets the CanvasScaler on this canvas to the render texture's size, so UI layout units
    /// match texture pixels.
    /// </summary>
    public Canvas rt_canvas;
    public Camera rt_camera;

    public Canvas ui_canvas;
    /// <summary>
    /// GenerateOriginalNodeTree moves each part's RT object under this root and each part's UI
    /// object under uiEditorRoot.
    /// </summary>
    public Transform rtEditorRoot;
    public Transform uiEditorRoot;

    public Material innerLineM;

    [HideInInspector]
    public string part;
    [HideInInspector]
    public string clothes;

    /// <summary>
    /// Size used by the Reset calls and by Init. It stays 1024 x 1024 until Init runs.
    /// </summary>
    private int width = 1024;
    private int height = 1024;

    private GameObject onePartGroup;

    /// <summary>
    /// Pairs of (UI object holding the Part, RT object), one per model part in modelParts order.
    /// They are reused by index across calls instead of being rebuilt.
    /// </summary>
    private List<(GameObject, GameObject)> partCaches = new List<(GameObject, GameObject)>();

    /// <summary>
    /// Keyed by texture name. Owned by this component, which destroys every cached sprite in
    /// OnDestroy.
    /// </summary>
    private Dictionary<string, Sprite> spriteCache = new Dictionary<string, Sprite>();

    /// <summary>
    /// Call before generating the tree, because the camera only renders into the texture created
    /// here.
    /// </summary>
    public void Init(int _width, int _height, string part, string clothes)
    {
        width = _width;
        height = _height;

        this.part = part;
        this.clothes = clothes;
        
        rt_canvas.GetComponent<CanvasScaler>().referenceResolution = new Vector2(width, height);

        // Each Init releases the shared render texture and replaces it, and the camera is pointed at
        // the new one.
        if (Common.Instance.rtTex != null)
            Common.Instance.rtTex.Release();
        Common.Instance.rtTex = new RenderTexture(width, height, 24, RenderTextureFormat.ARGB32)
        {
            name = "_MainTex"
        };

        rt_camera.targetTexture = Common.Instance.rtTex;
    }

    /// <summary>
    /// Cached pairs are reset, cleared and deactivated but kept in partCaches, so the next
    /// GenerateOriginalNodeTree can reactivate them instead of instantiating new ones.
    /// </summary>
    public void ClearNodeTree()
    {
        var length = partCaches.Count;
        for (var i = 0; i < length; i++)
        {
            var item = partCaches[i];
            var p = item.Item1.GetComponent<Part>();
            p.Reset(width, height, true);
            p.Clear();
            item.Item1.SetActive(false);
            item.Item2.SetActive(false);
        }
    }

    /// <summary>
    /// The width and height parameters shadow the fields, so they only size the attached images and
    /// the UI root scale, while the Reset calls still use the Init size.
    /// </summary>
    async public Task GenerateOriginalNodeTree(string[] modelParts, string[] textures, Texture ori, int width, int height)
    {
        // Scales the UI root back to a 1024-unit view. For example, width 2048 gives a scale of
        // 1024 / 2048 = 0.5.
        uiEditorRoot.localScale = (Vector2.one) * (1024f / width);

        // All parts share this AO sprite key, so after the first part it comes from spriteCache
        // unless that load returned null.
        string aoPath = clothes + "_AO";

        if (onePartGroup == null)
        {
            onePartGroup = Resources.Load<GameObject>("OnePartGroup");
        }

        List<GameObject> templetes = new List<GameObject>();

        var partCacheCount = partCaches.Count;
        int i = 0;
        for (i = 0; i < modelParts.Length; i++)
        {
            var modelPart = modelParts[i];
            string partName = "part_" + modelPart;
            
            Part part;
            Transform rt;

            // Index i reuses the i-th cached pair when one exists. Otherwise a new group is
            // instantiated and its UI and RT children are cached.
            if (i < partCacheCount)
            {
                partCaches[i].Item1.SetActive(true);
                partCaches[i].Item2.SetActive(true);

                part = partCaches[i].Item1.GetComponent<Part>();
                rt = partCaches[i].Item2.transform;
            }
            else
            {
                // Only the instantiated group root is tracked in templetes. Its children are
                // reparented below and kept.
                var og = Object.Instantiate(onePartGroup);
                templetes.Add(og);

                part = og.transform.Find("UI").GetComponent<Part>();
                rt = og.transform.Find("RT");

                partCaches.Add((part.gameObject, rt.gameObject));
            }
            
            // 绑定mask
            await AttachTextureOrSprite(part.maskBeFollow.GetComponent<RectTransform>(), textures[i], width, height);

            // 绑定layerTemplate
            await AttachTextureOrSprite(part.layerTemplate.GetComponent<RectTransform>(), Common.Instance.AlphaTex, width, height);

            // 绑定InnerLine
            await AttachTextureOrSprite(part.innerLineBeFollow.GetComponent<RectTransform>(), textures[i], width, height);

            // 绑定AO
            await AttachTextureOrSprite(part.aoBeFollow.GetComponent<RectTransform>(), aoPath, width, height);

            // SetParent with worldPositionStays false keeps the prefab's local layout under the
            // editor roots.
            part.transform.SetParent(uiEditorRoot, false);
            part.transform.name = partName;

            rt.SetParent(rtEditorRoot, false);
            rt.transform.name = partName;

            // The template layer starts on the AlphaTex path for both its current and its original
            // texture, and its SetCursor is disabled.
            part.layerTemplate.TexPath = Common.Instance.AlphaTex;
            part.layerTemplate.OriTexPath = Common.Instance.AlphaTex;
            part.layerTemplate.GetComponent<SetCursor>().enabled = false;
        }

        // Each part awaits its four attachments in sequence before the next part starts, and this
        // yield happens once after all parts are done.
        await Task.Yield();

        // i now equals modelParts.Length. Cached pairs beyond it, left from an earlier, longer
        // call, are hidden. For example, with 5 cached pairs and 3 model parts, pairs 3 and 4 are
        // hidden.
        for (; i < partCacheCount; i++)
        {
            partCaches[i].Item1.SetActive(false);
            partCaches[i].Item2.SetActive(false);
        }

        // By this point the UI and RT children have left these instances for the editor roots, so
        // destroying the emptied instances leaves the parts in place.
        var tempCount = templetes.Count;
        for (int j = 0; j < tempCount; j++)
        {
            Object.Destroy(templetes[j]);
        }
        templetes.Clear();
    }

    /// <summary>
    /// Every cached part is reset, active or not, with the Init size.
    /// </summary>
    public void Reset()
    {
        partCaches.ForEach(vt => vt.Item1.GetComponent<Part>().Reset(width, height, true));
    }

    public void ResetPartXToOriginal(string partName)
    {
        // 将partX置为原始状态
        uiEditorRoot.Find("part_" + partName).GetComponent<Part>().Reset(width, height, false);
    }

    /// <summary>
    /// Each active Part under uiEditorRoot is matched to a child of Root by its transform name.
    /// Parts with no matching element keep their current state apart from LayerIndex.
    /// </summary>
    async public Task Apply(XDocument doc)
    {
        var parts = uiEditorRoot.GetComponentsInChildren<Part>();

        var rootElement = doc.Element("Root");
        // The local names of every child of Root, including Version, Part and Clothes, are used
        // only as a membership test.
        var names = rootElement.Elements().ToList().Select(x => x.Name.LocalName).ToList();

        foreach (var part in parts)
        {
            // Set on every part before the name check, so unmatched parts also get -1.
            part.LayerIndex = -1;

            var name = part.transform.name;

            if (!names.Contains(name))
            {
                continue;
            }

            var partElement = rootElement.Element(name);

            // 颜色

            var color = partElement.Element("Color");
            // Invariant culture matches the culture-independent numbers that XElement writes in
            // GenerateXml, so a decimal point parses the same under any locale.
            float r = float.Parse(color.Element("r").Value, CultureInfo.InvariantCulture);
            float g = float.Parse(color.Element("g").Value, CultureInfo.InvariantCulture);
            float b = float.Parse(color.Element("b").Value, CultureInfo.InvariantCulture);
            float a = float.Parse(color.Element("a").Value, CultureInfo.InvariantCulture);

            part.Color = new Color(r, g, b, a);

            var aoElement = partElement.Element("AO");
            if (aoElement != null)
            {
                // GenerateXml writes 1 or 0 here. Any other integer hides AO, and a missing AO
                // element leaves visibility unchanged.
                part.aoBeFollow.gameObject.SetActive(int.Parse(aoElement.Value) == 1);
            }

            // The presence of a Layers element selects the multi-layer reader. Without it, the
            // part's own elements are read as a single layer.
            var layersElement = partElement.Element("Layers");
            if (layersElement != null)
            {
                Apply320(part, layersElement);
            }
            else
            {
                ApplyBefore320(part, partElement);
            }
        }
    }

    /// <summary>
    /// Saved layers map onto part.Layers by position. Layers beyond the saved count are hidden, not
    /// removed, so they can be reused by a later Apply.
    /// </summary>
    private void Apply320(Part part, XElement layersElement)
    {
        var layers = layersElement.Elements().ToList();
        int i = 0;
        for (; i < layers.Count; i++)
        {
            var layerElement = layers[i];

            // 纹理

            var img = layerElement.Element("image").Value;
            var tex = LoaderManager.LoadTexture2DFromPersistentDataPath(img);
            // If the file cannot be loaded from persistent data, the AlphaTex resource is used,
            // but TexPath still records the saved image path.
            if (tex == null)
            {
                tex = ResourcesLoader.Instance.Load<Texture2D>(Common.Instance.AlphaTex);
            }

            var lName = layerElement.Element("name").Value;

            Layer layer = null;

            // Existing layers are overwritten by position (shown again and renamed), and new ones
            // are appended only when the saved list is longer. Each new layer is Init-ed right
            // after AddLayer.
            if(i < part.Layers.Count)
            {
                layer = part.Layers[i];
                layer.gameObject.SetActive(true);
                part.LayerNames[i] = lName;
            }
            else
            {
                // AddLayer appends, so the new layer is the last entry. It is Init-ed before any
                // of its properties are set.
                part.AddLayer(tex, img, lName);
                layer = part.Layers[part.Layers.Count - 1];
                layer.Init();
            }

            // anchoredPosition

            var ax = layerElement.Element("anchoredPosition");
            float x = float.Parse(ax.Element("x").Value, CultureInfo.InvariantCulture);
            float y = float.Parse(ax.Element("y").Value, CultureInfo.InvariantCulture);
            layer.AnchoredPosition = new Vector2(x, y);

            // sizeDelta

            var sd = layerElement.Element("sizeDelta");
            x = float.Parse(sd.Element("x").Value, CultureInfo.InvariantCulture);
            y = float.Parse(sd.Element("y").Value, CultureInfo.InvariantCulture);
            layer.SizeDelta = new Vector2(x, y);

            // rotation

            var ro = layerElement.Element("rotation");
            x = float.Parse(ro.Element("x").Value, CultureInfo.InvariantCulture);
            y = float.Parse(ro.Element("y").Value, CultureInfo.InvariantCulture);
            var z = float.Parse(ro.Element("z").Value, CultureInfo.InvariantCulture);
            layer.EulerAngle = new Vector3(x, y, z);

            // scale

            var sc = layerElement.Element("localScale");
            x = float.Parse(sc.Element("x").Value, CultureInfo.InvariantCulture);
            y = float.Parse(sc.Element("y").Value, CultureInfo.InvariantCulture);
            z = float.Parse(sc.Element("z").Value, CultureInfo.InvariantCulture);
            layer.Scale = new Vector3(x, y, z);

            // color

            var color = layerElement.Element("color");
            float r = float.Parse(color.Element("r").Value, CultureInfo.InvariantCulture);
            float g = float.Parse(color.Element("g").Value, CultureInfo.InvariantCulture);
            float b = float.Parse(color.Element("b").Value, CultureInfo.InvariantCulture);
            float a = float.Parse(color.Element("a").Value, CultureInfo.InvariantCulture);
            layer.Color = new Color(r, g, b, a);

            layer.TexPath = img;

            // The sprite covers the whole texture with its pivot at the centre (0.5, 0.5).
            layer.Sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.one / 2);
        }

        // i equals the saved layer count here. For example, 2 saved layers over 4 existing ones
        // hide layers 2 and 3.
        for (; i < part.Layers.Count; i++)
        {
            part.Layers[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Reads at most one layer, from elements directly on the part. No colour is read and no layer
    /// name is set, so a reused layer keeps its name.
    /// </summary>
    private void ApplyBefore320(Part part, XElement partElement)
    {
        int i = 0;

        var img = partElement.Element("Image").Value;
        // When the saved image is the AlphaTex placeholder, no layer is filled, i stays 0, and the
        // loop at the end hides every layer.
        if (img != Common.Instance.AlphaTex)
        {
            // 纹理

            var tex = LoaderManager.LoadTexture2DFromPersistentDataPath(img);
            if (tex == null)
            {
                tex = ResourcesLoader.Instance.Load<Texture2D>(Common.Instance.AlphaTex);
            }

            Layer layer = null;

            if (i < part.Layers.Count)
            {
                layer = part.Layers[i];
                layer.gameObject.SetActive(true);
            }
            else
            {
                part.AddLayer(tex, img, "");
                layer = part.Layers[part.Layers.Count - 1];
                layer.Init();
            }

            // After one layer is filled, i is 1, so the final loop hides every layer after the
            // first.
            i++;

            // anchoredPosition

            var ax = partElement.Element("anchoredPosition3D");
            float x = float.Parse(ax.Element("x").Value, CultureInfo.InvariantCulture);
            float y = float.Parse(ax.Element("y").Value, CultureInfo.InvariantCulture);
            float z = float.Parse(ax.Element("z").Value, CultureInfo.InvariantCulture);
            // The position is read from anchoredPosition3D, with x, y and z, unlike the two-value
            // anchoredPosition that Apply320 reads.
            layer.AnchoredPosition = new Vector3(x, y, z);

            // sizeDelta

            var sd = partElement.Element("sizeDelta");
            x = float.Parse(sd.Element("x").Value, CultureInfo.InvariantCulture);
            y = float.Parse(sd.Element("y").Value, CultureInfo.InvariantCulture);
            layer.SizeDelta = new Vector2(x, y);

            // rotation

            var ro = partElement.Element("rotation");
            x = float.Parse(ro.Element("x").Value, CultureInfo.InvariantCulture);
            y = float.Parse(ro.Element("y").Value, CultureInfo.InvariantCulture);
            z = float.Parse(ro.Element("z").Value, CultureInfo.InvariantCulture);
            layer.EulerAngle = new Vector3(x, y, z);

            // scale

            var sc = partElement.Element("localScale");
            x = float.Parse(sc.Element("x").Value, CultureInfo.InvariantCulture);
            y = float.Parse(sc.Element("y").Value, CultureInfo.InvariantCulture);
            z = float.Parse(sc.Element("z").Value, CultureInfo.InvariantCulture);
            layer.Scale = new Vector3(x, y, z);

            layer.TexPath = img;

            layer.Sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.one / 2);
        }

        for (; i < part.Layers.Count; i++)
            part.Layers[i].gameObject.SetActive(false);
    }

    public void AO(bool show)
    {
        // Only the active parts currently under uiEditorRoot are affected, because
        // GetComponentsInChildren is called without includeInactive.
        uiEditorRoot.GetComponentsInChildren<Part>().ToList().ForEach(part =>
        {
            part.aoBeFollow.gameObject.SetActive(show);
        });
    }

    /// <summary>
    /// Adds a new Root to doc, so doc must not already have a root element. Only active parts are
    /// written, because GetComponentsInChildren is called without includeInactive.
    /// </summary>
    public void GenerateXml(XDocument doc)
    {
        var parts = uiEditorRoot.GetComponentsInChildren<Part>();

        doc.Add(new XElement("Root"));
        doc.Element("Root").Add(new XElement("Version", Application.version));
        doc.Element("Root").Add(new XElement("Part", this.part));
        doc.Element("Root").Add(new XElement("Clothes", this.clothes));

        foreach (var part in parts)
        {
            // The element is named after the part's transform name, such as part_ plus the model
            // part, and Apply looks it up by that name.
            XElement element = new XElement(part.transform.name,
                new XElement("Color",
                    new XElement("r", part.Color.r),
                    new XElement("g", part.Color.g),
                    new XElement("b", part.Color.b),
                    new XElement("a", part.Color.a)),
                new XElement("AO", part.aoBeFollow.gameObject.activeInHierarchy ? 1 : 0)
            );

            XElement layers = new XElement("Layers");

            // Every entry in part.Layers is written, whether active or not. LayerNames is indexed
            // in step with Layers, so it must be at least as long.
            for (int i = 0; i < part.Layers.Count; i++)
            {
                var item = part.Layers[i];
                XElement layer = new XElement("Layer",
                    new XElement("name", part.LayerNames[i]),
                    new XElement("anchoredPosition",
                        new XElement("x", item.AnchoredPosition.x),
                        new XElement("y", item.AnchoredPosition.y)),
                    new XElement("sizeDelta",
                        new XElement("x", item.SizeDelta.x),
                        new XElement("y", item.SizeDelta.y)),
                    new XElement("rotation",
                        new XElement("x", item.EulerAngle.x),
                        new XElement("y", item.EulerAngle.y),
                        new XElement("z", item.EulerAngle.z)),
                    new XElement("localScale",
                        new XElement("x", item.Scale.x),
                        new XElement("y", item.Scale.y),
                        new XElement("z", item.Scale.z)),
                    new XElement("image", item.TexPath),
                    new XElement("color",
                        new XElement("r", item.Color.r),
                        new XElement("g", item.Color.g),
                        new XElement("b", item.Color.b),
                        new XElement("a", item.Color.a))
                );

                layers.Add(layer);
            }

            element.Add(layers);
            doc.Element("Root").Add(element);
        }
    }

    /// <summary>
    /// Adds a new component of type T to the transform's GameObject and returns it.
    /// </summary>
    private T Attach<T>(Transform tr) where T : Component
    {
        return tr.gameObject.AddComponent<T>();
    }

    private Transform CreateTransform(Transform parent, string name = "Transform")
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);

        return go.transform;
    }

    /// <summary>
    /// Adding a RectTransform to a plain GameObject replaces its Transform, so the returned
    /// RectTransform is the object's transform.
    /// </summary>
    private RectTransform CreateRectTransform(Transform parent, string name = "Transform")
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);

        return go.AddComponent<RectTransform>();
    }

    /// <summary>
    /// The RectTransform is added before parenting, so SetParent with false keeps the new
    /// sizeDelta-free local layout, and the size is then set in pixels.
    /// </summary>
    private RectTransform CreateRectTransform(Transform parent, int width, int height, string name = "Transform")
    {
        GameObject go = new GameObject(name);

        RectTransform rt = go.AddComponent<RectTransform>();

        go.transform.SetParent(parent, false);
        rt.sizeDelta = new Vector2(width, height);

        return rt;
    }

    /// <summary>
    /// AddComponent&lt;RawImage&gt; also brings a RectTransform, so the cast below yields a
    /// non-null RectTransform.
    /// </summary>
    private RawImage CreateRawImage(Transform parent, int width, int height, string name = "RawImage")
    {
        GameObject go = new GameObject(name);

        RawImage image = go.AddComponent<RawImage>();

        go.transform.SetParent(parent, false);
        (go.transform as RectTransform).sizeDelta = new Vector2(width, height);

        return image;
    }

    /// <summary>
    /// The object sits at the scene root while the sprite loads and is parented only after the
    /// await finishes.
    /// </summary>
    async private Task<Image> CreateImage(Transform parent, string spPath, int width, int height, string name = "Image")
    {
        GameObject go = new GameObject(name);

        Image image = go.AddComponent<Image>();

        image.sprite = await LoaderManager.Instance.LoadSprite(spPath);
        image.raycastTarget = false;

        go.transform.SetParent(parent, false);
        (go.transform as RectTransform).sizeDelta = new Vector2(width, height);

        return image;
    }

    /// <summary>
    /// showMaskGraphic keeps the mask texture visible while it clips its children.
    /// </summary>
    async private Task<Mask> CreateMask(Transform parent, string texPath, int width, int height, string name = "Mask")
    {
        RectTransform rt = CreateRectTransform(parent, width, height, name);
        GameObject go = rt.gameObject;

        RawImage image = go.AddComponent<RawImage>();
        image.texture = await LoaderManager.Instance.LoadTexture2D(texPath);
        image.raycastTarget = false;

        Mask mask = go.AddComponent<Mask>();
        mask.showMaskGraphic = true;

        go.transform.SetParent(parent, false);
        (go.transform as RectTransform).sizeDelta = new Vector2(width, height);

        return mask;
    }

    /// <summary>
    /// Only an existing Image gets a sprite, and nothing is loaded when there is none. The
    /// rectTransform's size is set either way.
    /// </summary>
    async private Task AttachTextureOrSprite(RectTransform rectTransform, string textureName, int width, int height)
    {
        var image = rectTransform.GetComponent<Image>();

        if (image != null)
        {
            Sprite sprite = null;

            // A cached sprite is reused only when it is non-null. Otherwise it is loaded again and
            // stored under the same key.
            if (spriteCache.ContainsKey(textureName) && spriteCache[textureName] != null)
                sprite = spriteCache[textureName];
            else
            {
                sprite = await LoaderManager.Instance.LoadSprite(textureName);
                spriteCache[textureName] = sprite;
            }

            // Unity's overloaded bool check also treats a destroyed Image as false, so an Image
            // destroyed during the await is skipped.
            if (image)
            {
                image.sprite = sprite;
                image.raycastTarget = false;
            }
        }

        // The same Unity check skips a RectTransform destroyed while the load was awaited.
        if (rectTransform)
        {
            rectTransform.sizeDelta = new Vector2(width, height);
        }
    }

    /// <summary>
    /// Cached sprites are destroyed before the part objects, and spriteCache is set to null, so
    /// nothing may call AttachTextureOrSprite after this runs.
    /// </summary>
    void OnDestroy()
    {
        foreach (var item in spriteCache)
        {
            Destroy(item.Value);
        }
        spriteCache.Clear();
        spriteCache = null;

        // Both objects of every cached pair are destroyed, including inactive ones.
        partCaches.ForEach(pair =>
        {
            Destroy(pair.Item1);
            Destroy(pair.Item2);
        });

        partCaches.Clear();
    }
}
