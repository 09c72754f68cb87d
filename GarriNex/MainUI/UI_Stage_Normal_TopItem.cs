/*
 * Places pooled copies of the top-item templates held by UI_Stage_Normal above a target. Each
 * Spawn takes a copy from the pool, activates it, and attaches it under the target through
 * ChildAttachData, which the attribute requires on the prefab. It returns the copy's
 * UI_Stage_Normal_TopItem component.
 */
using UnityEngine;

namespace GarriNex.MainUI
{
[RequireComponent(typeof(TelteLor.Scene.ChildAttachData))]
public class UI_Stage_Normal_TopItem : MonoBehaviour
{
    void Start()
    {
    }
	
	// Update is called once per frame
	void Update()
	{
	}
	
	public static UI_Stage_Normal_TopItem Spawn( Transform p_target)
	{
		Transform tr = TelteLor.Scene.Pool.Spawn( UI_Stage_Normal.instance.sub_top_item.transform );
		tr.gameObject.SetActive( true ) ;
		
		TelteLor.Scene.ChildAttachData.AttachToParent( p_target, tr ) ;
		return tr.GetComponent<UI_Stage_Normal_TopItem>() ;
	}
	
	public static UI_Stage_Normal_TopItem Spawn_Boss( Transform p_target)
	{
		Transform tr = TelteLor.Scene.Pool.Spawn( UI_Stage_Normal.instance.sub_top_item_boss.transform );
		tr.gameObject.SetActive( true ) ;
		
		TelteLor.Scene.ChildAttachData.AttachToParent( p_target, tr ) ;
		return tr.GetComponent<UI_Stage_Normal_TopItem>() ;
	}
}
}
