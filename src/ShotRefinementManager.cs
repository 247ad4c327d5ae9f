/*
 * Picks an aim angle by trying random angles near the shooter's current aim, simulating one ball
 * for each and scoring the pegs it would hit. RefineShot rotates the active shooter to each
 * candidate, because EvaluateShotAwesomeness simulates from the shooter's current rotation, and
 * records every candidate's angle and score in _shotsToCheck. GetShotAtFractionOfTotalQuality then
 * chooses from that list, and the shooter is either turned to the choice or put back where it was.
 * The list keeps growing across calls until ClearShotList empties it.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShotDetails 
{
	/// <summary>
	/// Z rotation in degrees, in the -180..180 range.
	/// </summary>
	public float angle;
	public float quality;

	public void Apply(Shooter shooter)
	{
		shooter.RotateTo(GetRotation(shooter));
	}

	public Quaternion GetRotation(Shooter shooter)
	{
		Quaternion currentRotation = shooter.GetRotation();
		Vector3 currentEuler = currentRotation.eulerAngles;
		Vector3 newEuler = new Vector3(currentEuler.x, currentEuler.y, angle);
		return Quaternion.Euler(newEuler);		
	}
}

public class ShotRefinementManager : MonoBehaviour
{
	public float singleArmorMultiplier;
	public float tripleArmorMultiplier;

	List<ShotDetails> _shotsToCheck = new List<ShotDetails>();

	public float bluePegWeight	= 1;
	public float greenPegWeight = 20;
	public float orangePegWeight = 10;
	public float purplePegWeight = 5;
	public float doubleArmorMultiplier = 0.5f;
	public float noOrangeMultiplier = 0.1f;
	
	private HashSet<MonoBehaviour> collisionObjectSet = new HashSet<MonoBehaviour>();
	private List<SexyVector2> collisionPoints = new List<SexyVector2>();

    public void ClearShotList()
    {
        _shotsToCheck.Clear();
    }

	/// <summary>
	/// The "total" is the highest quality in the list, and the target is fraction times it. The
	/// pick is the lowest-quality shot at or above the target. Example: qualities 4, 10, 7 with
	/// fraction 0.5 give a target of 5. The running value starts at 4, below target, so 10 is
	/// taken, then 7 replaces it, and the shot scoring 7 is returned.
	/// </summary>
	ShotDetails GetShotAtFractionOfTotalQuality(float fraction)
	{
		if(_shotsToCheck.Count == 0)
		{
			PDebug.LogError("Calculated shot list is empty");
			return null;
		}
		float totalQualityScore = 0;

		for(int i = 0; i < _shotsToCheck.Count; i++)
		{
			if(_shotsToCheck[i].quality > totalQualityScore)
			{
				totalQualityScore = _shotsToCheck[i].quality;
			}
		}

		float optimumScore = fraction * totalQualityScore;

		float optimumDifference = _shotsToCheck[0].quality;

		int optimumIndex = 0;

		for(int i = 0; i < _shotsToCheck.Count; i++)
		{
			float shotScore = _shotsToCheck[i].quality;

			if(optimumDifference >= optimumScore)
			{
				if(shotScore < optimumDifference && shotScore >= optimumScore)
				{
					optimumDifference = shotScore;
					optimumIndex = i;
				}
			}
			else
			{
                if (shotScore > optimumDifference)
                {
                    optimumDifference = shotScore;
                    optimumIndex = i;
                }
			}
		
		}

		return _shotsToCheck[optimumIndex];
		
	}

	public ShotDetails RefineShot(int iterations, float degreeRangeForShotRefinement, float fractionToChoose = 1.0f, bool applyImmediate = true)
	{
		Shooter shooter = Managers.objectRegistry.activeShooter;

		Quaternion currentRotation = shooter.GetRotation();

		float newDegrees = currentRotation.eulerAngles.z;

		// Brings the current z angle into -180..180 so the range clamp below compares like with
		// like.
		while(newDegrees > 180)
		{
			newDegrees -= 360;
		}
		while(newDegrees < -180)
		{
			newDegrees += 360;
		}


		float originalRotation = newDegrees;

		Vector3 eulerVector = currentRotation.eulerAngles;

		for(int i = 0; i < iterations; i++)
		{
			// Candidates come from a window centred on the starting angle and clamped to the
			// shooter's limits. Example: start 30, range 20, limit 80 gives 20..40.
			float minDegreesForRand = Mathf.Max(-1f * shooter.maxRotationDegrees, originalRotation - 0.5f * degreeRangeForShotRefinement);
			float maxDegreesForRand = Mathf.Min(shooter.maxRotationDegrees, originalRotation + 0.5f * degreeRangeForShotRefinement);

			newDegrees = Random.Range(minDegreesForRand, maxDegreesForRand);

			while(newDegrees > 180)
			{
				newDegrees -= 360;
			}
			while(newDegrees < -180)
			{
				newDegrees += 360;
			}
			Vector3 targetEulerAngles = new Vector3(eulerVector.x, eulerVector.y, newDegrees);

			Quaternion targetRotation = Quaternion.Euler(targetEulerAngles);


			// The shooter must actually be rotated before scoring, because the simulation reads
			// the active shooter's aim.
			shooter.RotateTo(targetRotation);
			float score = EvaluateShotAwesomeness();

			ShotDetails newShotInfo = new ShotDetails();
			newShotInfo.angle = newDegrees;
			newShotInfo.quality = score;

			_shotsToCheck.Add(newShotInfo);
		}

		ShotDetails selectedShot = GetShotAtFractionOfTotalQuality(fractionToChoose);
		if(applyImmediate)
		{
			selectedShot.Apply(shooter);
		}
		else
		{
			// Without applying, the shooter is returned to its rotation from before refinement.
			shooter.RotateTo(currentRotation);
		}
		return selectedShot;

	}
	
	public float EvaluateShotAwesomeness()
	{
		int maxCollisions = 100;
		float lowSimSpeed = 5.0f;
		
		collisionPoints.Clear();
		collisionObjectSet.Clear();
		
		int collisionCount;
		int orangePegHits = 0;

		// At most 100 collisions are simulated. The set gives each hit object once, so a peg
		// struck several times scores once.
		Managers.objectRegistry.activeShooter.SimulateOneBall(Time.fixedDeltaTime * Managers.physLibManager.timeStepMultiplier, lowSimSpeed, maxCollisions, collisionPoints, collisionObjectSet, out collisionCount,
                                                              true);
		
		float score = 0;

		HashSet<MonoBehaviour>.Enumerator objectEnumerator = collisionObjectSet.GetEnumerator();
		
		bool shotHitFirePit = false;
		
		// Scoring stops at the first fire pit enumerated. HashSet order is unspecified, so pegs
		// enumerated after the pit are not added.
		while(objectEnumerator.MoveNext() && !shotHitFirePit)
		{
			MonoBehaviour hitObject = objectEnumerator.Current;
			if (hitObject is FirePit)
			{
				shotHitFirePit = true;
			}
			else if (hitObject is Peg)
			{
				Peg pegHit = (Peg)hitObject;
				
				float pegValue = 0;
				
				switch(pegHit.type)
				{

				case Peg.Type.Default:
				{
					pegValue = bluePegWeight;
					break;
				}
                case Peg.Type.Green:
                {
					pegValue = greenPegWeight;
					break;
				}
                case Peg.Type.Red:
                {
					pegValue = orangePegWeight;
					// Only unarmored orange pegs count toward the no-orange penalty check.
					if(!pegHit.IsArmored)
					{
						orangePegHits++;
					}
					break;
				}
                case Peg.Type.Purple:
                {
					pegValue = purplePegWeight;
					break;
				}
				}

				if(pegHit.IsArmored)
				{
					switch(pegHit.armorType)
					{
					case Peg.ArmorType.Goop:
                    case Peg.ArmorType.HalfArmor:
						pegValue *= singleArmorMultiplier;
						break;
                    case Peg.ArmorType.GoopedHalfArmor: 
                    case Peg.ArmorType.FullArmor: 
						pegValue *= doubleArmorMultiplier;
						break;
                    case Peg.ArmorType.GoopedFullArmor: 
						pegValue *= tripleArmorMultiplier;
						break;
					}
				}

				score += pegValue;
			}
		}
		if(orangePegHits == 0)
		{
			// Shots that clear no orange peg are scaled down. With default weights, two blue pegs
			// and one unarmored orange score 12, while two blue alone score 0.2.
			score *= noOrangeMultiplier;
		}
		return score;
	}
}
