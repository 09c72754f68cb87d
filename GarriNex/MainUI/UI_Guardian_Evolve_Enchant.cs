/*
 * Popup panel for enchanting a guardian. Setup reads the record for the next enchant level to
 * decide how many material slots to show and what the gold cost is. The player fills those slots
 * from the guardian box, or taps a filled slot to remove it, and the enchant button only becomes
 * active once every shown slot holds a guardian. OnBtnEnchant checks gold, sends the request, and
 * plays effects from each material toward the target. It then calls Setup again for the following
 * level, or closes the panel when no further enchant is possible. The nested GuardainInfo shows
 * current stats beside a preview built on a temporary guardian one level higher, and MaterialInfo
 * keeps filled slots packed at the front.
 */
using UnityEngine;
using System.Collections;
using GarriNex.SandBox;
using GarriNex.Effect;
using TelteLor;
using TelteLor.UI;
using TelteLor.MiniJSON;
using TelteLor.Scene;
using System.Collections.Generic;

namespace GarriNex.MainUI
{
	public class UI_Guardian_Evolve_Enchant : PopupPanel
	{
		public ButtonControl	btn_enchant = null;
		public FrameBoard		board_btn_enchant = null;
		public ButtonControl	btn_close = null;


		public GuardainInfo		guardian_info = null;
		public MaterialInfo		material_info = null;
		/// <summary>
		/// Gold price of the next enchant level. It stays 0 when no record exists for that level,
		/// and the cost label then shows " -".
		/// </summary>
		int						need_cost = 0;
		public	TextLabel		txt_cost;

		static UI_Guardian_Evolve_Enchant _instance = null;
		public static bool IsVisible()
		{
			if( _instance == null ) return false;

			return _instance.gameObject.activeSelf;
		}
		public static UI_Guardian_Evolve_Enchant instance
		{
			get
			{
				// Created on first access from the "ui/UI_Guardian_Evolve_Enchant" resource
				// prefab. The object is activated before the InitSingleton message is sent, and
				// InitSingleton deactivates it again, so the panel stays hidden until Show is
				// called.
				if( _instance == null )
				{
					GameObject obj_bundle = (GameObject)Object.Instantiate( Resources.Load("ui/UI_Guardian_Evolve_Enchant", typeof( GameObject )) );
					obj_bundle.name = "UI_Guardian_Evolve_Enchant";
					_instance = obj_bundle.GetComponent<UI_Guardian_Evolve_Enchant>();

					if( _instance != null )
					{
						MainUI_AttachData.AttachToCamera( _instance );
						obj_bundle.SetActive(true);

						_instance.SendMessage("InitSingleton");

					}
				}

				return _instance;
			}
		}
		void	InitSingleton()
		{
			// Callbacks are bound by method name string, so renaming OnBtnEnchant or OnBtnClose
			// unbinds the buttons.
			btn_enchant.SetCallback( this.gameObject, "OnBtnEnchant" );
			btn_close.SetCallback( this.gameObject, "OnBtnClose" );

			this.gameObject.SetActive(false);
		}

		public void Show()
		{
			// Repeated calls while visible are ignored, so the fade-in and input layer are set
			// once per opening.
			if( this.gameObject.activeSelf == true ) return;

			UI_GuardianBoxV2.instance.TabSelectEnable(false);
			this.gameObject.SetActive(true);
			this.FadeIn();

			// The panel's input layer is taken from InputModule's current layer at the moment it
			// opens.
			BaseControl.SetInputLayer( this.transform, InputModule.layer );
		}

		public void Hide()
		{
			this.FadeOut();
		}

		/// <summary>
		/// On a fade-out, the object is deactivated only when the fade ends, and only then are the
		/// guardian box tabs re-enabled.
		/// </summary>
		void	OnFadeEnd( bool is_fade_out )
		{
			if( is_fade_out == true )
			{
                this.gameObject.SetActive(false);
				UI_GuardianBoxV2.instance.TabSelectEnable(true);
            }
		}

		public void		Setup( Guardian g )
		{
			UI_GuardianBoxV2.instance.TabSelectEnable(false);

			guardian_info.Setup(g);

			need_cost = 0;
			// Looks up the record for the level after the current one. With EnchantedLevel 2, it
			// reads record 3.
			RefGuardianEnchant.RefGuardianEnchant_Record  gcer = RefGuardianEnchant.GetInstance().Get( g.EnchantedLevel+1 );
			if( gcer != null )
			{
				// Slots shown are the record's material count minus the enchant points already
				// held, e.g. 4 - 1 = 3 slots. If no record exists, the material slots are left as
				// they were.
				material_info.Setup( gcer.material_count - g.EnchantPoint );

				need_cost = gcer.gold;
			}

			if( need_cost == 0 ) txt_cost.SetText(" -");
			else txt_cost.SetText( need_cost.ToString("N0") );


			UI_GuardianBoxV2.instance.SetShowType( UI_Guardian_BoardV2.ShowType.Enchant );
			RefreshButtonState();
		}

		public void		AddMaterial( Guardian g )
		{
			if( material_info.IsFullSlot() == true ) return;

			material_info.AddMaterial( g );

			RefreshButtonState();
		}

		public void		RefreshButtonState()
		{
			// Enchanting is allowed only when every shown slot holds a guardian. The grayscale
			// shader marks the disabled state.
			btn_enchant.btn_enable = material_info.IsFullSlot();

			if( btn_enchant.btn_enable == true )
			{
				board_btn_enchant.SetShader( Shader.Find("DSCommon/UI/Basic") );
			}
			else
			{
				board_btn_enchant.SetShader( Shader.Find("DSCommon/UI/Grayscale") );
			}
		}

		public bool			IsFullMaterial()
		{
			return material_info.IsFullSlot();
		}

		/// <summary>
		/// Runs every frame so taps on material slots can remove materials while the panel is open.
		/// </summary>
		void		Update()
		{
			base.Update();

			material_info.Process_Input();
		}

		/// <summary>
		/// Coroutine run by the enchant button. The gold check happens before LayerUp, and every
		/// path after LayerUp calls LayerDown exactly once, so input is unblocked whether the
		/// request fails, the panel closes or it stays open.
		/// </summary>
		IEnumerator OnBtnEnchant( ButtonControl b )
		{
			if( need_cost > GarriNexSandBox.instance.GetGameUserInfo().Gold )
			{
				Popup.UI_Popup.Spawn_NotEnoughMoney(MultiLangTable.GetString("POPUP_NOT_ENOUGH_GOLD"), UI_CashShop.Category_Type.Gold);
				yield break;
			}

			InputModule.LayerUp();

			// Uids and names are captured before the request because the material slots are
			// cleared later in this coroutine.
			long target_guardian_uid = guardian_info.target_guardian.GuardianUid;
			List<long> mat_uids = material_info.GetMatUids();
			string target_guardian_name = guardian_info.target_guardian.GetName_en();
			List<string> mat_guardian_names = material_info.GetMatGuardianEnNames();

			JsonDic result = new JsonDic();
			yield return	GarriNexSandBox.instance.EnchantGuardianV1Req( target_guardian_uid, mat_uids, result );

			if ( result.GetString("result")=="ok" )
			{
				foreach (string mat_name in mat_guardian_names) {
					GA_GarriNexEvent.WriteEvent_EnhancedGuardian(target_guardian_name, mat_name);
				}

				//코인 소모 로깅
				GA_GarriNexEvent.WriteEvent_Economy_UseGold(ContentsType.EnhanceGuardian, target_guardian_name, need_cost);




				// The transcendence effect is chosen when the target's enchanted level equals its
				// max enchantable level, read after the request returns.
				string effect_name = "ui_guardianenhance_resource";
				if( guardian_info.target_guardian.EnchantedLevel == guardian_info.target_guardian.MaxEnchantableLevel )
				{
					effect_name = "ui_guardianenhance_transcendence_us";
				}


				foreach( UI_Guardian_Item slot in material_info.materials )
				{
					if( slot.GetGuardian() != null )
					{		
						// Each spawn is awaited so ar.effect_result is filled before its position
						// and gravity target are set. Its gravity effects are pulled toward the
						// target slot.
						Effect_BasicParam.AsyncSpawnResult ar = new Effect_BasicParam.AsyncSpawnResult();					
						yield return		Effect_BasicParam.Spawn( effect_name, AssetType.etc, slot.board.transform, slot.board.transform, ar );
						Effect_BasicParam ebp = ar.effect_result;

						ebp.transform.localPosition = Vector3.zero;
											
						foreach( GravityEffect ge in ebp.gravity_effect )
						{
							ge.gravity_target = guardian_info.target_slot.board.transform;
						}
					}
				}


				// Lets the material effects play for 1.4 seconds before the slots are emptied. The
				// receive effect below is not awaited, and a 3-second wait follows before the
				// panel refreshes.
				yield return new WaitForSeconds( 1.4f );

				material_info.Clear();
				Effect_BasicParam.Spawn( "ui_guardianenhance_receive", AssetType.etc, guardian_info.effect_pivot, guardian_info.effect_pivot, null );

				yield return new WaitForSeconds( 3.0f );

				// Running Setup again recomputes cost and material slots for the level after the
				// new one.
				Setup(guardian_info.target_guardian);



				if( Guardian.CanEnchant(guardian_info.target_guardian) == false )
				{
					InputModule.LayerDown();
					OnBtnClose(null);
					yield break;
				}



			}
			else
			{
				InputModule.LayerDown();
				Popup.UI_Popup.Spawn_CommonSendReqError( result.GetString("result") );
				yield break;
			}

			InputModule.LayerDown();


		}
		/// <summary>
		/// Also called with null from OnBtnEnchant, since the button argument is not used.
		/// </summary>
		public void OnBtnClose( ButtonControl b )
		{
			this.Hide();

			UI_GuardianBoxV2.instance.TabSelectEnable(true);

			if( guardian_info.target_guardian != null ) UI_GuardianBoxV2.instance.equip_manager.RestoreSelection( guardian_info.target_guardian );

			UI_GuardianBoxV2.instance.ShowSummonAndEquip();
		}

		[System.Serializable]
		public class GuardainInfo
		{
			public	UI_Guardian_Item	target_slot = null;

			/// <summary>
			/// Read from the slot on each access, so it always reflects the guardian target_slot
			/// currently holds.
			/// </summary>
			public Guardian		target_guardian { get { return target_slot.GetGuardian(); } }

			public	TextLabel	txt_name;
			public	TextLabel	txt_level;
			public	TextLabel	txt_enchant;

			public	SpriteGauge exp_gauge;


			public	TextLabel	val_cost;
			public	TextLabel	val_force;
			public	TextLabel	val_shield;

			public	TextLabel	val_next_cost;
			public	TextLabel	val_next_force;
			public	TextLabel	val_next_shield;

			public	Transform	effect_pivot = null;

			Guardian			temp_guardian;

			public	void	Setup( Guardian g )
			{
				target_slot.Setup(g);

				txt_name.SetText( g.GetName() );
				exp_gauge.SetGauge( g.GetExpRatio() );

				txt_level.SetText( MultiLangTable.GetString("GUARDIAN_DESC_LEVEL", g.Level, g.MaxLevel ) );
				txt_enchant.gameObject.SetActive(false);

				exp_gauge.SetGaugeNow( g.GetExpRatio() );


				val_cost.SetText( g.GetCost().ToString("N0") );
				val_force.SetText( g.GetGuardianAttack().ToString("N0") );
				val_shield.SetText( g.GetGuardianShield().ToString("N0") );

				GameItem[] ai = g.GetEquipedItem();

				// Preview guardian with the same ref id, level and max level but EnchantedLevel+1.
				// The equipped items are copied with indices starting at 1, so the next-level
				// stats include equipment.
				temp_guardian = new Guardian();
				temp_guardian.MakeForTemp( g.RefId,g.Level, g.MaxLevel, g.EnchantedLevel+1 );

				short	idx = 1;
				foreach( GameItem item in ai )
				{
					temp_guardian.AddItem( idx, item );
					++idx;
				}


				val_next_cost.SetText( temp_guardian.GetCost().ToString("N0") );
				val_next_force.SetText( temp_guardian.GetGuardianAttack().ToString("N0") );
				val_next_shield.SetText( temp_guardian.GetGuardianShield().ToString("N0") );
			}
		}


		[System.Serializable]
		public class MaterialInfo
		{
			public	Texture		tx_empty_guardian;

			public	Vector3[]	mat_slot_poses;
			public	Transform	root_mat;
			public	UI_Guardian_Item[]	materials;


			/// <summary>
			/// Number of slots activated by the last Setup; Clear only walks this many.
			/// </summary>
			int		mat_count = 0;

			public	void		Setup( int mat_num )
			{
				mat_count = mat_num;

				// mat_num must be from 1 to mat_slot_poses.Length, e.g. 3 slots uses
				// mat_slot_poses[2]. Every slot is reset to the empty texture, and only the first
				// mat_count slots are activated.
				root_mat.localPosition = mat_slot_poses[ mat_count-1 ];

				for( int a=0; a<materials.Length; ++a )
				{
					if( a < mat_count )
					{
						materials[a].gameObject.SetActive(true);
					}
					else
					{
						materials[a].gameObject.SetActive(false);
					}
					materials[a].Init();
					materials[a].board.SetTexture( tx_empty_guardian );
				}
			}

			public	void		Clear()
			{
				// Each held guardian is released in the guardian box before its slot is emptied.
				for( int a=0; a<mat_count; ++a )
				{
					if( materials[a].GetGuardian() != null )
					{
						UI_GuardianBoxV2.instance.SetUseMatarialGuardian( materials[a].GetGuardian(), false );
					}
					materials[a].Init();
					materials[a].board.SetTexture( tx_empty_guardian );
				}
			}

			UI_Guardian_Item	FindSlot( Collider col )
			{
				foreach( UI_Guardian_Item slot in materials )
				{
					if( slot.col == col )
					{
						// A tap on an empty slot yields null, so Process_Input ignores it.
						if( slot.GetGuardian() == null ) return null;
						
						return slot;
					}
				}

				return null;
			}

			/// <summary>
			/// Compacts filled slots to the front. Guardians are collected in slot order, their
			/// slots emptied, then re-added to the first empty slots, so A, empty, C becomes A, C,
			/// empty. Re-adding marks each one as used again.
			/// </summary>
			void		RerangeMats()
			{
				List<Guardian>	mats = new List<Guardian>();
				foreach( UI_Guardian_Item slot in materials )
				{
					if( slot.GetGuardian() != null )
					{
						mats.Add( slot.GetGuardian() );

						slot.Init();
						slot.board.SetTexture( tx_empty_guardian );
					}
				}

				foreach( Guardian g in mats )
				{
					AddMaterial(g);
				}
			}

			/// <summary>
			/// Relies on active slots preceding inactive ones, as Setup arranges. The first
			/// inactive slot ends the check as full, and the first active empty slot returns false.
			/// With 3 of 5 slots active and all 3 filled, slot 3 is inactive, so the result is
			/// true.
			/// </summary>
			public bool			IsFullSlot()
			{
				foreach( UI_Guardian_Item slot in materials )
				{
					if( slot.gameObject.activeSelf == false ) return true;
					if( slot.GetGuardian() == null ) return false;
				}
				return true;
			}

			/// <summary>
			/// Takes the first empty slot without checking whether it is active, so the panel's
			/// AddMaterial checks IsFullSlot first. If no slot is empty, nothing happens.
			/// </summary>
			public void 		AddMaterial( Guardian g )
			{
				foreach( UI_Guardian_Item slot in materials )
				{
					if( slot.GetGuardian() == null )
					{
						slot.Setup(g);
						UI_GuardianBoxV2.instance.SetUseMatarialGuardian( g, true );
						break;
					}
				}
			}

			public void		Process_Input()
			{
				TouchData td = InputModule.SingleTouchDown();
				if( td != null )
				{
					Collider col= InputModule.HitCollider(td.pos);
					if( col != null )
					{
						UI_Guardian_Item slot = FindSlot(col);
						
						if( slot == null ) return;


						// Releases the guardian and stone marks in the box before emptying the
						// slot, then compacts the remaining materials.
						if( slot.GetGuardian() != null ) { UI_GuardianBoxV2.instance.SetUseMatarialGuardian( slot.GetGuardian(), false ); }
						if( slot.GetGuardianStone() != null ) { UI_GuardianBoxV2.instance.SetUseMatarialItem( slot.GetGuardianStone(), false ); }


						slot.Init();

						RerangeMats();
					}
				}
			}



			public int		GetMatCount()
			{
				int count = 0;
				foreach( UI_Guardian_Item slot in materials )
				{
					if( slot.GetGuardian() != null ) ++count;
				}

				return count;
			}

			public List<long>	GetMatUids()
			{
				List<long> uids = new List<long>();

				foreach( UI_Guardian_Item slot in materials )
				{
					if( slot.GetGuardian() != null ) uids.Add( slot.GetGuardian().GuardianUid );
				}

				return uids;
			}

			public List<string> GetMatGuardianEnNames()
			{
				List<string> names = new List<string>();

				foreach( UI_Guardian_Item slot in materials )
				{
					if( slot.GetGuardian() != null ) names.Add( slot.GetGuardian().GetName_en() );
				}

				return names;
			}

		}


	}
}
