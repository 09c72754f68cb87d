/*
 * A slot in a horizontally scrolling deck-selection list that shows a skill, a guardian, or
 * nothing. Init empties it and applies a default board texture, and the two Setup overloads fill
 * it. Each Setup refuses content that conflicts with contain_lock_type. ShowAndHideSetup toggles
 * the shared sprites and labels for the chosen kind and clears the other reference, so at most one
 * of _skill and _guardian is held. The reg_state setter restyles the same sprites independently of
 * the content.
 */
using System;
using UnityEngine;

using GarriNex.SandBox;
using TelteLor.UI;
using TelteLor.Scene;

namespace GarriNex.MainUI
{
	public class UI_SelectDeck_Item : ScrollBoardItemH
	{
		/// <summary>
		/// invalid takes the zero value; non is what an empty slot uses, and ShowAndHideSetup
		/// handles invalid the same way.
		/// </summary>
		public enum ContainType
		{
			invalid = 0,
			non,
			guardian,
			skill
		}

		public enum RegState
		{
			registered = 0,
			reselect,
			overlapped,
			non,
		}

		public MeshSprite board = null;
		public MeshSprite icon = null;
		public MeshSprite glass = null;
		public MeshSprite register = null;
		public MeshSprite guardian_type = null;
		public MeshSprite guardian_class_type = null;
		public MeshSprite star = null;
		public TextLabel txt_enchant = null;
		public TextLabel txt_level = null;
		public TextLabel txt_name = null;

		SkillActive _skill = null;
		Guardian _guardian = null;
		PlayerCharacter _friend_pc = null;

		RegState _reg_state = RegState.non;
		public ContainType contain_type = ContainType.non;
		// 초기에 해당 타입으로 고정됩니다.
		// 이때는 달라지지 않습니다.
		public ContainType contain_lock_type = ContainType.non;

		/// <summary>
		/// reselect and registered show the register mark, while overlapped and non hide it.
		/// registered and overlapped draw grayscale with gray level text; reselect and non use the
		/// basic shader with white text. Shaders are looked up by name on every assignment.
		/// </summary>
		public RegState reg_state
		{
			get { return _reg_state; }
			set
			{
				_reg_state = value;
				switch (_reg_state)
				{
					case RegState.reselect:
					  {
						  if (register != null) register.gameObject.SetActive(true);
						  icon.SetShader(Shader.Find("DSCommon/UI/Basic"));
						  txt_level.SetColor(Color.white);
						  guardian_type.SetShader(Shader.Find("DSCommon/UI/Basic"));
						  star.SetShader(Shader.Find("DSCommon/UI/Basic"));
						  board.SetShader(Shader.Find("DSCommon/UI/Basic"));
					  }
						break;

					case RegState.registered:
					  {
						  if (register != null) register.gameObject.SetActive(true);
						  icon.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
						  txt_level.SetColor(Color.gray);
						  guardian_type.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
						  star.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
						  board.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
					  }
						break;

					case RegState.overlapped:
					  {
						  if (register != null) register.gameObject.SetActive(false);
						  icon.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
						  txt_level.SetColor(Color.gray);
						  guardian_type.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
						  star.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
						  board.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
					  }
						break;

					case RegState.non:
					  {
						  if (register != null) register.gameObject.SetActive(false);
						  icon.SetShader(Shader.Find("DSCommon/UI/Basic"));
						  txt_level.SetColor(Color.white);
						  guardian_type.SetShader(Shader.Find("DSCommon/UI/Basic"));
						  star.SetShader(Shader.Find("DSCommon/UI/Basic"));
						  board.SetShader(Shader.Find("DSCommon/UI/Basic"));
					  }
						break;
				}
			}
		}

		public SkillActive skill { get { return _skill; } }
		public Guardian guardian { get { return _guardian; } }
		public PlayerCharacter friend_pc { get { return _friend_pc; } }

		Texture default_board_tex = null;

		public void Awake ()
		{
			_friend_pc = null;
		}

		/// <summary>
		/// The guardian branch leaves icon and txt_enchant untouched, and the skill branch leaves
		/// icon untouched, because the matching Setup overload shows or hides them right after this
		/// call.
		/// </summary>
		void ShowAndHideSetup (ContainType type)
		{
			contain_type = type;
			switch (contain_type)
			{
				case ContainType.guardian:
					{
						_skill = null;

						guardian_type.gameObject.SetActive(true);
						star.gameObject.SetActive(true);

						txt_level.gameObject.SetActive(true);
					}
					break;

				case ContainType.skill:
					{
						_guardian = null;

						guardian_type.gameObject.SetActive(false);
						star.gameObject.SetActive(false);

						txt_enchant.gameObject.SetActive(false);
						txt_level.gameObject.SetActive(false);
					}
					break;

				// Any unlisted value, including invalid, falls through to the empty layout.
				default:
				case ContainType.non:
					{
						_skill = null;
						_guardian = null;

						icon.gameObject.SetActive(false);
						guardian_type.gameObject.SetActive(false);
						star.gameObject.SetActive(false);
						txt_enchant.gameObject.SetActive(false);
						txt_level.gameObject.SetActive(false);
					}
					break;
			}
		}

		/// <summary>
		/// Calling this with null keeps any board texture stored by an earlier call. So Setup(null)
		/// restores the same default that the first Init supplied.
		/// </summary>
		public void Init (Texture default_tex)
		{
			_guardian = null;
			_skill = null;
			ShowAndHideSetup(ContainType.non);
			// This puts the basic shaders back, so a previously grayed slot looks normal again
			// once it is empty.
			reg_state = RegState.non;
			if (register != null) register.gameObject.SetActive(false);

			if (default_tex != null)
			default_board_tex = default_tex;

			if (guardian_class_type != null)
				guardian_class_type.gameObject.SetActive(false);

			if (default_board_tex != null)
				board.SetTexture(default_board_tex);

			icon.gameObject.SetActive(false);
			txt_level.gameObject.SetActive(false);
			txt_enchant.gameObject.SetActive(false);
			star.gameObject.SetActive(false);
		}

		/// <summary>
		/// True only when neither content reference is set. _friend_pc is not considered.
		/// </summary>
		public bool IsEmpty ()
		{
			return _guardian == null && _skill == null;
		}

		public void SetLockContain (ContainType type)
		{
			contain_lock_type = type;
		}

		public void Setup (SkillActive sa)
		{
			if (sa == null)
			{
				Init(null);
				return;
			}

			// A null argument has already cleared the slot regardless of the lock. A non-null
			// skill on a slot locked to guardian returns here and leaves the existing content as
			// it was.
			if (contain_lock_type != ContainType.non && contain_lock_type != ContainType.skill)
				return;

			if (guardian_class_type != null)
				guardian_class_type.gameObject.SetActive(false);

			ShowAndHideSetup(ContainType.skill);

			_skill = sa;
			// The board always uses the grade-1 frame for skills.
			board.SetTexture(GameItem.GetGradeTexture_Board(1), AssetType.etc);
			icon.SetTexture(sa.GetIconTexturePath(), AssetType.etc);
			icon.gameObject.SetActive(true);
		}

		public void Setup(Guardian g)
		{
			if (g == null)
			{
				Init(null);
				return;
			}

			if (contain_lock_type != ContainType.non && contain_lock_type != ContainType.guardian)
				return;

			ShowAndHideSetup(ContainType.guardian);

			_guardian = g;
			// Guardians also get the grade-1 board frame. Their grade is shown through the star
			// count instead.
			board.SetTexture(GameItem.GetGradeTexture_Board(1), AssetType.etc);
			icon.SetTexture(_guardian.GetIconTexturePath(), AssetType.etc);
			icon.gameObject.SetActive(true);

			txt_level.SetText(MultiLangTable.GetString("GUARDIAN_DESC_ICON_LEVEL", guardian.Level.ToString()));
			guardian_type.SetTexture(g.GetTypeTextureName(), AssetType.etc);

			if (guardian_class_type != null)
			{
				guardian_class_type.SetTexture(Guardian.GetGuardianClassTypeFrame(g.GetGuardianClassType()), AssetType.etc);
				guardian_class_type.gameObject.SetActive(true);
			}

			// The star sprite repeats once per grade; for example, grade 3 draws three stars.
			star.SetRepeatCount(_guardian.GetGrade());
			// For example, EnchantedLevel 2 shows "+2", while 0 or less hides the label.
			if (g.EnchantedLevel > 0)
			{
				txt_enchant.gameObject.SetActive(true);
				txt_enchant.SetText(String.Format("+{0}", g.EnchantedLevel));
			}
			else
			{
				txt_enchant.gameObject.SetActive(false);
			}
		}

		public SkillActive GetSkillActive ()
		{
			return skill;
		}

		public Guardian GetGuardian ()
		{
			return guardian;
		}

		/// <summary>
		/// The friend character is stored separately from the skill or guardian content. Init does
		/// not reset it; only Awake does. The name is broken into text blocks, rebuilt as letters,
		/// and then truncated with an ellipsis to fit the label.
		/// </summary>
		public void SetFriendPC (PlayerCharacter pc_data)
		{
			_friend_pc = pc_data;
			if(txt_name != null)
			{
				txt_name.SetTextBlocks(TextLabel.MakeTextBlocks(pc_data.Name));
				txt_name.MakeLetters();
				txt_name.SetTextEllipsis();
			}
		}
	}
}
