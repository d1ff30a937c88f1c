/*
 * A single hero component that dresses a character in shop items by switching named skinned meshes
 * on or off and swapping their materials. Awake registers the first hero as the shared instance,
 * and DestroyInstance removes it. SetCurrent finds an item, either given directly or looked up by
 * ID and section in ShopDataManager, shows it, and records it in one of four slots by clothes
 * type. ShowClothes and the HideClothes methods change only what is visible and leave the slots
 * alone. Subclasses supply the shop section and the hero name.
 */
using UnityEngine;
using System.Collections.Generic;
using Room;

public abstract class HeroBase : MonoBehaviour
{

    /// <summary>
    /// Set by the first hero's Awake and cleared by DestroyInstance, which lets a later hero
    /// register again.
    /// </summary>
    protected static HeroBase _instance;
    public static HeroBase Instance
    {
        get { return _instance; }
    }

    [SerializeField]
    protected List<SkinnedMeshRenderer> _listClothesMeshes; //костюм героя
    [SerializeField]
    protected List<Material> _listClothesMaterials; //спиоск доступных материалов героя

    public ShopItem currentHat { get; protected set; }
    public ShopItem currentGlasses { get; protected set; }
    public ShopItem currentMouth { get; protected set; }
    public ShopItem currentClothes { get; protected set; }

    protected Animator _animator;

    void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
        }
        else if (_instance != this)
        {
            Destroy(this.gameObject);
        }
    }

    void Start()
    {
        // Assigned in Start, so it stays null during Awake and in anything that runs before Start.
        _animator = GetComponent<Animator>();
    }

    public static void DestroyInstance()
    {
        if (_instance != null)
        {
            Destroy(_instance.gameObject);
        }
        // Cleared even when the instance is already gone, so the next hero's Awake takes its
        // place.
        _instance = null;
    }




    public virtual bool SetCurrent(int itemID, Room_ShopSection section, Room_ClothesType type)
    {
        ShopItem item = ShopDataManager.GetItem(itemID, section);
        return SetCurrent(item, type);
    }

    public virtual bool SetCurrent(ShopItem item, Room_ClothesType type)
    {
        if (item == null) { return false; }


        // The first mesh whose GameObject name equals item.goName is used. If there is no match,
        // the slot is still set below and the method returns true.
        SkinnedMeshRenderer mesh = _listClothesMeshes.Find(x => x.name == item.goName);
        if (mesh != null)
        {
            mesh.gameObject.SetActive(true);
            // A null material list or a name with no match leaves the mesh's current material as
            // it was.
            Material material = _listClothesMaterials?.Find(x => x.name == item.goMaterialName);
            if (material != null)
            {
                mesh.sharedMaterial = material;
            }
        }

        // Any other type changes no slot but still returns true. Only a null item returns false.
        switch (type)
        {
            case Room_ClothesType.Hats:
                currentHat = item;
                break;
            case Room_ClothesType.Glasses:
                currentGlasses = item;
                break;
            case Room_ClothesType.Mouth:
                currentMouth = item;
                break;
            case Room_ClothesType.Clothes:
                currentClothes = item;
                break;
        }

        return true;
    }



    /// <summary>
    /// Nothing happens when the material list is null, even if the mesh list has a match.
    /// </summary>
    public virtual void ShowClothes(ShopItem item)
    {
        if (item != null && _listClothesMaterials != null)
        {
            SkinnedMeshRenderer mesh = _listClothesMeshes.Find(x => x.name == item.goName);
            if (mesh != null)
            {
                mesh.gameObject.SetActive(true);
                if (_listClothesMaterials != null)
                {
                    if (!string.IsNullOrEmpty(item.goMaterialName))
                    {
                        Material material = _listClothesMaterials.Find(x => x.name == item.goMaterialName);
                        if (material != null)
                        {
                            mesh.sharedMaterial = material;
                        }
                    }
                }
                // The color is set after the material swap, so it tints the new material. Writing
                // to sharedMaterial changes that material for every renderer that uses it.
                if (item.isColor == true)
                {
                    mesh.sharedMaterial.color = item.colorMaterial;
                }
            }
        }
    }
    /// <summary>
    /// Only the mesh is hidden. The current slot properties keep their items.
    /// </summary>
    public virtual void HideClothes(ShopItem item)
    {
        if (_listClothesMeshes == null)
            return;
        SkinnedMeshRenderer mesh = _listClothesMeshes.Find(x => x.name == item.goName);
        if (mesh != null)
        {
            mesh.gameObject.SetActive(false);
        }
    }
    public virtual void HideClothes(string goName)
    {
        if (_listClothesMeshes == null)
            return;
        SkinnedMeshRenderer mesh = _listClothesMeshes.Find(x => x.name == goName);
        if (mesh != null)
        {
            mesh.gameObject.SetActive(false);
        }
    }
    public virtual void HideAllClothes()
    {
        if (_listClothesMeshes == null)
            return;
        foreach (SkinnedMeshRenderer mesh in _listClothesMeshes)
        {
            mesh.gameObject.SetActive(false);
        }
    }

    public abstract Room_ShopSection GetShopSection();


    public abstract string GetHeroName();

}
