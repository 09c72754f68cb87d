/*
 * Shows one slot of an item grid row. Setup fills the board, icon, enchant label, stack count,
 * star, gem and type icons from a GameItem and marks the slot Normal. MakeEmpty and MakeLock hide
 * all of these, turn off the collider and mark the slot Empty or Locked. slot_type is the state
 * that the Is... queries and OnDown read. OnDown and OnUp shrink the slot to 95% of the scale
 * saved in Start and then restore it. The reserved and disabled looks swap the shaders on board
 * and icon, and Update applies the reserved look once both renderers have a material.
 */
using UnityEngine;
using TelteLor.UI;
using TelteLor.Scene;
using TelteLor.Audio;
using TelteLor.MiniJSON;
using GarriNex.SandBox;

namespace GarriNex.MainUI
{
	public class UI_ItemSlot : MonoBehaviour
{
    public enum SlotType
    {
        Normal,
        Locked,
        AddSlot,
        StatOpen,
        StatClose,
        MoveToGuardian,
		Empty,
    }

    // icon_type of SetNotMyItem: 1 shows the not-my-item mark.
    public static class NotMyItemDeactiveType
    {
        public const byte Class = 1;
        /// <summary>
        /// Any icon_type other than Class, including this value and the default 0, makes
        /// SetNotMyItem hide both not_my_item and lock_icon.
        /// </summary>
        public const byte LvLimit = 2;
    }

    public UI_ItemGrid_Row	owner;

    public Collider			col;
    public MeshSprite		board;
    public MeshSprite		icon;
	public MeshSprite		selected;
    public MeshSprite		glass;
    public MeshSprite		new_item;
    public MeshSprite		not_my_item;
    public MeshSprite		lock_icon;
    public MeshSprite       equip_icon;

	public TextLabel		stock_count;
	public TextLabel		op_value;

	public MeshSprite		sold_out;
	public MeshSprite		single_star;
	public MeshSprite		gem_icon;
	public MeshSprite		type_icon;


	public Shader			disable_shader;
    public Shader		default_shader;
    public Shader		reserve_shader;

	[HideInInspector]
	public GameItem			game_item;

    public int[]			slot_params;

    protected SlotType		slot_type;
    /// <summary>
    /// Captured in Start, so OnDown and OnUp scale relative to the scale the slot had at that
    /// moment.
    /// </summary>
    protected Vector3		or_scale;

	/// <summary>
	/// Board texture that MakeEmpty applies.
	/// </summary>
	protected static string	ct_frame_empty = "smithy_slot_big";
	/// <summary>
	/// Board texture that MakeLock applies.
	/// </summary>
	protected static string	ct_frame_lock = "slot_empty";
	protected static string	ct_button_add_slot = "add_slot";
	protected static string	ct_button_status_open = "button_status_open";
	protected static string	ct_button_status_close = "button_status_close";
	protected static bool	common_texture_cached = false;

    /// <summary>
    /// Pending request set by SetSlotReserve(true). It is cleared once Update has applied the
    /// reserved look, so the look is applied only once.
    /// </summary>
    protected bool reserved_slot = false;

    protected void LoadCommonTextures()
    {
        if (common_texture_cached == true)
            return;
        common_texture_cached = false;
    }

    void Awake()
    {
        // The overlay marks start hidden and appear only when Setup or a Set... method turns them
        // on.
        if(new_item != null)
        {
            new_item.gameObject.SetActive(false);
        }
        if (equip_icon != null)
        {
            equip_icon.gameObject.SetActive(false);
        }
        if (not_my_item != null)
        {
            not_my_item.gameObject.SetActive(false);
        }
        if (lock_icon != null)
        {
            lock_icon.gameObject.SetActive(false);
        }
    }
    // Use this for initialization
    public virtual void Start()
    {
        or_scale = transform.localScale;

        if (selected != null)
        {
		    selected.gameObject.SetActive(false);
        }
	}

    // Update is called once per frame
    public virtual void Update()
    {
        // Waits until both board and icon have a shared material. It then applies half-transparent
        // white with reserve_shader and clears the flag so later frames skip this.
        if (reserved_slot && board.renderer.sharedMaterial != null && icon.renderer.sharedMaterial != null)
        {
            board.SetColor(new Color(1.0f, 1.0f, 1.0f, 0.5f));
            board.SetShader(reserve_shader);
            icon.SetColor(new Color(1.0f, 1.0f, 1.0f, 0.5f));
            icon.SetShader(reserve_shader);
            reserved_slot = false;
        }
    }

	public void SetupOnlyGameData(GameItem gi)
	{
		// Stores the item only; visuals and slot_type are left as they were.
		game_item = gi;
	}

    public virtual void Setup(GameItem gi)
    {
        game_item = gi;

        if (selected != null)
        {
            selected.gameObject.SetActive(false);
        }
        board.SetTexture(game_item.GetGradeTexture_Board(), AssetType.etc);

        icon.gameObject.SetActive(true);
        icon.SetTexture(game_item.GetIconTexturePath(), AssetType.etc);
        if (glass != null)
        {
            glass.gameObject.SetActive(true);
        }

        // EnchantedLevel 3 shows "+3"; 0 or below hides the label.
        if(game_item.EnchantedLevel > 0)
        {
            op_value.gameObject.SetActive(true);
            op_value.SetText("+" + game_item.EnchantedLevel.ToString());
        }
        else
        {
            op_value.gameObject.SetActive(false);
        }

        if(new_item != null)
        {
            // The new-item mark stays until the item is confirmed; OnSelected sets ConfirmedItem.
            if (game_item.ConfirmedItem == true)
            {
                new_item.gameObject.SetActive(false);
            }
            else
            {
                new_item.gameObject.SetActive(true);
            }
        }

        if(col != null)
        {
            col.enabled = true;
        }

		if(single_star != null)
		{
			short item_type = game_item.GetItemType();
			// With this patch applied, guardian pieces also get the star, whose repeat count is
			// set to the item's grade, as runes do.
			if(VersionConfig.IsPatchApplied("guardian_evolve"))
			{
				if(item_type == (short)ItemType.RUNE || item_type == StaticDataType.ItemType.GUARDIAN_PIECE)
				{
					single_star.gameObject.SetActive(true);
					single_star.SetRepeatCount(game_item.GetGrade());
				}
				else
				{
					single_star.gameObject.SetActive(false);
				}
			}
			else
			{
				if(item_type == (short)ItemType.RUNE)
				{
					single_star.gameObject.SetActive(true);
					single_star.SetRepeatCount(game_item.GetGrade());
				}
				else
				{
					single_star.gameObject.SetActive(false);
				}
			}
		}

		if(game_item.IsStackable() == true)
		{
			// The count shows only for stackable items above 1. "N0" formats it with group
			// separators in the current culture, for example 12,345.
			if(game_item.Count > 1)
			{
				stock_count.gameObject.SetActive(true);
				stock_count.SetText(game_item.Count.ToString("N0"));
			}
			else
			{
				stock_count.gameObject.SetActive(false);
			}
		}
		else
		{
			stock_count.gameObject.SetActive(false);
		}

		if(gem_icon != null)
		{
			// The gem icon comes from attachment index 1 and shows only while the socket slot is
			// open and holds an item.
			if(game_item.IsOpenSocketSlot() == true && game_item.GetAttachmentItem(1) != null)
			{
				gem_icon.gameObject.SetActive(true);
				gem_icon.SetTexture(game_item.GetAttachmentItem(1).GetIconTexturePath(), AssetType.etc);
			}
			else
			{
				gem_icon.gameObject.SetActive(false);
			}
		}

		if(type_icon != null)
		{
			// For these three item types, the frame comes from the ref item's available_class. A
			// null or empty name hides the icon.
			if(gi.GetItemType() == 31 || gi.GetItemType() == 30 || gi.GetItemType() == 16)
			{
				string type_texture_name = Guardian.GetGuardianTypeFrame(gi.GetRefItem().available_class);
				if(string.IsNullOrEmpty(type_texture_name) == true)
				{
					type_icon.gameObject.SetActive(false);			
				}
				else
				{
					type_icon.gameObject.SetActive(true);
					type_icon.SetTexture(type_texture_name, AssetType.etc);
				}
			}
			else
			{
				type_icon.gameObject.SetActive(false);					
			}
		}
        // slot_type is set last, so the IsNormal query reflects a completed Setup.
        slot_type = SlotType.Normal;
    }

    public virtual void OnSelected()
    {
        if (selected != null)
        {
            selected.gameObject.SetActive(true);
        }

        if(new_item != null)
        {
            // Confirming is stored on the GameItem, so a later Setup of the same item keeps the
            // new-item mark hidden. This happens only when new_item is assigned.
            game_item.ConfirmedItem = true;
            new_item.gameObject.SetActive(false);
        }
    }

    public virtual void OnDeselected()
    {
		if(selected != null)
		{
			selected.gameObject.SetActive(false);
		}
    }

    public virtual void OnDown()
    {
        // AddSlot slots do not shrink but still play the touch sound. OnUp restores or_scale for
        // every slot type.
        if (slot_type !=  SlotType.AddSlot)
        {
            transform.localScale = or_scale*0.95f;
        }
		SoundEffectModule.PlayFromResources("audio_common/battle@skill_button_touch", 0.0f);
    }

    public virtual void OnUp()
    {
        transform.localScale = or_scale;
    }

    public virtual void MakeEmpty()
    {
		LoadCommonTextures();

        // game_item is null after this, so code that reads it must check IsEmpty first.
        game_item = null;
        board.SetTexture(ct_frame_empty, AssetType.etc);

        icon.gameObject.SetActive(false);

        if (selected != null)
        {
            selected.gameObject.SetActive(false);
        }

		stock_count.gameObject.SetActive(false);
		op_value.gameObject.SetActive(false);
        if (glass != null)
        {
            glass.gameObject.SetActive(false);
        }
        if (col != null)
        {
            // With the collider off, the empty slot receives no touches until Setup turns it back
            // on.
            col.enabled = false;
        }
        slot_type = SlotType.Empty;

        if (new_item != null)
        {
            new_item.gameObject.SetActive(false);
        }

        if(single_star != null)
        {
            single_star.gameObject.SetActive(false);
        }

		if(gem_icon != null)
		{
			gem_icon.gameObject.SetActive(false);
		}

		if(type_icon != null)
		{
			type_icon.gameObject.SetActive(false);
		}
    }

	public virtual void MakeLock()
    {
		LoadCommonTextures();

        board.SetTexture(ct_frame_lock, AssetType.etc);

        icon.gameObject.SetActive(false);

        if (selected != null)
        {
            selected.gameObject.SetActive(false);
        }

		stock_count.gameObject.SetActive(false);
		op_value.gameObject.SetActive(false);
        if (glass != null)
        {
            glass.gameObject.SetActive(false);
        }

		if(gem_icon != null)
		{
			gem_icon.gameObject.SetActive(false);
		}

		if(type_icon != null)
		{
			type_icon.gameObject.SetActive(false);
		}

		if(single_star != null)
		{
			single_star.gameObject.SetActive(false);
		}

		// Unlike MakeEmpty, this keeps game_item and requires col to be assigned.
		col.enabled = false;
        slot_type = SlotType.Locked;
    }

    public virtual void MakeAddSlot()
    {
        slot_type = SlotType.AddSlot;
    }

    public virtual void MakeMovetoGuardian()
    {
        slot_type = SlotType.MoveToGuardian;
    }

    virtual public void MakeStatOpen()
    {
        slot_type = SlotType.StatOpen;
    }

    virtual public void MakeStatClose()
    {
        slot_type = SlotType.StatClose;
        // Closing stats also resets the revision of the stat description on the UI_Equip instance.
        UI_Equip.instance.stat_desc.ResetRevision();
    }

    public bool IsNormal()
    {
        return slot_type == SlotType.Normal;
    }

    public bool IsLocked()
    {
        // An Empty slot also counts as locked; use IsEmpty to tell the two apart.
        return slot_type == SlotType.Locked || slot_type == SlotType.Empty;
    }

    public bool IsEmpty()
    {
        return slot_type == SlotType.Empty;
    }

    public bool IsAddSlot()
    {
        return slot_type == SlotType.AddSlot;
    }

    public bool IsMoveToGuardian()
    {
        return slot_type == SlotType.MoveToGuardian;
    }

    public bool IsStatOpen()
    {
        return slot_type == SlotType.StatOpen;
    }

    public bool IsStatClose()
    {
        return slot_type == SlotType.StatClose;
    }

    public void SetSlotEnable(bool b)
    {
        // true turns the collider on and restores the default look through SetSlotReserve(false).
        // false swaps board and icon to disable_shader and leaves their colors as they were.
        col.enabled = b;
        if(b == true)
        {
            SetSlotReserve(false);
        }
        else
        {
            board.shader = disable_shader;
            icon.shader = disable_shader;
        }
    }

    public void SetNewItem(bool b)
    {
        // new_item must be assigned, because this method does not check it for null.
        new_item.gameObject.SetActive(b);
    }

    public void SetEquipMark(bool b)
    {
        if (equip_icon != null)
        {
            equip_icon.gameObject.SetActive(b);
        }
    }

    public void SetNotMyItem(bool b, byte icon_type = 0)
    {
        // Only Class lets b show or hide the mark. For other types b is ignored.
        if (icon_type == NotMyItemDeactiveType.Class)
        {
            if (not_my_item != null)
            {
                not_my_item.gameObject.SetActive(b);
            }
        }
        else
        {
            if (not_my_item != null)
            {
                not_my_item.gameObject.SetActive(false);
            }

            if (lock_icon != null)
            {
                lock_icon.gameObject.SetActive(false);
            }
        }
    }

    public void SetSlotReserve(bool b)
    {
        if(b == true)
        {
            reserved_slot = true;
            // Runs Update directly so the look applies at once when the materials are ready;
            // otherwise the next frame's Update tries again.
            Update();
        }
        else
        {
            reserved_slot = false;
            // Restores the default shader and opaque white on both board and icon.
            board.shader = default_shader;
            board.SetColor(new Color(1.0f, 1.0f, 1.0f, 1.0f));
            icon.shader = default_shader;
            icon.SetColor(new Color(1.0f, 1.0f, 1.0f, 1.0f));
        }
    }
}

}
