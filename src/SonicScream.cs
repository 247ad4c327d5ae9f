using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SonicScream : MasterPower
{
    private const float SCREAM_DURATION = 0.5f;

    // start guide that turns into the wavy lines
#pragma warning disable 649
    public GuideParams ballShotGuideParams;
    
    // prefab for the wavy lines
	public GameObject screamPrefab;

    // time in seconds for the effect to last
    public float ballShotEffectDuration = 3.0f;

    // Prefab for screen crack
    public GameObject screenCrackPrefab;
    public float screenCrackDuration = 2;

    public float hiddenBucketMicrophoneYPosition;
#pragma warning restore 649

    public float screamWidth = 1.3f;


    tk2dTiledSprite _screenCrackSprite;

    public override void OnShotSetup()
    {
        base.OnShotSetup();

        if (!_activeDuringThisShot)
        {
            var bucket = GetBucket();
            bucket.RestoreOriginalSprite();
        }
        else
        {
            var bucket = GetBucket();
            bucket.ShowCustomSprite();
            Managers.soundManager.BatrinaBreathGuide();

            var bucketPosition = bucket.transform.position;
            if (bucketPosition.y < Managers.boardManager.floorY)
            {
                bucketPosition.y = hiddenBucketMicrophoneYPosition;
                // If the bucket is way below the floor,
                // we put the microphone in a different position so it shows up.
                bucket.masterPowerCustomSprite.transform.position = bucketPosition;
            }
        }
    }

    public override void OnBallShot(bool fromPrimaryShooter)
    {
        base.OnBallShot(fromPrimaryShooter);

        // don't mess up already-messed up shots.
        if (!_activeDuringThisShot || Managers.feverManager.IsFeverModeActive())
        {
            return;
        }

        // If we already short, we shouldn't show the microphone thingy anymore,
        // no matter how the scream plays out.
        var bucket = GetBucket();
        bucket.RestoreOriginalSprite();

        var shooter = Managers.objectRegistry.primaryShooter;
        var screamStartPosition = shooter.firePoint.transform.position;
        var bucketPosition = Managers.objectRegistry.bucket.transform.position;
        if (bucketPosition.y < Managers.boardManager.floorY)
        {
            bucketPosition.y = hiddenBucketMicrophoneYPosition;
        }

        var collisionPoints = shooter.GetCollisionPoints();
        if (collisionPoints.Count > 0)
        {
            // The first collision point is where the scream first hits something
            var screamHitPosition = collisionPoints[0].ToUnityVec();
            DoScream(screamStartPosition, screamHitPosition, screamWidth);
            DoScream(screamHitPosition, bucketPosition, screamWidth);
        } else
        {
            // The bucket is probably causing no collision
            // because it's disabled during this shot.

            // First, we need to get the scream hit position.
            // We can get a job done cheaply because the guide line traces
            // where the scream ends,
            // so let's grab its last position and set it as the hit position.
            var simulationPath = shooter.GetSimulationPath();
            var pathCount = simulationPath.Count;
            if (pathCount > 0)
            {
                var screamHitPosition = simulationPath[pathCount - 1].ToUnityVec();
                DoScream(screamStartPosition, screamHitPosition, screamWidth);
            }
            else
            {
                // Somehow we don't know where we kill the scream,
                // so save that scream for another shot!
                ActivateForAdditionalTurns(1);
            }
        }

        // wait for the scream to actually hit 
        var screamDelayComponent = screamPrefab.GetComponent<ReturnToPoolAfterDelay>();
        var screamDelay = screamDelayComponent.delay;

        var darkerGrey = new Color(0.1f, 0.1f, 0.1f, 0.5f);
        Managers.cameraFXManager.ShadeLevel(.1f, darkerGrey);

        DoSlowdownTween(1, 0, .01f);
        Managers.physLibManager.ApplyTimeStepModifier(0);

        this.InvokeAsync(screamDelay, () =>
        {
            DoSlowdownTween(.3f, 1, 1);
            Managers.physLibManager.UseDefaultTimeStep();
            Managers.cameraFXManager.UnshadeLevel(.1f);

            // show the magic lines! 
            shooter.gameObject.GetComponent<GuideRenderer>().ActivateSonicBallShot(ballShotEffectDuration);

            // crack the screen as the final touch!!!
            DoScreenCrack();
        });
    }

    void DoScream(Vector3 startPosition, Vector3 endPosition, float sonicScreamWidth)
    {
        var boardZCoordinate = -1.0f;
        // lift this a bit so hit objects are above the level planes when the activate fires
        var screamStart = new Vector3(startPosition.x, startPosition.y, boardZCoordinate);
        var screamEnd = new Vector3(endPosition.x, endPosition.y, boardZCoordinate);
        var screamMagnitude = Vector3.Distance(screamStart, screamEnd);

        var midpointPosition = Vector3.Lerp(screamStart, screamEnd, .5f);

        // width not currently changing but I want to keep this around for testing flexibility
        var actualWidth = sonicScreamWidth;
        var halfWidth = actualWidth / 2;

        Vector3 thisShapeLocation = new Vector3();

        PhysWorld physWorld = Managers.physLibManager.GetWorld();

        List<PhysShape> allShapes = new List<PhysShape>(physWorld.GetActiveShapes());
        for (int i = 0, endIndex = allShapes.Count; i < endIndex; i++)
        {
            PhysShape shape = allShapes[i];
            PegglePhysicsComponent userData = shape.GetUserData() as PegglePhysicsComponent;
            if (userData != null)
            {
                thisShapeLocation.Set(userData.transform.position.x, userData.transform.position.y, boardZCoordinate);

                float combinedSize = halfWidth;
                if (shape is PhysShapeCircle && !(userData is Peg))
                {
                    // Obstacles can be circles with a radius reduction
                    // We need to add that to our combined radius, not subtract it!
                    combinedSize += (shape as PhysShapeCircle).GetRadius() - userData.radiusReductionForAreaEffects;
                }

                // This is a collision that we omitted before. Collision should be between scream line and collider, not enemy position and collider!
                if (distancePointLine(thisShapeLocation, screamStart, screamEnd) <= combinedSize)
                {
                    // hatch any eggs
                    EggHatcher egg = userData as EggHatcher;
                    if (egg != null && !egg.Hatched)
                    {
                        egg.Hatch();
                    }
                    else
                    {
                        // blow up any barrels
                        ExplodingBarrel barrel = userData as ExplodingBarrel;
                        if (barrel != null && !barrel.Exploded)
                        {
                            barrel.Explode();
                        }
                        else
                        {
                            // extinguish fire pits
                            FirePit fire = userData as FirePit;

                            if (fire != null && fire.hasKillLimit)
                            {
                                fire.Extinguish();
                            }
                            else
                            {
                                if (userData is Peg)
                                {
                                    userData.OnCollision(null);
                                    userData.OnCollision(null);
                                }
                                userData.OnCollision(null);
                            }
                        }
                    }
                }
            }
        }
    }

    // https://stackoverflow.com/questions/9368436/3d-distance-between-a-point-and-a-line-segment-how-to-handle-when-the-closest/9368592#9368592
    float distancePointLine(Vector3 point, Vector3 lineStart, Vector3 lineEnd)
    {
        return (projectPointLine(point, lineStart, lineEnd) - point).magnitude;
    }

    Vector3 projectPointLine(Vector3 point, Vector3 lineStart, Vector3 lineEnd)
    {
        // get vector from point on line to point in space
        Vector3 linePointToPoint = point - lineStart;
        Vector3 lineDirection = lineEnd - lineStart;
        float lineMagnitude = lineDirection.magnitude;

        Vector3 normalizedLineDirection = lineDirection;
        if (lineMagnitude > Mathf.Epsilon)
        {
            normalizedLineDirection /= lineMagnitude;
        }

        // Get point on line where straight line from 'point' is closest to the straight line defined by 'lineStart' and 'lineEnd'.
        float linePointDistance = Mathf.Clamp(Vector3.Dot(normalizedLineDirection, linePointToPoint), 0, lineMagnitude);

        // Get the closest point on the line.
        return lineStart + normalizedLineDirection * linePointDistance;
    }

    void DoSlowdownTween(float slowdownFrom, float slowdownTo, float time)
    {
        var hashParams = new Hashtable();
        hashParams.Add("from", slowdownFrom);
        hashParams.Add("to", slowdownTo);
        hashParams.Add("time", time);
        hashParams.Add("onupdate", "OnScreamSlowdownTweenUpdate");
        hashParams.Add("onupdatetarget", gameObject);
        iTween.ValueTo(gameObject, hashParams);
    }

    void OnScreamSlowdownTweenUpdate(float newSlowdownFactor)
    {
        Time.timeScale = Mathf.Lerp(0.25f, 1f, newSlowdownFactor);
    }

    void DoScreenCrack()
    {
        var screenCrackName = "screenCrackFade";
        iTween.StopByName(screenCrackName);

        if (_screenCrackSprite == null)
        {
            var screenCrackObject = UnityEngine.Object.Instantiate(screenCrackPrefab) as GameObject;
            var screenCrackTransform = screenCrackObject.transform;
            screenCrackTransform.parent = Managers.objectRegistry.levelObjectsTransform;
            screenCrackTransform.localPosition = screenCrackPrefab.transform.localPosition;

            _screenCrackSprite = screenCrackObject.GetComponent<tk2dTiledSprite>();
        }

        _screenCrackSprite.gameObject.SetActive(true);

        var hashParams = new Hashtable();
        hashParams.Add("name", screenCrackName);
        hashParams.Add("from", 1f);
        hashParams.Add("to", 0f);
        hashParams.Add("time", screenCrackDuration);
        hashParams.Add("onupdate", "OnScreenCrackFadeUpdate");
        hashParams.Add("onupdatetarget", gameObject);
        hashParams.Add("oncomplete", "OnScreenCrackFadeComplete");
        hashParams.Add("oncompletetarget", gameObject);
        iTween.ValueTo(gameObject, hashParams);
    }

    void OnScreenCrackFadeUpdate(float alpha)
    {
        var screenCrackColor = _screenCrackSprite.color;
        screenCrackColor.a = alpha;
        _screenCrackSprite.color = screenCrackColor;
    }

    void OnScreenCrackFadeComplete()
    {
        _screenCrackSprite.gameObject.SetActive(false);
    }
}
