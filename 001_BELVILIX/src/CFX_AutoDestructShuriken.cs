/*
 * Removes or hides a particle effect once all particle systems under it have finished, checking
 * every half second, and can change the playback speed of all those systems on start.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(ParticleSystem))]
public class CFX_AutoDestructShuriken : MonoBehaviour
{
	public bool OnlyDeactivate;

	public float playbackSpeed = 1f;
	private List<ParticleSystem> list_ParticleSystem;
	public List<ParticleSystem> List_ParticleSystem
	{
		get
		{
			if (list_ParticleSystem == null)
			{
				list_ParticleSystem = new List<ParticleSystem>(gameObject.GetComponentsInChildren<ParticleSystem>());
			}
			return list_ParticleSystem;
		}
	}


	void Start()
	{
		// At speed 1 the child systems keep their own speeds.
		if (playbackSpeed != 1f)
		{
			foreach (ParticleSystem p in List_ParticleSystem)
			{
				p.playbackSpeed = playbackSpeed;
			}
		}
	}

	void OnEnable()
	{
		StartCoroutine("CheckIfAlive");
	}

	IEnumerator CheckIfAlive ()
	{
		while(true) 
        { 
            yield return new WaitForSeconds(0.5f); 
			// IsAlive(true) also counts child systems; the loop stops after one hide or destroy,
			// and OnEnable starts it again when the object is re-enabled.
			if (!GetComponent<ParticleSystem>().IsAlive(true))
			{
				if(OnlyDeactivate)
				{
							gameObject.SetActive(false);
				}
				else
					Destroy(this.gameObject);
				break;
			}
        }
    }
	
}
