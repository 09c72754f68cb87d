/*
 * Drives one cell of a guardian or item grid. A Setup overload fills its sprites and labels from a
 * Guardian or a GameItem, SetupForBook greys entries out by bCheck, and SetupNeedGuardian and
 * SetupNeedItem show requirements. Init, MakeLock and MakeAddSlot turn the cell into an empty,
 * locked or add-slot cell. The slot_type field records which kind was last applied, and IsLocked
 * reads it to decide whether OnDown reacts to a press. Update polls the shown guardian's revision
 * so each new revision triggers RefreshData once.
 */
using UnityEngine;
using TelteLor;
using TelteLor.Audio;
using TelteLor.UI;
using TelteLor.Scene;
using GarriNex.SandBox;
using GarriNex.Effect;

namespace GarriNex.MainUI
{
	public class UI_Guardian_Item : MonoBehaviour {
		/// <summary>
		/// Empty is set by Init and Locked by MakeLock; IsLocked treats both as locked, so neither
		/// reacts in OnDown, while AddSlot keeps OnDown's sound but skips the press-down shrink.
		/// </summary>
		public enum SlotType
		{
			Normal = 0,
			Locked = 1,
			AddSlot = 2,
			Empty = 3,
		};

		public UI_Guardian_Row owner;
		public UI_Guardian_RowV2 owner2;

		public Collider col;
		public MeshSprite board;
		public MeshSprite glass;
		public MeshSprite icon;
		public MeshSprite select;
		public MeshSprite icon_new;
		public MeshSprite registered;
		public MeshSprite type_frame;
		public MeshSpriteArray star;
		public MeshSprite single_star;
		public Texture frame_skill;
		public Texture frame_lock;
		public Texture frame_edge;
		public Texture img_add_slot;
		public TextLabel txt_level_max;
		public TextLabel txt_item_count;
		public TextLabel txt_enchanged_level;

		public Shader default_shader;
		public Shader reserve_shader;
		public Shader disable_shader;

		public bool discard_icon = false;
		/// <summary>
		/// Captured in Awake; OnDown scales to 95% of it and OnUp restores it, so a scale of 1 goes
		/// to 0.95 and back to 1 however often the cell is pressed.
		/// </summary>
		private Vector3 or_scale;
		/// <summary>
		/// Set only through SetSlotUseable and read through IsUseable; it changes shaders but not
		/// the collider or slot_type.
		/// </summary>
		private bool useable = true;
		public Effect.Effect_BasicParam change_ebp;
		/// <summary>
		/// Compared against Time.time in Update; once Time.time passes it, the change_ebp reference
		/// is dropped.
		/// </summary>
		public float change_ebp_destroy_time = 0;

		private RefGuardian.RefGuardian_Record ref_guardian = null;
		private Guardian guardian = null;
		private RefItems.RefItems_Record ref_item = null;
		/// <summary>
		/// The GameItem overload of Setup clears guardian and the Guardian overloads clear this, so
		/// after either Setup only one of the two is set.
		/// </summary>
		private GameItem guardian_stone = null;

		/// <summary>
		/// Last guardian.revision seen by Update; it is not reset when a new guardian is set, so a
		/// differing revision on the next frame triggers RefreshData.
		/// </summary>
		private int revision_id = 0;

		private SlotType slot_type = SlotType.Normal;

		void Awake()
		{
			or_scale = transform.localScale;
			if(col != null)
				col.enabled = true;

			// Starts board and icon on default_shader at full opacity.
			SetSlotReserve( false );

			if(board != null)
				board.Invalidate();
			if(icon != null)
				icon.Invalidate();

			guardian = null;
			guardian_stone = null;
		}

		void Start()
		{

		}

		void Update()
		{
			// Polls once per frame; a guardian whose revision changes several times between frames
			// causes only one RefreshData call.
			if(guardian != null && revision_id != guardian.revision)
			{
				revision_id = guardian.revision;
				RefreshData();
			}
			

			if(change_ebp != null)
			{
				// A board entering PreAppear destroys the effect object outright and zeroes the
				// timer.
				if(board.last_clip_state == ClipState.PreAppear)
				{
					GameObject.Destroy(change_ebp.gameObject);
					change_ebp = null;
					change_ebp_destroy_time = 0;
				}

				// Only the reference is dropped here; this line does not destroy the effect's
				// GameObject.
				if( change_ebp_destroy_time < Time.time )
					change_ebp = null;
			}
		}

		/// <summary>
		/// The row classes call this from their own OnPool_Despawn; it reactivates the GameObject
		/// and drops the icon texture only when discard_icon is set.
		/// </summary>
		public void OnPool_Despawn()
		{
			gameObject.SetActive(true);

			if(icon != null && discard_icon)
			{
				icon.DiscardTexture();
			}
		}

		/// <summary>
		/// Clears guardian_stone, looks up the reference record by RefId and resets board, icon and
		/// type_frame to default_shader. Stars, icon, type frame and the enchant label are filled
		/// only when that record exists. The new-badge follows confirmed_guardian, count and
		/// selection markers are hidden, the level label is shown and slot_type returns to Normal.
		/// </summary>
		public void Setup(Guardian g)
		{
			if(icon.gameObject.activeSelf == false)
				icon.gameObject.SetActive(true);

			if(type_frame.gameObject.activeSelf == false)
				type_frame.gameObject.SetActive(true);

			guardian_stone = null;
			guardian = g;
			ref_guardian = RefGuardian.GetInstance()._table_data[guardian.RefId];
			
			board.SetShader(default_shader);
			icon.SetShader(default_shader);
			type_frame.SetShader(default_shader);

			if (glass != null)
				glass.gameObject.SetActive(true);

			if (ref_guardian != null)
			{
				// Guardians use the grade-1 board texture; their grade is shown by the stars
				// instead.
				board.SetTexture(GameItem.GetGradeTexture_Board(1));

				// single_star takes precedence: a prefab with both star kinds shows only
				// single_star's repeat count.
				if(single_star != null)
				{
					single_star.gameObject.SetActive(true);
					single_star.SetRepeatCount( g.GetGrade() );
				}
				else if(star != null)
				{
					star.gameObject.SetActive(true);
					star.Setup ( g.GetGrade() );
				}

				icon.SetTexture(ref_guardian.icon);

				type_frame.SetTexture( Guardian.GetGuardianTypeFrame( g.GetGuardianType() ) );

				if(txt_enchanged_level != null)
				{
					// Example: EnchantedLevel 3 shows "+3"; 0 or below hides the label.
					if(g.EnchantedLevel > 0) {
						txt_enchanged_level.gameObject.SetActive(true);
						
						txt_enchanged_level.SetText( string.Format("+{0}", g.EnchantedLevel) );
					} else {
						txt_enchanged_level.gameObject.SetActive(false);
					}
				}
			}

			if (icon_new != null)
			{
				if (guardian.confirmed_guardian == true)
					icon_new.gameObject.SetActive(false);
				else
					icon_new.gameObject.SetActive(true);
			}

			if (txt_item_count != null)
			{
				txt_item_count.gameObject.SetActive(false);
			}

			if (registered != null)
				registered.gameObject.SetActive(false);

			if (select != null)
				select.gameObject.SetActive(false);

			ShowLevel( true );

			slot_type = SlotType.Normal;
		}

		/// <summary>
		/// Fills the cell for a collection view: glass and the new-badge are hidden, and bCheck
		/// picks default_shader or disable_shader for board, icon and stars. Unlike Setup it leaves
		/// slot_type unchanged.
		/// </summary>
		public void SetupForBook(Guardian g, bool bCheck)
		{
			icon.gameObject.SetActive(true);
			// The icon first gets the shader found by this name; the bCheck branch below replaces
			// it whenever a reference record exists.
			icon.SetShader( Shader.Find("DSCommon/UI/Basic") );

			guardian_stone = null;

			guardian = g;
			ref_guardian = RefGuardian.GetInstance()._table_data[guardian.RefId];
			
			if (icon_new != null)
				icon_new.gameObject.SetActive(false);

			if (glass != null)
				glass.gameObject.SetActive(false);

			if (txt_item_count != null)
			{
				txt_item_count.gameObject.SetActive(false);
			}

			if (registered != null)
				registered.gameObject.SetActive(false);

			if (type_frame != null)
			{
				type_frame.gameObject.SetActive(true);
				type_frame.SetTexture( Guardian.GetGuardianTypeFrame(g.GetGuardianType()) );
			}

			if (txt_level_max != null)
				ShowLevel( true );

			if(txt_enchanged_level != null)
			{
				if(g.EnchantedLevel > 0) {
					txt_enchanged_level.gameObject.SetActive(true);
					
					txt_enchanged_level.SetText( string.Format("+{0}", g.EnchantedLevel) );
				} else {
					txt_enchanged_level.gameObject.SetActive(false);
				}
			}

			if (select != null)
				select.gameObject.SetActive(false);

			// Returning here leaves the icon on the named Basic shader and the board with its
			// previous texture.
			if (ref_guardian == null)
				return;

			board.SetTexture(GameItem.GetGradeTexture_Board(1));

            if (single_star != null)
            {
                single_star.gameObject.SetActive(true);
                single_star.SetRepeatCount(g.GetGrade());
            }else if(star != null)
			{
				star.gameObject.SetActive(true);
				star.Setup ( g.GetGrade() );
			}


			icon.SetTexture(ref_guardian.icon);
			
			if(bCheck)
			{
			board.SetShader(default_shader);
			icon.SetShader(default_shader);
				if (star != null)
					star.SetShader(default_shader);
                if(single_star != null)
                    single_star.SetShader(default_shader);
			}
			else
			{
				board.SetShader(disable_shader);
				icon.SetShader(disable_shader);
				if (star != null)
					star.SetShader(disable_shader);
                if(single_star != null)
                    single_star.SetShader(disable_shader);
			}

		}

		/// <summary>
		/// Clears guardian, sets the type frame from the item's available_class for the listed
		/// piece and stone types, and fills board and icon from the item reference. Stars are
		/// chosen by item type and the guardian_evolve patch flag, then the count and enchant
		/// labels are set and slot_type returns to Normal.
		/// </summary>
		public void Setup(GameItem i)
		{
			icon.gameObject.SetActive(true);

			guardian = null;
			guardian_stone = i;

			switch( i.GetItemType() ) {
			case 30:
			case StaticDataType.ItemType.GUARDIAN_PIECE:
			case StaticDataType.ItemType.GROW_STONE:
				// An empty frame name hides type_frame rather than showing a blank texture.
				string class_frame = Guardian.GetGuardianTypeFrame( i.GetRefItem().available_class );

				if(string.IsNullOrEmpty( class_frame ) == true) {
					type_frame.gameObject.SetActive(false);
				} else {
					type_frame.gameObject.SetActive(true);
					type_frame.SetTexture( class_frame );
				}
				break;
			default:
				type_frame.gameObject.SetActive(false);
				break;
			}

			ref_item = RefItems.GetRefItem(i.RefId);

			// Items use the shader found by name rather than default_shader, replacing any shader
			// the icon had before.
			icon.SetShader( Shader.Find("DSCommon/UI/Basic") );

			if (glass != null)
				glass.gameObject.SetActive(true);

			if (ref_item != null)
			{
				board.SetTexture(i.GetGradeTexture_Board());
				icon.SetTexture( GameItem.GetIconTexture(ref_item) );
			}

			if (icon_new != null)
			{
				if (i.ConfirmedItem == true)
					icon_new.gameObject.SetActive(false);
				else
					icon_new.gameObject.SetActive(true);
			}

			if (registered != null)
				registered.gameObject.SetActive(false);

			if (select != null)
				select.gameObject.SetActive(false);

				// Unlike the Guardian overloads, star and single_star are handled independently
				// here, so a prefab with both shows both.
				if(star != null)
				{
					short item_type = guardian_stone.GetItemType();
					// With the guardian_evolve patch applied, runes and guardian pieces show grade
					// stars; without it only runes do.
					if( VersionConfig.IsPatchApplied( "guardian_evolve" ) )
					{
						if(item_type == (short)ItemType.RUNE ||
						   item_type == StaticDataType.ItemType.GUARDIAN_PIECE)
						{
							star.gameObject.SetActive(true);
							star.Setup( guardian_stone.GetGrade() );
						} else {
							star.gameObject.SetActive(false);
						}
					} else {
						if(item_type != (short)ItemType.RUNE)
						{
							star.gameObject.SetActive(false);
						} else {
							star.gameObject.SetActive(true);
							star.Setup( guardian_stone.GetGrade() );
						}
					}
				}

			if(single_star != null)
			{
				short item_type = guardian_stone.GetItemType();
				if( VersionConfig.IsPatchApplied( "guardian_evolve" ) )
				{
					if(item_type == (short)ItemType.RUNE ||
					   item_type == StaticDataType.ItemType.GUARDIAN_PIECE)
					{
						single_star.gameObject.SetActive(true);
						single_star.SetRepeatCount( guardian_stone.GetGrade() );
					} else {
						single_star.gameObject.SetActive(false);
					}
				} else {
					if(item_type != (short)ItemType.RUNE)
					{
						single_star.gameObject.SetActive(false);
					} else {
						single_star.gameObject.SetActive(true);
						single_star.SetRepeatCount( guardian_stone.GetGrade() );
					}
				}
			}

			// txt_item_count is used on every path here without a null check, so this overload
			// needs it assigned.
			if ( i.IsStackable() == true )
			{
				txt_item_count.SetText(i.Count.ToString());

				// A single stackable item hides the count; above 1 it uses N0 grouping, e.g. 1234
				// becomes "1,234" in a culture that groups with commas.
				if (i.Count > 1)
				{
					txt_item_count.gameObject.SetActive(true);
					txt_item_count.SetText(i.Count.ToString("N0"));
				}
				else
					txt_item_count.gameObject.SetActive(false);
			}
			else
				txt_item_count.gameObject.SetActive(false);

			// Items never show the level label.
			ShowLevel( false );

			if(txt_enchanged_level != null)
			{
				if(i.EnchantedLevel > 0) {
					txt_enchanged_level.gameObject.SetActive(true);
					
					txt_enchanged_level.SetText( string.Format("+{0}", i.EnchantedLevel) );
				} else {
					txt_enchanged_level.gameObject.SetActive(false);
				}
			}

			slot_type = SlotType.Normal;
		}

		/// <summary>
		/// Only the board texture (when tex is given) and the stars change; icon, labels and
		/// slot_type keep whatever an earlier setup left.
		/// </summary>
		public void SetupNeedGuardian(int need_grade, Texture tex)
		{
			if(tex != null)
				board.SetTexture( tex );
			
			if(single_star != null)
			{
				single_star.gameObject.SetActive(true);
				single_star.SetRepeatCount( need_grade );
			}
			else if(star != null)
			{
				star.gameObject.SetActive(true);
				star.Setup( need_grade );
			}
		}

		/// <summary>
		/// Shows have/need progress: have_count 2 and need_count 5 give "2/5" in red because 5 &gt;
		/// 2, while equal or higher have_count is white. guardian is not cleared here.
		/// </summary>
		public void SetupNeedItem(int need_count, int have_count, string icon_path, GameItem item)
		{
			guardian_stone = item;

			board.SetTexture( GameItem.GetGradeTexture_Light(1) );

			if(string.IsNullOrEmpty(icon_path) == false)
			{
				icon.SetTexture( icon_path );
				icon.gameObject.SetActive(true);
			}

			txt_item_count.gameObject.SetActive(true);

			if(need_count > have_count)
			{
				txt_item_count.SetColor(Color.red);
			}
			else
			{
				txt_item_count.SetColor(Color.white);
			}

			txt_item_count.SetText( string.Format("{0}/{1}", have_count, need_count) );
		}

		public void RefreshData()
		{
		}

		/// <summary>
		/// Locked and Empty cells ignore presses; AddSlot cells play the touch sound without
		/// shrinking, and other cells shrink to 95% of or_scale.
		/// </summary>
		public void OnDown()
		{
			if( IsLocked() )
				return;

			if(slot_type != SlotType.AddSlot)
			{
				transform.localScale = or_scale * 0.95f;
			}

			SoundEffectModule.PlayFromResources("audio_common/battle@skill_button_touch", 0);
		}

		/// <summary>
		/// Scale is restored before any check, so a press on any cell type always ends at or_scale;
		/// the later checks require a release on this cell's own collider.
		/// </summary>
		public void OnUp()
		{
			transform.localScale = or_scale;

			if (guardian == null)
				return;

			TouchData last_touch = InputModule.SingleTouchUp();

			if (last_touch == null) return;

			Collider hit_col = InputModule.HitCollider(last_touch.pos);
			if (hit_col == null || hit_col != col) return;
		}

		/// <summary>
		/// Marks the shown content as seen through confirmed_guardian or ConfirmedItem, and for
		/// items also calls the inventory's ResetRevision; select must be assigned.
		/// </summary>
		public void OnSelected()
		{
			select.gameObject.SetActive(true);
			if (guardian != null)
				guardian.confirmed_guardian = true;

			if(guardian_stone != null) 
			{
				guardian_stone.ConfirmedItem = true;
				UI_Inventory.instance.ResetRevision();
			}

			if (icon_new != null)
				icon_new.gameObject.SetActive(false);
		}

		public void OnDeselected()
		{
			select.gameObject.SetActive(false);
		}

		/// <summary>
		/// Blanks the cell: clears both data references, restores default shaders, hides every
		/// overlay and label, puts frame_edge on the board and resets the count colour that
		/// SetupNeedItem may have turned red. Empty counts as locked, so the cell then ignores
		/// OnDown.
		/// </summary>
		public void Init()
		{
			guardian = null;
			guardian_stone = null;

			board.SetShader(default_shader);
			icon.SetShader(default_shader);
			type_frame.SetShader(default_shader);

			icon.gameObject.SetActive(false);
			type_frame.gameObject.SetActive(false);

			if (icon_new != null)
				icon_new.gameObject.SetActive(false);

			if (txt_item_count != null)
			{
				txt_item_count.gameObject.SetActive(false);
			}

			if (txt_enchanged_level != null)
			{
				txt_enchanged_level.gameObject.SetActive(false);
			}

			if (star != null)
				star.gameObject.SetActive(false);

			if (select != null)
				select.gameObject.SetActive(false);

			if (registered != null)
				registered.gameObject.SetActive(false);

			if (glass != null)
				glass.gameObject.SetActive(false);

			board.SetTexture(frame_edge);

			if (txt_level_max != null)
				txt_level_max.gameObject.SetActive(false);

			if(single_star != null)
				single_star.gameObject.SetActive(false);

			if (txt_item_count != null)
			{
				txt_item_count.SetColor(Color.white);
			}

			slot_type = SlotType.Empty;
		}

		public Guardian GetGuardian()
		{
			return guardian;
		}

		public GameItem GetGuardianStone()
		{
			return guardian_stone;
		}

		/// <summary>
		/// Reserved cells draw board and icon with reserve_shader at half alpha; clearing restores
		/// default_shader and full alpha. It returns early if board or icon is missing, which
		/// covers Awake on prefabs without them.
		/// </summary>
		public void SetSlotReserve( bool b )
		{
			if (board == null || icon == null)
				return;

			if(b)
			{
				board.SetShader(reserve_shader);
				board.SetColor( new Color(1, 1, 1, 0.5f) );

				icon.SetShader(reserve_shader);
				icon.SetColor( new Color(1, 1, 1, 0.5f) );
			}
			else
			{
				board.SetShader(default_shader);
				board.SetColor( new Color(1, 1, 1, 1) );

				icon.SetShader(default_shader);
				icon.SetColor( new Color(1, 1, 1, 1) );
			}
		}

		public bool IsUseable
		{
			get { return useable; }
		}

		/// <summary>
		/// Changes shaders and the useable flag only; the collider stays enabled, unlike
		/// SetSlotEnable.
		/// </summary>
		public void SetSlotUseable( bool b) {
			useable = b;
			if(useable) {
				board.SetShader(default_shader);
				icon.SetShader(default_shader);
				type_frame.SetShader(default_shader);
			} else {
				board.SetShader(disable_shader);
				icon.SetShader(disable_shader);
				type_frame.SetShader(disable_shader);
			}
		}

		/// <summary>
		/// Enabling goes through SetSlotReserve(false), which resets board and icon but not
		/// type_frame, so a type_frame disabled earlier keeps disable_shader.
		/// </summary>
		public void SetSlotEnable( bool b )
		{
			if(col != null)
				col.enabled = b;

			if(b)
				SetSlotReserve(false);
			else {
				board.SetShader(disable_shader);
				icon.SetShader(disable_shader);
				type_frame.SetShader(disable_shader);
			}
		}

		/// <summary>
		/// The text is the localised GUARDIAN_DESC_ICON_LEVEL string with the guardian's level as
		/// its argument; with no guardian the label is hidden whatever b is.
		/// </summary>
		public void ShowLevel(bool b)
		{
			if (txt_level_max != null)
			{
				if(b && guardian != null)
				{
					txt_level_max.SetText( MultiLangTable.GetString("GUARDIAN_DESC_ICON_LEVEL", new object[] { guardian.Level.ToString() }) );
					txt_level_max.gameObject.SetActive(true);
				}
				else
				{
					txt_level_max.gameObject.SetActive(false);
				}
			}
		}

		/// <summary>
		/// Init runs first, so frame_lock replaces frame_edge and slot_type ends as Locked rather
		/// than Empty.
		/// </summary>
		public void MakeLock()
		{
			Init();
			board.SetTexture(frame_lock);
			slot_type = SlotType.Locked;
		}

		/// <summary>
		/// Changes only slot_type; sprites and labels stay as they were.
		/// </summary>
		public void MakeAddSlot()
		{
			slot_type = SlotType.AddSlot;
		}

		public SlotType GetSlotType()
		{
			return slot_type;
		}
		
		public bool IsNormal()
		{
			return slot_type == SlotType.Normal;
		}

		public bool IsLocked()
		{
			return slot_type == SlotType.Locked || slot_type == SlotType.Empty;
		}

		public bool IsAddSlot()
		{
			return slot_type == SlotType.AddSlot;
		}
	}
}
