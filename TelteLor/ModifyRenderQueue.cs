/*
 * Sets the render queue of this object's renderer, or of every renderer beneath it, to queue_base
 * plus queue_offset, once in Awake and again in Reset. With use_shared it swaps each shared
 * material for one obtained from MatManager by shader, main texture and queue. It keeps those
 * materials in mat_list so OnDestroy can pass them to DiscardMaterial during play. Otherwise it
 * writes the queue directly onto the renderer's own material instances.
 */
using UnityEngine;
using System.Collections.Generic;

public class ModifyRenderQueue : MonoBehaviour {

	protected	List<Material>	mat_list = new List<Material>();
	/// <summary>
	/// TRANSLUCENT, NGUI and Transparent all equal 3000, so any of them gives the same queue once
	/// cast to int.
	/// </summary>
	public enum	QueueTag
	{
		None		= 0,
		Field		= 2450,
		TRANSLUCENT	= 3000,
		NGUI		= 3000,
		Background	= 1000,
		Geometry	= 2000,
		Transparent	= 3000,
		Overay		= 4000,			// TelteLor UI.QUEUE TAG
	}

	public		QueueTag	queue_base;
	public		int			queue_offset = 0;

	public		bool		children	= false;
	public		bool		use_shared 	= false;				// SharedMaterial & Materials 따로 수정.

	void Awake () {
		UpdateRenderQueue();
	}

	// Use this for initialization
	void Start () {

	}
	
	// Update is called once per frame
	void Update () {

	}
	
	/// <summary>
	/// Unity calls Reset in the editor when the component is added or reset, so the queue is
	/// reapplied then as well.
	/// </summary>
	public void Reset()
	{
		UpdateRenderQueue();
	}

	void OnDestroy()
	{
		// Materials are released only in play mode; destruction in edit mode leaves mat_list
		// untouched.
		if ( Application.isPlaying )
		{
			foreach( Material m in mat_list )
			{
				TelteLor.UI.MatManager.DiscardMaterial(m);
			}
			mat_list.Clear();
		}
	}

	void	UpdateRenderQueue()
	{
		// Example: Field with an offset of 5 gives 2455.
		int render_queue = (int) queue_base + queue_offset;
		if ( children )
		{
			// Passing true also collects renderers on inactive children.
			Renderer[]	rends = GetComponentsInChildren<Renderer>(true);
			foreach ( Renderer rend in rends )
			{
				if ( use_shared )
				{
					// The clone keeps the array length, and each slot is then replaced by the
					// material for the new queue.
					Material[]	new_mats = ((Material[]) rend.sharedMaterials.Clone());
					for( int	i=0;i<rend.sharedMaterials.Length;i++)
					{
						Material	mat	= rend.sharedMaterials[i];
						new_mats[i]	= TelteLor.UI.MatManager.Find_n_Create( mat.shader , mat.mainTexture , render_queue );
						mat_list.Add( new_mats[i]);
					}
					rend.sharedMaterials	= new_mats;
				}else
				{
					// Reading materials gives this renderer its own instances, so only this
					// renderer changes and nothing is added to mat_list.
					foreach ( Material mat in rend.materials )
					{
						mat.renderQueue = render_queue;
					}
				}
			}
		}else
		{
			Renderer rend = GetComponent<Renderer>();
			if ( rend != null )
			{
				if ( use_shared )
				{
					Material[]	new_mats = ((Material[]) rend.sharedMaterials.Clone());
					for( int	i=0;i<rend.sharedMaterials.Length;i++)
					{
						Material	mat	= rend.sharedMaterials[i];
						new_mats[i]	= TelteLor.UI.MatManager.Find_n_Create( mat.shader , mat.mainTexture , render_queue );
						mat_list.Add( new_mats[i]);
					}
					rend.sharedMaterials	= new_mats;
				}else
				{
					foreach ( Material mat in rend.materials )
					{
						mat.renderQueue = render_queue;
					}
				}
			}
		}
	}
}
