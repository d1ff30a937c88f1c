/*
 * Holds the single room instance and dresses its wall, floor, carpet and two curtain renderers
 * with interior shop items whose textures are loaded from Resources. SetCurrent records an item as
 * the chosen one for its interior type and, unless needShow is false, hands it to ShowElement.
 * ShowElement records the item as the shown one and swaps the renderer's texture. ShowElement can
 * also be called on its own, which changes what is shown while the Current properties stay as they
 * were.
 */
using UnityEngine;

namespace Room
{
	public class RoomObject : MonoBehaviour
	{
		/// <summary>
		/// Set by the first RoomObject to wake; any later one destroys its own GameObject and
		/// leaves this reference alone.
		/// </summary>
		private static RoomObject _instance;
		public static RoomObject Instance { get { return _instance; } }

		[SerializeField]
		private MeshRenderer _wall;
		[SerializeField]
		private MeshRenderer _floor;
		[SerializeField]
		private MeshRenderer _carpet;
		[SerializeField]
		private MeshRenderer _curtain;
		[SerializeField]
		private MeshRenderer _curtain2;



		public ShopItem CurrentWall { get; protected set; }
		public ShopItem CurrentFloor { get; protected set; }
		public ShopItem CurrentCarpet { get; protected set; }
		public ShopItem CurrentCurtain { get; protected set; }

		public ShopItem ShowingWall { get; protected set; }
		public ShopItem ShowingFloor { get; protected set; }
		public ShopItem ShowingCarpet { get; protected set; }
		public ShopItem ShowingCurtain { get; protected set; }



		private void Awake()
		{
			if(_instance == null)
			{
				_instance = this;
			}
			else if(_instance != this)
			{
				Destroy(gameObject);
			}
		}

		public void ShowElement(ShopItem item, Room_InteriorType type)
		{
			switch(type)
			{
			case Room_InteriorType.Wall:
				ShowingWall = item;
				SetTexture(_wall, item.goName, Room_ConstContainer.WALLPAPERS_TEXTURES_PATH, item.normalMapName);
				break;
			case Room_InteriorType.Floor:
				ShowingFloor = item;
				SetTexture(_floor, item.goName, Room_ConstContainer.FLOOR_TEXTURES_PATH, item.normalMapName);
				break;
			case Room_InteriorType.Carpet:
				ShowingCarpet = item;
				SetTexture(_carpet, item.goName, Room_ConstContainer.CARPET_TEXTURES_PATH, item.normalMapName);
				break;
			// Both curtain renderers get the same texture and no normal map, so when the texture
			// changes their _BumpMap is cleared.
			case Room_InteriorType.Window:
				ShowingCurtain = item;
				SetTexture(_curtain, item.goName, Room_ConstContainer.CURTAIN_TEXTURES_PATH);
				SetTexture(_curtain2, item.goName, Room_ConstContainer.CURTAIN_TEXTURES_PATH);
				break;
			}
		}

		/// <summary>
		/// Looks the id up in the Interior shop section; when no item is found nothing is recorded
		/// or shown.
		/// </summary>
		public virtual void SetCurrent(int itemID, Room_InteriorType type, bool needShow = true)
		{
			ShopItem item = ShopDataManager.GetItem(itemID, Room_ShopSection.Interior);
			if(item != null)
				SetCurrent(item, type, needShow);
		}

		public void SetCurrent(ShopItem item, Room_InteriorType type, bool needShow = true)
		{
			if(item == null)
				return;

			switch(type)
			{
			case Room_InteriorType.Wall:
				CurrentWall = item;
				break;
			case Room_InteriorType.Floor:
				CurrentFloor = item;
				break;
			case Room_InteriorType.Carpet:
				CurrentCarpet = item;
				break;
			case Room_InteriorType.Window:
				CurrentCurtain = item;
				break;
			}

			if(needShow)
				ShowElement(item, type);
		}

		/// <summary>
		/// Works on sharedMaterial, so the change reaches every renderer using that material. It
		/// needs a renderer whose material already has a main texture, and returns early when that
		/// texture's name already equals nameTexture, so the normal map is only touched when the
		/// name differs.
		/// </summary>
		private void SetTexture(MeshRenderer mesh, string nameTexture, string path, string normalMapName = "")
		{
			if(mesh && mesh.sharedMaterial && mesh.sharedMaterial.mainTexture)
			{
				if(mesh.sharedMaterial.mainTexture.name != nameTexture)
				{
					Texture tex = Resources.Load(path + nameTexture) as Texture;

					if(tex)
					{
						// The carpet is resized to its texture: a 512 by 256 texture gives an x
						// scale of 5.12 and a z scale of 2.56, with y kept.
						if(mesh == _carpet)
							mesh.transform.localScale = new Vector3(tex.width * 0.01f, mesh.transform.localScale.y, tex.height * 0.01f);
						mesh.sharedMaterial.mainTexture = tex;
					}
					else
					{
						Debug.LogWarning("Texture wasn't find! " + path + nameTexture);
					}

					// An empty normalMapName, or a failed load, sets _BumpMap to null; this runs
					// even when the main texture failed to load.
					Texture normalMap = normalMapName.Length > 0 ? Resources.Load(path + normalMapName) as Texture : null;
					mesh.sharedMaterial.SetTexture("_BumpMap", normalMap);
				}
			}
			else
			{
				Debug.LogWarning("Incorrect MeshRenderer! " + (mesh != null ? mesh.name : string.Empty));
			}
		}

		/// <summary>
		/// Has no name check, so each successful call builds a new sprite covering the whole
		/// texture with its pivot at the centre.
		/// </summary>
		private void SetTexture(SpriteRenderer spriteRenderer, string nameTexture, string path)
		{
			if(spriteRenderer && spriteRenderer.sprite && spriteRenderer.sprite.texture)
			{
				Texture2D tex = Resources.Load(path + nameTexture) as Texture2D;

				if(tex)
				{
					spriteRenderer.sprite = Sprite.Create(tex, new Rect(0.0f, 0.0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
				}
				else
				{
					Debug.LogWarning("Texture wasn't find! " + path + nameTexture);
				}
			}
			else
			{
				Debug.LogWarning("Incorrect SpriteRenderer! " + (spriteRenderer != null ? spriteRenderer.name : string.Empty));
			}
		}
	}
}
