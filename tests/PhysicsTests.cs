// The game's own 2D physics: the rules a shot rests on, in a world set up as PhysLibManager.SetupWorld sets it up.
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// Components made before Setup are added to the world by SetupWorld, while pegs and polys made
/// after it go straight into the world; Step advances by fixed Dt steps.
/// </summary>
public class PhysicsTests {
	/// <summary>
	/// At 0.02 each physics frame adds gravity times Dt, so -10 gives -0.2 per frame and 50 frames
	/// make one second.
	/// </summary>
	const float Dt = 0.02f;
	readonly PhysLibManager _lib;
	PhysWorld _world;

	[Fact]
	public void OneShotBouncesThroughPegsBetweenWallsAndFallsOut() {
		// With radius 0.2 and walls at x = ±3, the ball's centre must stay within ±2.8 while it
		// bounces through four staggered rows of pegs.
		SlimeDrop ball = Drop(-2f, 7f, restitution: 0.85f);
		LinePhysics left = Wall(-3f, -1f, -3f, 9f), right = Wall(3f, -1f, 3f, 9f);
		Setup();
		var pegs = new List<PhysShapeCircle>();
		for (int row = 0; row < 4; row++)
			for (int col = 0; col < 5; col++) pegs.Add(Peg(-2f + col + (row % 2) * 0.5f, 5f - row * 1.2f));
		PhysShapeCircle b = Circle(ball);
		b.SetVelocity(6f, 2f);
		int frames = 0;
		// Steps until the ball drops below y = -1, or fails after 1000 steps.
		for (; frames < 1000 && b.GetYPos() > -1f; frames++) {
			Step();
			Assert.InRange(b.GetXPos(), -2.8f, 2.8f);
		}
		Assert.True(frames < 1000, "the ball never fell out");
		Assert.True(pegs.FindAll(p => p.GetPhysicsFrameLastCollidedWith(b) > 0).Count >= 3);
		Assert.True(left.GetPhysShape().GetPhysicsFrameLastCollidedWith(b) > 0 || right.GetPhysShape().GetPhysicsFrameLastCollidedWith(b) > 0);
	}

	[Fact]
	public void BallDroppedOnAWallBouncesBackByRestitutionUntilItRestsSliding() {
		SlimeDrop ball = Drop(0f, 3f, restitution: 0.8f);
		LinePhysics floor = Wall(-5f, 0f, 5f, 0f);
		Setup();
		PhysShapeCircle b = Circle(ball);
		int bounces = 0;
		for (int frame = 1; frame <= 600; frame++) {
			// The velocity after this step's gravity but before any bounce, so a bounce should
			// flip it and scale it by the ball's 0.8 against a wall of restitution 1.
			float before = b.mvy - 10f * Dt;
			Step();
			if (before < -1f && b.mvy > 0f) {
				if (++bounces == 1) {
					// Falling from 3 to the floor at the radius 0.2 covers 2.8, taking about 0.75
					// seconds, that is about 37 steps of 0.02.
					Assert.Equal(37, frame);
					Assert.Equal(37, floor.GetPhysShape().GetPhysicsFrameLastCollidedWith(b));
				}
				Assert.Equal(-0.8f * before, b.mvy, 0.01f);
			}
		}
		Assert.True(bounces >= 3);
		// At rest the centre sits one radius above the floor, with no vertical speed, sliding.
		Assert.Equal(0.2f, b.GetYPos(), 0.01f);
		Assert.Equal(0f, b.mvy, 0.01f);
		Assert.True(b.IsSliding());
	}

	[Fact]
	public void PegsBounceTheBallByRestitutionRollinessAndTheirForceStrategy() {
		// The glancing ball is 0.45 above its peg, with 0.45 being radius 0.2 plus peg radius
		// 0.25, so contact is at 45 degrees.
		SlimeDrop headOn = Drop(-1f, 0f, restitution: 0.5f), glancing = Drop(-1f, 10f + 0.45f / Mathf.Sqrt(2f)), bumped = Drop(-1f, 20f);
		Setup(gravity: 0f);
		Peg(0f, 0f);
		Peg(0f, 10f).SetRolly(0.5f);
		PhysShapeCircle bumper = Peg(0f, 20f);
		bumper.SetRestitution(1.2f); bumper.SetMass(1f); bumper.SetActive(false);
		bumper.SetCollisionForceStrategy(new BumperCollisionForceStrategy());
		foreach (SlimeDrop d in new[] { headOn, glancing, bumped }) Circle(d).SetVelocity(10f, 0f);
		Step(10);
		AssertVelocity(-5f, 0f, Circle(headOn));
		// The 10 along x splits into (-5,5) along the normal, reversed, and (5,5) along the
		// tangent; rolly 0.5 halves the tangent to (2.5,2.5), giving (-2.5,7.5).
		AssertVelocity(-2.5f, 7.5f, Circle(glancing));
		AssertVelocity(-1.2f, 0f, Circle(bumped));
	}

	[Fact]
	public void BallSlidesDownASlopeAndSlidingDragSlowsIt() {
		var slope = new Vector2(Mathf.Cos(Mathf.PI / 6f), -Mathf.Sin(Mathf.PI / 6f));
		// Offsetting by the radius 0.2 along the slope's normal starts each ball touching its 30
		// degree line.
		var normal = new Vector2(-slope.y, slope.x) * 0.2f;
		SlimeDrop free = Drop(1f * slope.x + normal.x, 1f * slope.y + normal.y);
		SlimeDrop dragged = Drop(1f * slope.x + normal.x, 10f + 1f * slope.y + normal.y, drag: 0.5f);
		Wall(0f, 0f, 20f * slope.x, 20f * slope.y); Wall(0f, 10f, 20f * slope.x, 10f + 20f * slope.y);
		Setup();
		SexyVector2 start = Circle(free).GetPos();
		Step(50);
		// Gravity along the slope is 10·sin 30° = 5, so one second of 50 steps gives speed 5.
		Assert.Equal(5f, Circle(free).GetVelocity().Magnitude(), 0.05f);
		// Each step adds 0.1 to the speed before moving, so the distance is 0.0004·5·(1+…+50) =
		// 2.55.
		Assert.Equal(2.55f, (Circle(free).GetPos() - start).Dot(new SexyVector2(slope.x, slope.y)), 0.01f);
		Assert.Equal(0f, Circle(free).GetVelocity().Dot(new SexyVector2(normal.x, normal.y)), 0.01f);
		Assert.Equal(3.91f, Circle(dragged).GetVelocity().Magnitude(), 0.02f);
		Assert.True(Circle(free).IsSliding() && Circle(dragged).IsSliding());
	}

	[Fact]
	public void MovingBallsExchangeVelocitiesUnlessTheirGroupsExcludeEachOther() {
		SlimeDrop a = Drop(-1f, 0f), b = Drop(1f, 0f), barrel = Drop(-1f, 10f), bomb = Drop(1f, 10f);
		Setup(gravity: 0f);
		foreach (SlimeDrop d in new[] { a, barrel }) Circle(d).SetVelocity(5f, 0f);
		foreach (SlimeDrop d in new[] { b, bomb }) Circle(d).SetVelocity(-5f, 0f);
		// Each group excludes the other, so barrel and bomb pass through and end in swapped order,
		// while a and b, being equal, trade velocities.
		Circle(barrel).mGroupID = 1; Circle(barrel).mDoNotCollideWithGroupID = 2;
		Circle(bomb).mGroupID = 2; Circle(bomb).mDoNotCollideWithGroupID = 1;
		Step(20);
		AssertVelocity(-5f, 0f, Circle(a));
		AssertVelocity(5f, 0f, Circle(b));
		AssertVelocity(5f, 0f, Circle(barrel));
		Assert.True(Circle(barrel).GetXPos() > Circle(bomb).GetXPos());
	}

	[Fact]
	public void TimeStepModifierScalesPausesAndFastForwardsThePhysics() {
		SlimeDrop ball = Drop(0f, 10f);
		Setup();
		PhysShapeCircle b = Circle(ball);
		// Sixty engine frames give 50 physics frames, so mvy is 50·-0.2 = -10 and the fall is
		// 0.004·(1+…+50) = 5.1, from 10 to 4.9.
		EngineDriver.RunFrames(60);
		Assert.Equal(50, _world.physicsFrame);
		Assert.Equal(4.9f, ball.transform.position.y, 0.01f);
		Assert.Equal(-10f, b.mvy, 0.01f);
		Func<float> dvPerFrame = () => {
			float v = b.mvy; int f = _world.physicsFrame;
			EngineDriver.RunFrames(6);
			// Returns 0 when no physics frame advanced, as with a modifier of 0.
			return _world.physicsFrame == f ? 0f : (b.mvy - v) / (_world.physicsFrame - f);
		};
		_lib.ApplyTimeStepModifier(0f);
		float y = ball.transform.position.y;
		Assert.Equal(0f, dvPerFrame());
		Assert.Equal(y, ball.transform.position.y);
		_lib.ApplyTimeStepModifier(_lib.fastForwardTimeStepModifier);
		// Fast forward gives -0.6 per frame, three times the default -0.2.
		Assert.Equal(-0.6f, dvPerFrame(), 0.001f);
		_lib.UseDefaultTimeStep();
		Assert.Equal(-0.2f, dvPerFrame(), 0.001f);
	}

	[Fact]
	public void BallReaddedAfterAnotherStillHitsTheWall() {
		SlimeDrop first = Drop(-0.3f, 0f), second = Drop(-0.3f, 0.6f);
		LinePhysics wall = Wall(0f, -5f, 0f, 5f);
		Setup(gravity: 0f);
		// Toggling twice takes each component out and puts it back, and both balls must still
		// bounce off the wall.
		foreach (PegglePhysicsComponent c in new PegglePhysicsComponent[] { first, wall }) { c.Toggle(_world); c.Toggle(_world); }
		Circle(first).SetVelocity(20f, 0f); Circle(second).SetVelocity(20f, 0f);
		Step();
		Assert.True(Circle(first).GetXPos() < 0f && Circle(first).mvx < 0f, "the first ball passed through the wall");
		Assert.True(Circle(second).GetXPos() < 0f && Circle(second).mvx < 0f);
	}

	[Fact]
	public void PolyWhosePlacementIsPendingCollidesWithItsEdges() {
		SlimeDrop ball = Drop(2f, 1.5f);
		Setup(gravity: 0f);
		PhysShapePoly box = Box(2f);
		Circle(ball).SetVelocity(0f, -50f);
		Step();
		// Starting at 1.5 and moving 1 per step, the ball must stop above the box top 0.5 plus
		// radius 0.2, and the hit is on physics frame 1.
		Assert.True(Circle(ball).GetYPos() >= 0.69f && Circle(ball).mvy > 0f, "the ball went into the box");
		Assert.Equal(1, box.GetPhysicsFrameLastCollidedWith(Circle(ball)));
	}

	[Fact]
	public void APolyClosedOrRotatedAfterItsPointsCollidesWhereItStands() {
		SlimeDrop under = Drop(0f, -7f), onRotated = Drop(20.05f, 1.5f), onDelayed = Drop(-19.95f, 1.5f);
		Setup(gravity: 0f);
		// An outline left open at its bottom edge, in an array with no room for the closing point.
		PhysShapePoly big = _world.CreateShape_Poly(false, 4);
		big.AddPoints(new[] { new Vector3(-6f, -6f), new Vector3(-6f, 6f), new Vector3(6f, 6f), new Vector3(6f, -6f) });
		big.Close();
		big.EnsureOutward(true);
		PhysShapePoly rotated = Box(20f), delayed = Box(-20f);
		rotated.SetRotation(Mathf.PI / 4f);
		delayed.DelayedInitRotatedFromPoints(Mathf.PI / 4f);
		Circle(under).SetVelocity(0f, 50f);
		foreach (SlimeDrop d in new[] { onRotated, onDelayed }) Circle(d).SetVelocity(0f, -50f);
		Step();
		Assert.True(Circle(under).GetYPos() <= -6.19f && Circle(under).mvy < 0f, "the ball went through the closing edge");
		// The diamonds' top corners stand at 0.71, so those balls bounce from higher than off a flat top at 0.5.
		foreach (SlimeDrop d in new[] { onRotated, onDelayed })
			Assert.True(Circle(d).GetYPos() > 1.1f && Circle(d).mvy > 0f, "the ball missed the diamond's top corner");
	}

	// A unit box as Key builds it: points around its position, outward lines set up later, then placed at x.
	PhysShapePoly Box(float x) {
		// Room for five points, the fifth repeating the first so the outline is closed.
		PhysShapePoly box = _world.CreateShape_Poly(false, 5);
		box.AddPoints(new[] { new Vector3(-0.5f, -0.5f), new Vector3(-0.5f, 0.5f), new Vector3(0.5f, 0.5f), new Vector3(0.5f, -0.5f), new Vector3(-0.5f, -0.5f) });
		// InitFromPoints runs only when EnsureOutward(true) returns false.
		if (!box.EnsureOutward(true)) box.InitFromPoints(false);
		box.SetPos(x, 0f);
		return box;
	}

	// The level's Managers object with the parts the physics uses; balls and walls are the game's components.
	public PhysicsTests() {
		// xUnit builds a new instance per test, so each test gets its own Managers object, library
		// and world.
		EngineDriver.Reset();
		var managers = new GameObject("Managers");
		_lib = managers.AddComponent<PhysLibManager>();
		managers.AddComponent<SoundManager>();
		managers.AddComponent<SerializationManager>();
		managers.AddComponent<Managers>();
	}

	void Setup(float gravity = -10f) {
		// Gravity is read by SetupWorld, so it must be set before the world is built.
		_lib.gravityStrength = gravity;
		_lib.SetupWorld(true);
		_world = _lib.GetWorld();
	}

	void Step(int frames = 1) {
		for (int i = 0; i < frames; i++) _world.UpdateWorld(Dt);
	}

	// A ball: the game's loose falling ball component (a Ball needs the whole level), added to the world by SetupWorld.
	static SlimeDrop Drop(float x, float y, float restitution = 1f, float drag = 0f) {
		var go = new GameObject("ball");
		go.transform.position = new Vector3(x, y, 0f);
		// The SphereCollider radius gives the ball its 0.2 radius used in the distance and rest
		// checks.
		go.AddComponent<SphereCollider>().radius = 0.2f;
		SlimeDrop drop = go.AddComponent<SlimeDrop>();
		drop.restitution = restitution;
		drop.slidingDrag = drag;
		return drop;
	}

	static LinePhysics Wall(float x1, float y1, float x2, float y2) {
		var go = new GameObject("wall");
		foreach (var p in new[] { ("p0", x1, y1), ("p1", x2, y2) }) {
			var end = new GameObject(p.Item1);
			end.transform.parent = go.transform;
			end.transform.position = new Vector3(p.Item2, p.Item3, 0f);
		}
		LinePhysics line = go.AddComponent<LinePhysics>();
		// Restitution and rolly of 1 let a wall bounce keep the ball's own restitution and leave
		// its tangent speed unchanged.
		line.restitution = 1f;
		line.rolly = 1f;
		return line;
	}

	// A peg as Peg adds it.
	PhysShapeCircle Peg(float x, float y) {
		PhysShapeCircle peg = _world.CreateShape_Circle(false);
		// Radius 0.25, so ball and peg touch at 0.45 between centres.
		peg.SetRadius(0.25f);
		peg.SetPos(x, y);
		return peg;
	}

	/// <summary>
	/// Callers pass only balls, whose shapes are circles.
	/// </summary>
	static PhysShapeCircle Circle(PegglePhysicsComponent c) => (PhysShapeCircle)c.GetPhysShape();

	static void AssertVelocity(float vx, float vy, PhysShape s) {
		// Both parts allow a difference of 0.02.
		Assert.Equal(vx, s.mvx, 0.02f);
		Assert.Equal(vy, s.mvy, 0.02f);
	}
}
