/*
 * Creates the sound engine from the prefab on Awake unless an object tagged SoundEngine already
 * exists.
 */
using UnityEngine;

public class Audio_CreateSoundEngine : MonoBehaviour
{
	public GameObject SoundEnginePrefab;
	
	void Awake()
	{
        GameObject soundEngine = null;
        soundEngine = GameObject.FindGameObjectWithTag("SoundEngine");
        
		if( soundEngine == null )
		{
            Instantiate(SoundEnginePrefab);
        }
	}
}
