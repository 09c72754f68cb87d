/*
 * Anchors status visuals on the object's own transform and starts no refresh of its own.
 */
using UnityEngine;

using GarriNex.SandBox;
using TelteLor.Scene;

namespace GarriNex.Field
{
	public class FieldStatusEffectManager_Guardian : FieldStatusEffectManager 
	{
		
		public override void Start()
		{
			base.Start();

			status_head_dummy = transform;
		}
		
		public override void Update()
		{
			base.Update();
		}
	}
}
