/*
 * Represents a straight-line collider for the physics world, defined by two child points named p0
 * and p1. Awake finds the endpoint and border children. Serialize and Deserialize save and restore
 * their layout together with the sprite id and the collision flag. CreatePhysicsObject turns the
 * endpoint world positions into a line shape. Toggling collisions goes through the base class and
 * then refreshes the indicator sprite's alpha.
 */
using System.IO;
using UnityEngine;

public class LinePhysics : PegglePhysicsComponent
{
	public override PeggleSerializable.SerializableType serializableType
	{
		get
		{
			// Only lines flagged serializeAsBlocker are saved, as Blocker; every other line
			// reports NotSerializable.
			return (PeggleSerializable.SerializableType)((!this.serializeAsBlocker) ? PeggleSerializable.SerializableType.NotSerializable : PeggleSerializable.SerializableType.Blocker);
		}
	}

	private void Start()
	{
		if (this.toggleIndicatorImage != null)
		{
			this._toggleSprite = this.toggleIndicatorImage.GetComponent<tk2dSprite>();
		}
	}

	protected override void Awake()
	{
		base.Awake();
		// Find returns null for a missing child, and Serialize, Deserialize and
		// CreatePhysicsObject would then fail when they read that field.
		this._transformP0 = this._transform.Find("p0");
		this._transformP1 = this._transform.Find("p1");
		this._borderLeft = this._transform.Find("border_left");
	}

	public override void Serialize(BinaryWriter writer)
	{
		base.Serialize(writer);
		tk2dSprite componentInChildren = base.GetComponentInChildren<tk2dSprite>();
		// Deserialize reads these back in exactly this order: sprite id, p0 position, p1 position,
		// border scale, border position, collision flag; any change here must be mirrored there.
		writer.Write(componentInChildren.spriteId);
		writer.Write(this._transformP0.localPosition);
		writer.Write(this._transformP1.localPosition);
		writer.Write(this._borderLeft.localScale);
		writer.Write(this._borderLeft.localPosition);
		writer.Write(this._collisionsEnabled);
	}

	protected override void Deserialize(BinaryReader reader)
	{
		base.Deserialize(reader);
		tk2dSprite componentInChildren = base.GetComponentInChildren<tk2dSprite>();
		componentInChildren.spriteId = reader.ReadInt32();
		this._transformP0.localPosition = reader.ReadVector3();
		this._transformP1.localPosition = reader.ReadVector3();
		this._borderLeft.localScale = reader.ReadVector3();
		this._borderLeft.localPosition = reader.ReadVector3();
		this._collisionsEnabled = reader.ReadBoolean();
	}

	protected override void CreatePhysicsObject(PhysWorld world)
	{
		// A shape is built on first use, or re-initialised in place when marked dirty; otherwise
		// the existing shape is only re-added to the world.
		if (this._physShape == null || this._physicsDirty)
		{
			PhysShapeLine physShapeLine = (PhysShapeLine)this._physShape;
			if (physShapeLine == null)
			{
				// Restitution and rolly are applied only when the shape is created, so later
				// changes to these fields do not reach an existing shape.
				physShapeLine = world.CreateShape_Line(false);
				physShapeLine.SetUserData(this);
				physShapeLine.SetRestitution(this.restitution);
				physShapeLine.SetRolly(this.rolly);
				this._physShape = physShapeLine;
			}
			else
			{
				this.AddShapeIfCollisionsEnabled(world);
			}
			Vector3 position = this._transformP0.position;
			Vector3 position2 = this._transformP1.position;
			// Endpoints use world positions and drop z, so moving the parent moves the line.
			physShapeLine.Init(position.x, position.y, position2.x, position2.y);
		}
		else
		{
			this.AddShapeIfCollisionsEnabled(world);
		}
		this.UpdateToggleVisualState();
	}

	public override void Toggle(PhysWorld world)
	{
		base.Toggle(world);
		this.UpdateToggleVisualState();
	}

	public override void ForceToggleState(bool state, PhysWorld world)
	{
		base.ForceToggleState(state, world);
		this.UpdateToggleVisualState();
	}

	private void UpdateToggleVisualState()
	{
		if (this._toggleSprite)
		{
			Color color = this._toggleSprite.color;
			// Only alpha changes: with collisions off and the default 0.4 the indicator is drawn
			// at 40% opacity, otherwise it is fully opaque.
			color.a = ((!this._collisionsEnabled) ? this.alphaWhenCollisionsOff : 1f);
			this._toggleSprite.color = color;
		}
	}

	public float restitution;

	public float rolly;

	public GameObject toggleIndicatorImage;

	public bool serializeAsBlocker;

	public bool isWall;

	public float alphaWhenCollisionsOff = 0.4f;

	private Transform _transformP0;

	private Transform _transformP1;

	private Transform _borderLeft;

	private tk2dSprite _toggleSprite;
}
