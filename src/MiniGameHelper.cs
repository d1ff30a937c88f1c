using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using UnityEngine;

/// <summary>
/// Shared helpers: XML nodes, the DES encoding of the save file, prefab instancing and the NGUI
/// widget setters. Every setter ignores a missing widget.
/// </summary>
public static class MiniGameHelper
{
	public static XmlNode AddNode(ref XmlDocument doc, string name, string value, XmlNode parent)
	{
		XmlNode node = doc.CreateElement(name);
		node.InnerText = value;
		parent.AppendChild(node);
		return node;
	}

	/// <summary>
	/// UTF-8 text encrypted with the provider's key and IV; Decrypt is its inverse.
	/// </summary>
	public static byte[] Encrypt(string text, DESCryptoServiceProvider alg)
	{
		using (MemoryStream stream = new MemoryStream())
		{
			using (CryptoStream crypto = new CryptoStream(stream, alg.CreateEncryptor(alg.Key, alg.IV), CryptoStreamMode.Write))
			{
				byte[] bytes = Encoding.UTF8.GetBytes(text);
				crypto.Write(bytes, 0, bytes.Length);
			}
			return stream.ToArray();
		}
	}

	public static string Decrypt(byte[] data, DESCryptoServiceProvider alg)
	{
		using (MemoryStream stream = new MemoryStream(data))
		using (CryptoStream crypto = new CryptoStream(stream, alg.CreateDecryptor(alg.Key, alg.IV), CryptoStreamMode.Read))
		using (StreamReader reader = new StreamReader(crypto, Encoding.UTF8))
		{
			return reader.ReadToEnd();
		}
	}

	/// <summary>
	/// Instantiates the prefab at a Resources path under parent, keeping the prefab's local
	/// position and scale. Gives the object itself for GameObject, else its component T; null when
	/// the path holds nothing.
	/// </summary>
	public static T InstanceObject<T>(string path, Transform parent = null) where T : Object
	{
		GameObject obj = InstanceObject(path, parent);
		if (obj == null) return null;
		if (typeof(T) == typeof(GameObject)) return obj as T;
		return obj.GetComponent(typeof(T)) as T;
	}

	public static GameObject InstanceObject(string path, Transform parent)
	{
		GameObject prefab = Resources.Load(path) as GameObject;
		if (prefab == null) return null;

		GameObject obj = Object.Instantiate(prefab);
		if (parent != null)
		{
			obj.transform.parent = parent;
			obj.transform.localPosition = prefab.transform.localPosition;
			obj.transform.localScale = prefab.transform.localScale;
		}
		return obj;
	}

	public static void SetUILabelText(UILabel label, string text)
	{
		if (label != null) label.text = text;
	}

	/// <summary>
	/// Shows or hides a widget, panel or button by its game object.
	/// </summary>
	public static void SetUIWidgetVisible(Component widget, bool visible = true)
	{
		if (widget != null) widget.gameObject.SetActive(visible);
	}

	public static void SetGameObjectVisible(GameObject obj, bool visible = true)
	{
		if (obj != null) obj.SetActive(visible);
	}

	public static void SetGameObjectVisible(Component widget, bool visible = true)
	{
		if (widget != null) widget.gameObject.SetActive(visible);
	}

	/// <summary>
	/// Sets the sprite's name and visibility and its size back to the sprite's own, so callers can
	/// scale it afresh each time.
	/// </summary>
	public static void SetUISpriteNameOfSprite(UISprite sprite, string spriteName, bool visible = true)
	{
		if (sprite == null) return;
		sprite.spriteName = spriteName;
		sprite.MakePixelPerfect();
		sprite.gameObject.SetActive(visible);
	}

	/// <summary>
	/// The name becomes the button's normal sprite, which callers read back.
	/// </summary>
	public static void SetUIButtonSpritesName(UIButton button, string spriteName)
	{
		if (button == null) return;
		button.normalSprite = spriteName;
		button.hoverSprite = spriteName;
		button.pressedSprite = spriteName;
	}

	/// <summary>
	/// A disabled button also loses its collider, so it takes no clicks.
	/// </summary>
	public static void SetUIButtonState(UIButton button, BoxCollider collider, UIButtonColor.State state)
	{
		if (button != null) button.SetState(state, true);
		if (collider != null) collider.enabled = state != UIButtonColor.State.Disabled;
	}

	public static void SetUIWidgetAlpha(UIRect widget, float alpha)
	{
		if (widget != null) widget.alpha = alpha;
	}

	public static void SetUIWidgetAlpha(float alpha, params UIRect[] widgets)
	{
		foreach (UIRect widget in widgets)
		{
			SetUIWidgetAlpha(widget, alpha);
		}
	}

	public static void SetUIWidgetColor(UIWidget widget, Color color)
	{
		if (widget != null) widget.color = color;
	}

	public static void SetUITexture(UITexture texture, Texture image, bool visible)
	{
		if (texture == null) return;
		texture.mainTexture = image;
		texture.gameObject.SetActive(visible);
	}

	/// <summary>
	/// Raises the alpha from where it is to 1 over duration seconds, after delay seconds.
	/// </summary>
	public static IEnumerator UIWidgetShowCoroutine(UIRect widget, float duration, float delay = 0)
	{
		return UIWidgetAlphaCoroutine(widget, 1f, duration, delay);
	}

	public static IEnumerator UIWidgetHideCoroutine(UIRect widget, float duration, float delay = 0)
	{
		return UIWidgetAlphaCoroutine(widget, 0f, duration, delay);
	}

	static IEnumerator UIWidgetAlphaCoroutine(UIRect widget, float alpha, float duration, float delay)
	{
		if (delay > 0) yield return new WaitForSeconds(delay);
		if (widget == null) yield break;

		float from = widget.alpha;
		for (float time = 0; time < duration && widget != null; time += Time.deltaTime)
		{
			widget.alpha = Mathf.Lerp(from, alpha, time / duration);
			yield return null;
		}
		if (widget != null) widget.alpha = alpha;
	}
}
