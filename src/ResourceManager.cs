using UnityEngine;
using System.Collections.Generic;

  
public class ResourceManager : BaseGameObject 
{
	private Dictionary<string, GameObject> prefabs;
	public Dictionary<string, Sprite> spriteByName;
	public Dictionary<string, Material> materialByName;
	public Dictionary<string, AudioClip> musicByName;
	public Dictionary<string, Texture2D> textureByName;

	/// <summary>
	/// Assets are keyed by name. Two assets with the same name in one folder leave only the later
	/// one.
	/// </summary>
	public void Init()
	{
		Object[] objects = Resources.LoadAll("Prefabs/", typeof(GameObject));
		prefabs = new Dictionary<string, GameObject>();

		foreach(Object o in objects)
		{
			GameObject go = (GameObject)o;
			prefabs[go.name] = go;
		}

		Sprite[] sprites = Resources.LoadAll<Sprite>("Sprites/");
		spriteByName = new Dictionary<string, Sprite>();
		foreach(Sprite s in sprites)
		{
			spriteByName[s.name] = s;
		}

		Material[] materials = Resources.LoadAll<Material>("Materials/");
		materialByName = new Dictionary<string, Material>();
		foreach(Material m in materials)
		{
			materialByName[m.name] = m;
		}

		AudioClip[] musics = Resources.LoadAll<AudioClip>("Music/");
		musicByName = new Dictionary<string, AudioClip>();
		foreach(AudioClip m in musics)
		{
			musicByName[m.name] = m;
		}

		Texture2D[] textures = Resources.LoadAll<Texture2D>("Textures/");
		textureByName = new Dictionary<string, Texture2D>();
		foreach(Texture2D m in textures)
		{
			textureByName[m.name] = m;
		}
	}
	internal Texture2D GetCursor(string v)
	{
		// A name that was not loaded throws KeyNotFoundException.
		return textureByName[v];
	}

	/// <summary>
	/// The key is typeof(T).ToString(), the full type name including any namespace, so the prefab
	/// must carry exactly that name. GetComponent returns null if the prefab lacks T.
	/// </summary>
	public T CreatePrefab<T>() // Worth upgrading to AllocationPool if creating the prefab gets slow enough for this to be an issue.
	{
		return GameObject.Instantiate(prefabs[typeof(T).ToString()]).GetComponent<T>();
	}

	public T CreatePrefab<T>(string id) // Worth upgrading to AllocationPool if creating the prefab gets slow enough for this to be an issue.
	{
		return GameObject.Instantiate(prefabs[id]).GetComponent<T>();
	}

	public GameObject CreatePrefabGameObject(string id) // Worth upgrading to AllocationPool if creating the prefab gets slow enough for this to be an issue.
	{
		return GameObject.Instantiate(prefabs[id]);
	}
}
