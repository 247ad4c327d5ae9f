// Stand-in for 2D Toolkit's sprites and text mesh: they hold their collection, sprite, colour, scale and text; nothing is drawn. A sprite name or id that the collection lacks gets a blank placeholder entry.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Each sprite keeps an id into its collection, created empty on first use when none was set;
/// definitions carry only a name, flip mode and corner UVs.
/// </summary>
public class tk2dSpriteDefinition
{
	public enum FlipMode { None, Tk2d, TPackerCW }

	public string name = "";
	public FlipMode flipped = FlipMode.None;
	public Vector2[] uvs = { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f) };
}

public class tk2dSpriteCollectionData
{
	public List<tk2dSpriteDefinition> spriteDefinitions = new List<tk2dSpriteDefinition>();

	public int GetSpriteIdByName(string name)
	{
		int id = spriteDefinitions.FindIndex(d => d.name == name);
		if (id >= 0) return id;
		spriteDefinitions.Add(new tk2dSpriteDefinition { name = name ?? "" });
		return spriteDefinitions.Count - 1;
	}

	public tk2dSpriteDefinition GetDefinition(int id)
	{
		while (spriteDefinitions.Count <= id) spriteDefinitions.Add(new tk2dSpriteDefinition());
		return spriteDefinitions[Mathf.Max(id, 0)];
	}
}

// The editor-side collection asset; the game reads the runtime data from it.
public class tk2dSpriteCollection : MonoBehaviour
{
	public tk2dSpriteCollectionData spriteCollection;
}

[RequireComponent(typeof(MeshRenderer))]
public class tk2dBaseSprite : MonoBehaviour
{
	public Color color = Color.white;
	public Vector3 scale = Vector3.one;
	public int spriteId;
	public bool FlipX;

	tk2dSpriteCollectionData _collection;

	public tk2dSpriteCollectionData Collection {
		get { return _collection ?? (_collection = new tk2dSpriteCollectionData()); }
		set { _collection = value; }
	}

	public tk2dSpriteDefinition CurrentSprite { get { return Collection.GetDefinition(spriteId); } }

	public tk2dSpriteDefinition GetCurrentSpriteDef() { return CurrentSprite; }

	public void SetSprite(int newSpriteId) { spriteId = newSpriteId; }

	public void SetSprite(string spriteName) { spriteId = Collection.GetSpriteIdByName(spriteName); }

	public void SetSprite(tk2dSpriteCollectionData collection, int newSpriteId)
	{
		if (collection != null) Collection = collection;
		spriteId = newSpriteId;
	}

	public void SetSprite(tk2dSpriteCollectionData collection, string spriteName)
	{
		if (collection != null) Collection = collection;
		SetSprite(spriteName);
	}

	public bool UsesSpriteCollection(tk2dSpriteCollectionData collection) { return Collection == collection; }

	/// <summary>
	/// Empty here, so no geometry is rebuilt, unlike 2D Toolkit's ForceBuild.
	/// </summary>
	public void ForceBuild() { }
}

public class tk2dSprite : tk2dBaseSprite
{
}

public class tk2dClippedSprite : tk2dBaseSprite
{
	public Vector2 clipBottomLeft = Vector2.zero;
	public Vector2 clipTopRight = Vector2.one;
}

public class tk2dTiledSprite : tk2dBaseSprite
{
}

[RequireComponent(typeof(MeshRenderer))]
public class tk2dTextMesh : MonoBehaviour
{
	public string text = "";
	public Color color = Color.white;

	/// <summary>
	/// Empty here; 2D Toolkit's Commit rebuilds the text mesh.
	/// </summary>
	public void Commit() { }
}
