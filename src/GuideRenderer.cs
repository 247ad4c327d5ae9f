/*
 * Draws one of several aiming guides along a simulated ball path each time DrawGuideForPath is
 * called. Which guide is drawn depends on the active master powers: a dashed line of tinted
 * rectangles, a textured strip along the path, a sonic guide bent toward the bucket, or a ribbon
 * built from two shotgun paths. Strips are rebuilt into one of two reusable meshes and queued with
 * Graphics.DrawMesh, which draws for a single frame, so the guide has to be drawn again every
 * frame it should stay visible. Shared state includes the two meshes, a scratch matrix and the
 * sonic path lists. Update redraws those lists in the ball-shot style until the time set by
 * ActivateSonicBallShot.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Displays the guide that shows where the ball is currently expected to travel.
/// </summary>
public class GuideRenderer : MonoBehaviour
{
    /// <summary>
    /// Depth at which the dashed guide and most strips are drawn; strips built on the secondary
    /// mesh are shifted from it by secondaryGuideZOffset.
    /// </summary>
    public float guideRectZCoordinate;
    public float guideRectWidth;
    public float guideRectHeight;
    /// <summary>
    /// Gap length along the path before each dash, and guideRectHeight is the dash length, so the
    /// pattern repeats every guideRectSeparation + guideRectHeight units of path.
    /// </summary>
    public float guideRectSeparation;
    public Mesh masterPowerGuideMeshPrefab;
    public GameObject masterPowerEffectPrefab;
    public Color guideStartColor;
    public Color guideEndColor;
    /// <summary>
    /// Path distance from the start at which a dash reaches guideEndColor; Color.Lerp clamps, so
    /// every dash past this distance uses the end color.
    /// </summary>
    public float guideDistanceToEndColor;
    public float motionSpeed = 0.01f;
    /// <summary>
    /// Added to the z of strips built on the secondary mesh, so a super guide drawn together with a
    /// custom guide sits at a different depth.
    /// </summary>
    public float secondaryGuideZOffset = -0.05f;
    public Mesh squareMesh;
    public Material material;

	/// <summary>
	/// Scratch transform reused by every draw; Matrix4x4 is a struct, so storing it in a rectangle
	/// copies the value and later SetTRS calls leave earlier rectangles unchanged.
	/// </summary>
	protected Matrix4x4 _matrix = new Matrix4x4();
    /// <summary>
    /// Cleared and refilled on each DrawNormalGuide call.
    /// </summary>
    protected List<MeshUtil.RectangleParams> _rectangles = new List<MeshUtil.RectangleParams>(); // output list from drawing
    protected MaterialPropertyBlock _guideMaterialProperty;
    protected int _guideMaterialPropertyTintTag;

    /// <summary>
    /// Meshes created lazily and rebuilt in place. The master mesh holds custom, sonic and Good
    /// Fnord strips, and the secondary mesh holds the dashed guide and a super guide drawn
    /// alongside a custom guide, so two guides drawn in one frame are built into different Mesh
    /// objects.
    /// </summary>
    protected Mesh _masterPowerGuideMesh;
    protected Mesh _secondaryGuideMesh;
    protected MeshUtil.PathMeshCreationParams _meshParams;
    protected GameObject _slideGuideEffect;

    /// <summary>
    /// The last sonic guide points and its single turn point, kept so DrawSonicWaveBallShot can
    /// keep drawing them after DrawSonicWaveGuide stops rebuilding them.
    /// </summary>
    protected List<SexyVector2> _sonicPath;
    protected List<SexyVector2> _sonicCollisions;
    protected float _sonicGuideEndTime;
    /// <summary>
    /// Refreshed by Update each frame: true while Time.time is before _sonicGuideEndTime.
    /// </summary>
    protected bool _isSonicBallShot;

    /// <summary>
    /// The last states passed on, so the effect toggle and the sound calls happen only when a state
    /// changes.
    /// </summary>
    protected bool _isSlideGuideEffectActive;
    protected bool _isSuperGuideActive;

    void InitMasterPowerGuideMesh()
    {
        // An assigned prefab mesh is used as the Mesh object itself, since assignment copies only
        // the reference.
        if (_masterPowerGuideMesh == null)
        {
            if (masterPowerGuideMeshPrefab != null)
            {
                _masterPowerGuideMesh = masterPowerGuideMeshPrefab;
            }
            else
            {
                _masterPowerGuideMesh = new Mesh();
                _masterPowerGuideMesh.name = "masterPowerGuideMesh";
            }
        }
    }

    void InitSecondaryGuideMesh()
    {
        if (_secondaryGuideMesh == null)
        {
            _secondaryGuideMesh = new Mesh();
            _secondaryGuideMesh.name = "secondaryGuideMesh";
        }
    }

    /// <summary>
    /// Public method that wraps the draw guide types.
    /// </summary>
    public void DrawGuideForPath(List<SexyVector2> simulationPath,
                                 float offset,
                                 List<SexyVector2> collisionPoints,
                                 bool pathContainsSlide)
    {
        // Sanity check.
        bool bothPathCheck = simulationPath.Count > 0;

        bool useSuperGuide = false;
        bool useGoodFnordSuperGuide = false;
        // An empty path draws nothing and leaves both flags false, so the slide effect and the
        // super-guide sound are switched off.
        if (bothPathCheck)
        {
            var boardManager = Managers.boardManager;
            useGoodFnordSuperGuide = boardManager.IsMasterPowerActive(MasterPowersManager.MasterPowerID.GOOD_FNORD);
            // BJORN, EVIL_BJORN and GOOD_FNORD all count as super guides; GOOD_FNORD is also
            // tracked on its own because it is drawn with an extra front pass.
            useSuperGuide = boardManager.IsMasterPowerActive(MasterPowersManager.MasterPowerID.BJORN) ||
                            boardManager.IsMasterPowerActive(MasterPowersManager.MasterPowerID.EVIL_BJORN) ||
                            useGoodFnordSuperGuide;

            bool isBossControllingShooter = Managers.bossBattleManager.isBossControllingShooter;
            var masterPowersManager = Managers.masterPowersManager;
            var currentMasterPower = masterPowersManager.currentMasterPower;
            // Another power's custom guide is used only while the player, not a boss, controls the
            // shooter; BJORN and GOOD_FNORD are excluded here because they are drawn as super
            // guides in the branches below.
            if (!isBossControllingShooter && currentMasterPower.IsActive() && currentMasterPower.useCustomGuide &&
                currentMasterPower.masterPowerID != MasterPowersManager.MasterPowerID.BJORN &&
                currentMasterPower.masterPowerID != MasterPowersManager.MasterPowerID.GOOD_FNORD)
            {
                // When both guides show, the super guide goes on the secondary mesh so the custom
                // guide can rebuild the master mesh in the same frame.
                if (useSuperGuide)
                {
                    DrawSuperGuide(simulationPath, collisionPoints, pathContainsSlide, true /*useSecondaryMesh*/);
                }

                // Custom guides stop at the first collision, or at the last path point when there
                // is none.
                int firstCollisionIndex = GetFirstCollisionPathIndex(simulationPath, collisionPoints);
                var masterPowerID = currentMasterPower.masterPowerID;
                if (masterPowerID == MasterPowersManager.MasterPowerID.SONIC_SCREAM)
                {
                    // The sonic guide always comes with a path guide under it: the super guide if
                    // one is active, otherwise the dashed one.
                    if (!useSuperGuide)
                    {
                        DrawNormalGuide(simulationPath, offset);
                    }

                    DrawSonicWaveGuide(simulationPath, firstCollisionIndex, false /*useSecondaryMesh*/);
                }
                else // Custom mesh guide.
                {
                    GuideParams guideParams = currentMasterPower.customGuideParams;
                    DrawMeshGuide(guideParams, simulationPath, collisionPoints, 0, firstCollisionIndex,
                                  guideRectZCoordinate, false /*useSecondaryMesh*/);
                }
            }
            else if (useGoodFnordSuperGuide)
            {
                DrawGoodFnordSuperGuide(simulationPath, collisionPoints, pathContainsSlide);
            }
            else if (useSuperGuide)
            {
                DrawSuperGuide(simulationPath, collisionPoints, pathContainsSlide);
            }
            else
            {
                DrawNormalGuide(simulationPath, offset);
            }
        }

        if (_slideGuideEffect != null)
        {
            // True only for a BJORN or EVIL_BJORN super guide on a path with a slide; the effect
            // object exists only after DrawSuperGuide has seen a slide path.
            bool activateSlideGuideEffect = bothPathCheck && useSuperGuide && pathContainsSlide && !useGoodFnordSuperGuide;
            if (activateSlideGuideEffect != _isSlideGuideEffectActive)
            {
                _isSlideGuideEffectActive = activateSlideGuideEffect;
                if (!activateSlideGuideEffect)
                {
                    // Clears the particles already emitted before the object is turned off.
                    _slideGuideEffect.GetComponent<ParticleSystem>().Clear();
                }
                _slideGuideEffect.SetActive(activateSlideGuideEffect);
                Managers.soundManager.BjornSlideGuide(_isSlideGuideEffectActive);
            }
        }

        if (_isSuperGuideActive != useSuperGuide)
        {
            _isSuperGuideActive = useSuperGuide;
            Managers.soundManager.SuperGuideActive(_isSuperGuideActive);
        }
    }

    void Update()
    {
		// Ends the ball-shot display once the time set by ActivateSonicBallShot has passed; while
		// it lasts, DrawSonicWaveGuide returns early and this is the only sonic drawing.
		_isSonicBallShot = Time.time < _sonicGuideEndTime;
		if (_isSonicBallShot)
		{
			DrawSonicWaveBallShot();
        }
    }

    void DrawMeshGuide(GuideParams guideParams,
                       List<SexyVector2> path,
                       List<SexyVector2> collisionPoints,
                       int startIndex,
                       int stopIndex,
                       float zCoordinate,
                       bool useSecondaryMesh = false)
    {
        DrawMeshGuide(guideParams.guideWidth, guideParams.guideHeight, guideParams.guideSpeed,
                      guideParams.guideMaterial, path, collisionPoints, startIndex, stopIndex,
                      zCoordinate, useSecondaryMesh);
    }

    void DrawMeshGuide(float guideWidth,
                       float guideHeight,
                       float guideSpeed,
                       Material guideMaterial,
                       List<SexyVector2> path,
                       List<SexyVector2> collisionPoints,
                       int startIndex,
                       int stopIndex,
                       float zCoordinate,
                       bool useSecondaryMesh = false,
                       int fadeEndVertices = 0)
    {
        var pathCount = path.Count;
        // A strip needs at least two path points.
        if (pathCount < 2)
        {
            return;
        }

        // _meshParams is one shared field, overwritten on every call before MeshUtil reads it.
        _meshParams.width = guideWidth;
        _meshParams.height = guideHeight;
        // The offset grows with time since level load, so the texture scrolls along the strip at
        // guideSpeed per second.
        _meshParams.initialYTextureOffset = Time.timeSinceLevelLoad * guideSpeed;
        _meshParams.collisionPoints = collisionPoints;
        _meshParams.path = path;
        _meshParams.startIndex = startIndex;
        _meshParams.stopIndex = stopIndex;
        _meshParams.fadeEndVertices = fadeEndVertices;
        DrawMeshGuide(_meshParams, guideMaterial, zCoordinate, useSecondaryMesh);
    }

    void DrawMeshGuide(MeshUtil.PathMeshCreationParams meshParams,
                       Material guideMaterial,
                       float zCoordinate,
                       bool useSecondaryMesh = false)
    {
        Mesh mesh = null;
        if (useSecondaryMesh)
        {
            InitSecondaryGuideMesh();
            mesh = _secondaryGuideMesh;
            // The secondary z offset is applied only here; the dashed guide builds the secondary
            // mesh itself and keeps guideRectZCoordinate.
            zCoordinate = zCoordinate + secondaryGuideZOffset;
        }
        else
        {
            InitMasterPowerGuideMesh();
            mesh = _masterPowerGuideMesh;
        }

        MeshUtil.CreateMeshFromPath(meshParams, ref mesh);
        Vector3 position = new Vector3(0, 0, zCoordinate);
        Quaternion rotation = Quaternion.identity;
        Vector3 scale = Vector3.one;
        _matrix.SetTRS(position, rotation, scale);
        Graphics.DrawMesh(mesh, _matrix, guideMaterial, gameObject.layer);
    }

    void DrawSuperGuide(List<SexyVector2> simulationPath,
                        List<SexyVector2> collisionPoints,
                        bool pathContainsSlide,
                        bool useSecondaryMesh = false,
                        bool allowFnord = false)
    {
        if (pathContainsSlide && _slideGuideEffect == null && masterPowerEffectPrefab != null)
        {
            // Only initialize effect if pathContainsSlide. Slide is rare.
            _slideGuideEffect = Instantiate(masterPowerEffectPrefab) as GameObject;
            _slideGuideEffect.transform.parent = transform;
            _slideGuideEffect.transform.position = Vector3.zero;
        }

        // Uses BJORN's guide params unless the current power is BJORN, or is GOOD_FNORD with
        // allowFnord set, so EVIL_BJORN and a super guide under another custom power are drawn
        // with BJORN's look.
        MasterPower bjornPower = Managers.masterPowersManager.currentMasterPower;
        if (bjornPower.masterPowerID != MasterPowersManager.MasterPowerID.BJORN)
        {
            if (!allowFnord || bjornPower.masterPowerID != MasterPowersManager.MasterPowerID.GOOD_FNORD)
            {
                bjornPower = Managers.masterPowersManager.GetMasterPower(MasterPowersManager.MasterPowerID.BJORN);
            }
        }
        GuideParams guideParams = bjornPower.customGuideParams;
        // Passes stopIndex as two points before the path end and 5 as fadeEndVertices to MeshUtil.
        DrawMeshGuide(guideParams.guideWidth, guideParams.guideHeight, guideParams.guideSpeed,
                      (pathContainsSlide) ? guideParams.slideGuideMaterial : guideParams.guideMaterial,
                      simulationPath,
                      collisionPoints,
                      0,
                      simulationPath.Count - 2,
                      guideRectZCoordinate,
                      useSecondaryMesh,
                      5);
    }

    void DrawGoodFnordSuperGuide(List<SexyVector2> simulationPath, List<SexyVector2> collisionPoints,
                                 bool pathContainsSlide, bool useSecondaryMesh = false)
    {
        // Draws the strip twice: once with the guide material at 0.001 off guideZCoordinate, then
        // again with the front material. The current master power is read as a GoodEvilSuperGuide
        // for the z and the front material.
        var fnordPower = Managers.masterPowersManager.currentMasterPower;
        var goodFnordGuide = fnordPower as GoodEvilSuperGuide;
        GuideParams guideParams = fnordPower.customGuideParams;
        DrawMeshGuide(guideParams.guideWidth, guideParams.guideHeight, guideParams.guideSpeed,
                      (pathContainsSlide) ? guideParams.slideGuideMaterial : guideParams.guideMaterial,
                      simulationPath,
                      collisionPoints,
                      0,
                      simulationPath.Count - 2,
                      goodFnordGuide.guideZCoordinate + 0.001f,  // needed to prevent z-fighting
                      false, // useSecondaryMesh
                      5);
        Vector3 position = new Vector3(0, 0, goodFnordGuide.guideZCoordinate);
        Quaternion rotation = Quaternion.identity;
        Vector3 scale = Vector3.one;
        _matrix.SetTRS(position, rotation, scale);
        // No rebuild here: the master mesh built by the DrawMeshGuide call above is drawn a second
        // time.
        Graphics.DrawMesh(_masterPowerGuideMesh, _matrix, goodFnordGuide.frontGuideMaterial, gameObject.layer);
    }

    int GetFirstCollisionPathIndex(List<SexyVector2> path, List<SexyVector2> collisionPoints)
    {
        var pathCount = path.Count;
        // Finds the path point that exactly equals the first collision. For example, path
        // (0,0),(1,1),(2,0) with first collision (1,1) gives 1.
        if (collisionPoints.Count > 0)
        {
            var firstCollision = collisionPoints[0];
            for (int i = 0; i < pathCount; i++)
            {
                var pathElement = path[i];
                if (pathElement.x == firstCollision.x && pathElement.y == firstCollision.y)
                {
                    return i;
                }
            }
        }
        // With no collisions, or no exact match, the last index is used.
        return pathCount - 1;
    }

    void DrawSonicWaveGuide(List<SexyVector2> simulationPath, int firstCollisionIndex, bool useSecondaryMesh)
    {
        // While the ball-shot style is showing, Update draws the stored path instead.
        if (_isSonicBallShot)
        {
            return;
        }
        SonicScream sonicScream = (SonicScream)Managers.masterPowersManager.GetMasterPower(MasterPowersManager.MasterPowerID.SONIC_SCREAM);
        GuideParams guideParams = sonicScream.customGuideParams;
        Vector3 bucketPosition = Managers.objectRegistry.bucket.transform.position;
        float floorY = Managers.boardManager.floorY;
        if (bucketPosition.y < floorY)
        {
            // Microphone has been deployed from bucket
            bucketPosition.y = sonicScream.hiddenBucketMicrophoneYPosition;
        }
        SexyVector2 pathStart = simulationPath[0];
        SexyVector2 pathEnd = simulationPath[firstCollisionIndex];
        SexyVector2 bucket = new SexyVector2(bucketPosition.x, bucketPosition.y);
        // Both lists are allocated once and then cleared and reused on every call.
        if (_sonicPath == null)
        {
            _sonicPath = new List<SexyVector2>();
            _sonicCollisions = new List<SexyVector2>();
        }
        _sonicPath.Clear();
        _sonicPath.Add(pathStart);
        // Intermediate points are at most one unit apart, or closer when guideHeight is smaller.
        float pointSpacing = Mathf.Min(guideParams.guideHeight, 1f);
        AddExtraSonicPoints(pathStart, pathEnd, pointSpacing);
        _sonicPath.Add(pathEnd);
        AddExtraSonicPoints(pathEnd, bucket, pointSpacing);
        _sonicPath.Add(bucket);
        // The only collision passed to MeshUtil is the turn at the first collision.
        _sonicCollisions.Clear();
        _sonicCollisions.Add(pathEnd);
        DrawMeshGuide(guideParams, _sonicPath, _sonicCollisions, 0, _sonicPath.Count - 1, guideRectZCoordinate,
                      useSecondaryMesh);
    }

    void DrawSonicWaveBallShot()
    {
        // Relies on the _sonicPath and _sonicCollisions left by the last DrawSonicWaveGuide call,
        // and draws them with the ball-shot params instead of the aiming params.
        MasterPower sonicScreamMasterPower = Managers.masterPowersManager.GetMasterPower(MasterPowersManager.MasterPowerID.SONIC_SCREAM);
        GuideParams guideParams = (sonicScreamMasterPower as SonicScream).ballShotGuideParams;
        DrawMeshGuide(guideParams, _sonicPath, _sonicCollisions, 0, _sonicPath.Count - 1, guideRectZCoordinate, false);
    }

    public void ActivateSonicBallShot(float duration)
    {
        // Update keeps redrawing the ball-shot guide until this time.
        _sonicGuideEndTime = Time.time + duration;
        _isSonicBallShot = true;
    }

    void AddExtraSonicPoints(SexyVector2 p0, SexyVector2 pN, float pointSpacing)
    {
        SexyVector2 direction = pN - p0;
        float dist = direction.Magnitude();
        float pointsInBetween = dist / pointSpacing;
        // increment has length pointSpacing, since direction is divided by its length in spacing
        // units.
        SexyVector2 increment = direction / pointsInBetween;
        // Adds points at each spacing step but not at either end, which the caller adds. For
        // example, a 3.5-unit span with spacing 1 adds points at 1, 2 and 3, and a span of exactly
        // 3 adds only 1 and 2.
        for (int i = 1; i < pointsInBetween; i++)
        {
            _sonicPath.Add(p0 + (float)i * increment);
        }
    }

    public void DrawShotgunGuide(bool useSecondaryMesh = false)
    {
        Mesh mesh = null;
        if (useSecondaryMesh)
        {
            InitSecondaryGuideMesh();
            mesh = _secondaryGuideMesh;
        }
        else
        {
            InitMasterPowerGuideMesh();
            mesh = _masterPowerGuideMesh;
        }

        Shotgun shotgun = Managers.masterPowersManager.GetMasterPower(MasterPowersManager.MasterPowerID.SHOTGUN) as Shotgun;
        List<SexyVector2> path0;
        List<SexyVector2> path1;
        shotgun.GetGuideSimulationPaths(out path0, out path1);
        // Nothing is drawn unless both paths have at least three points.
        if (path0 == null || path0.Count < 3 || path1 == null || path1.Count < 3)
        {
            return;
        }
        MeshUtil.CreateMeshFromTwoPaths(path0, path1,
                                        shotgun.guideStartColor, shotgun.guideEndColor,
                                        shotgun.guideUvTopLeft, shotgun.guideUvTopRight,
                                        shotgun.guideUvBottomLeft, shotgun.guideUvBottomRight,
                                        shotgun.customGuideParams.guideWidth * 0.5f, /* width is radius here */
                                        shotgun.guideLength, ref mesh);
        Vector3 position = new Vector3(0, 0, shotgun.guideZCoordinate);
        Quaternion rotation = Quaternion.identity;
        Vector3 scale = Vector3.one;
        _matrix.SetTRS(position, rotation, scale);
        Graphics.DrawMesh(mesh, _matrix, shotgun.customGuideParams.guideMaterial, gameObject.layer);
    }

    void DrawNormalGuide(List<SexyVector2> simulationPath, float offset)
    {
        // Builds a dashed guide by walking the path and alternating gaps of guideRectSeparation
        // with dashes of guideRectHeight, both measured along the path. Each dash becomes a
        // rotated, scaled square tinted by how far along the path it ends. offset shifts the
        // pattern, and callers must pass a non-empty path, as DrawGuideForPath checks.
        _rectangles.Clear();
        Vector3 rectStart = Vector3.zero; // start of square (center of end bottom side)
        Vector3 rectEnd = Vector3.zero; // end of square (center of end top side)
        bool startedRect = false;

        // move dash distance down the gradient
        float currentDistance = offset;
        // Wraps offset into (0, separation + height]. With separation 0.5 and height 1, offset
        // -0.2 becomes 1.3 and offset 4 becomes 1.0.
        while (currentDistance <= 0)
        {
            currentDistance += guideRectSeparation + guideRectHeight;
        }
        while (currentDistance > guideRectSeparation + guideRectHeight)
        {
            currentDistance -= guideRectSeparation + guideRectHeight;
        }

        int num = simulationPath.Count;
        float distance = 0;
        Vector3 preVec = simulationPath[0].ToUnityVec();
        for (int i = 0; i < num; i++)
        {
            var currentSexyVec = simulationPath[i];
            // append one square and one gap
            Vector3 currentVec = currentSexyVec.ToUnityVec();
            Vector3 diff = currentVec - preVec;
            float mag = diff.magnitude;
            distance += mag;
            currentDistance += mag;
            // currentDistance is how far the walk is past the last gap or dash boundary. Once a
            // gap is covered, the dash start is placed back inside this segment by the overshoot:
            // with separation 0.5, a 2-unit segment that brings currentDistance to 1.1 puts the
            // start 0.6 before its end.
            if (currentDistance >= guideRectSeparation && !startedRect)
            {
                // split begin square inside line segment
                float currentValue = currentDistance - guideRectSeparation;
                rectStart = currentVec - diff * (currentValue / mag);

                // if rect start is directly on a pathnode, we'll just jump here for efficiency
                if (i == 0)
                {
                    rectStart = currentVec;
                }

                startedRect = true;
                // The overshoot carries over as dash length already covered.
                currentDistance = currentValue;
            }
            // Skipped at i == 0 because mag is zero there; at most one dash start and one dash end
            // are placed per path point, and leftover distance carries to the next point.
            if (startedRect && i != 0 && currentDistance >= guideRectHeight)
            {
                // split end square inside line segment
                float currentValue = currentDistance - guideRectHeight;
                rectEnd = currentVec - diff * (currentValue / mag);
                // Color follows the total path length walked up to this point, not the dash's own
                // midpoint.
                Color color = Color.Lerp(guideStartColor, guideEndColor, distance / guideDistanceToEndColor);
                AddPartOfGuide(rectStart, rectEnd, guideRectWidth, color);
                startedRect = false;
                currentDistance -= guideRectHeight;
            }
            preVec = currentVec;
        }
        // A dash still open at the end of the path is closed at the last point.
        if (startedRect)
        {
            rectEnd = preVec;
            Color color = Color.Lerp(guideStartColor, guideEndColor, distance / guideDistanceToEndColor);
            AddPartOfGuide(rectStart, rectEnd, guideRectWidth, color);
        }

        InitSecondaryGuideMesh();
        Mesh mesh = _secondaryGuideMesh;
        // The dashes go into the secondary mesh, built by MeshUtil from squareMesh and the
        // collected rectangles.
        MeshUtil.CreateMeshFromRectangles(ref squareMesh, ref _rectangles, ref mesh);

        Vector3 position = new Vector3(0, 0, guideRectZCoordinate);
        Quaternion rotation = Quaternion.identity;
        Vector3 scale = Vector3.one;
        _matrix.SetTRS(position, rotation, scale);
        ResetGuideMaterialProperty();
        // The tint is white; each dash's color is carried by its rectangle.
        _guideMaterialProperty.SetColor(_guideMaterialPropertyTintTag, Color.white);
        Graphics.DrawMesh(mesh, _matrix, material, gameObject.layer, null, 0, _guideMaterialProperty);
    }

    protected void AddPartOfGuide(Vector3 startRect, Vector3 endRect, float rectWidth, Color color)
    {
        // stop for doubled points
        Vector3 diff = endRect - startRect;
        // Dashes shorter than 0.1 units (squared length under 0.01), or with NaN coordinates, are
        // dropped.
        if (diff.sqrMagnitude < 0.01f || float.IsNaN(diff.x) || float.IsNaN(diff.y))
        {
            return;
        }

        // calculate matrix
        Vector3 position = (startRect + endRect) * 0.5f + Vector3.forward * guideRectZCoordinate;
        // uses endRect - startRect instead of diff here for floating point math independence
        // we always rotate from an up base vector in the sqares mesh
        // up is Vector3.up and normalized, so it doesn't need to be divided by diff.magnitude here
        Quaternion rotation = Quaternion.FromToRotation(Vector3.up, endRect - startRect);
        // The square is scaled to rectWidth across and to the dash length along its up axis, which
        // the rotation turns onto the path direction.
        Vector3 scale = new Vector3(rectWidth, diff.magnitude, 1.0f);
        _matrix.SetTRS(position, rotation, scale);

        // add rect for drawing
        var rect = new MeshUtil.RectangleParams();
        rect.color = color;
        rect.matrix = _matrix;
        _rectangles.Add(rect);
    }

    void ResetGuideMaterialProperty()
    {
        // Creates the block and looks up the _TintColor ID once; later calls only clear the block.
        if (_guideMaterialProperty == null)
        {
            _guideMaterialProperty = new MaterialPropertyBlock();
            _guideMaterialPropertyTintTag = Shader.PropertyToID("_TintColor");
        }
        _guideMaterialProperty.Clear();
    }
}
