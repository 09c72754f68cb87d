/*
 * Runs a color-matching board game while assets download, with a step machine that Update drives
 * every frame through a table of handlers. The player drags one block, and it swaps places with
 * each cell it crosses until release or a five-second timeout. Matched groups are then cleared one
 * per step, refilled from above, and checked again. Each cleared group feeds a per-color attack
 * slot, and the slots are doubled once per extra group and fired at the monster in turn. The
 * blocks array and match_check_table are flat grids indexed x + y * board_count_x that all these
 * steps share, and step_end_time times whichever step is active.
 */
using UnityEngine;
using System.Collections.Generic;
using TelteLor;
using Scene = TelteLor.Scene;
using GarriNex;

namespace GarriNex.TimeKiller
{
    public class TK_Control : MonoBehaviour
    {
        public TK_Block 					block_source;
		public TK_Block						block_shadow;

		public TK_AttackBlockEffect			attack_block_effect_source;
		public TK_AttackEffect				attack_effect_source;
		public TK_AttackDamageEffect		attack_damage_effect_source;

		public int							board_count_x;
		public int							board_count_y;
		public int							color_count;

		public Transform					board_root;
		public TelteLor.UI.Clipper			clipper;

		public Texture[]					tex_icons;
		public Texture[]					tex_boards;

		public AudioClip[]					attack_sounds;

		public TK_AttackSlot[]				attack_slots;

		public TK_Monster					monster;

		public TelteLor.UI.NumberTextLabel	score_label;

		public TelteLor.UI.ButtonControl	btn_end;
		public TelteLor.UI.SpriteGauge		progress_gauge;
		public TelteLor.UI.TextLabel		progress_txt;

		public static TK_Control 			instance = null;

		public TelteLor.UI.SpriteGauge		time_gauge;
		public Transform					time_tr;

		public AudioClip					a_match;
		public AudioClip					a_combo;
		public AudioClip[]					a_monster_spawns;

		[System.Serializable]
        public struct i_pos
        {
            public int x;
            public int y;
            public i_pos(int xx, int yy)
            {
                x = xx;
                y = yy;
            }
            
        }

        /// <summary>
        /// Six triples of offsets, each a straight line of three cells that includes (0,0): three
        /// horizontal placements, then three vertical ones. RefineMatch keeps a block only if one
        /// whole triple around it lies inside the group.
        /// </summary>
        public static i_pos[] patterns = new i_pos[]{ new i_pos(-2, 0), new i_pos(-1, 0), new i_pos(0, 0),
                                             new i_pos(-1, 0), new i_pos(0, 0), new i_pos(1, 0),
                                             new i_pos(0, 0), new i_pos(1, 0), new i_pos(2, 0),
                                             new i_pos(0, -2), new i_pos(0, -1), new i_pos(0, 0),
                                             new i_pos(0, -1), new i_pos(0, 0), new i_pos(0, 1),
                                             new i_pos(0, 0), new i_pos(0, 1), new i_pos(0, 2)
                                             };

		//state
		public enum Step
		{
			/// <summary>
			/// Update calls handles[(int)step], so this order must match the handler array built in
			/// Awake.
			/// </summary>
			NewGame, Wait, Move, Clean, Refill, Combo, Attack, RespawnMonster
		}

		Step _step;

		Step step
		{
			set {
				_step = value;
			}

			get {
				return _step;
			}
		}

		/// <summary>
		/// Holds the Time.time deadline for the timed steps Clean, Combo, Attack and
		/// RespawnMonster. Attack sets it to 0 to stop firing.
		/// </summary>
		float step_end_time;

		//process
		delegate void ProcessHandle();
		ProcessHandle[] handles;

        void Awake()
        {
            instance = this;

			// Listed in the same order as Step so that the enum value works as the array index.
			handles = new ProcessHandle[]{
				ProcessHandle_NewGame,
				ProcessHandle_Wait,
				ProcessHandle_Move,
				ProcessHandle_Clean,
				ProcessHandle_Refill,
				ProcessHandle_Combo,
				ProcessHandle_Attack,
				ProcessHandle_RespawnMonster
			};

			block_source.transform.parent = transform;
			block_source.gameObject.SetActive(false);

			block_shadow.transform.parent = transform;
			block_shadow.gameObject.SetActive(false);

			attack_effect_source.transform.parent = transform;
			attack_effect_source.gameObject.SetActive(false);

			attack_block_effect_source.transform.parent = transform;
			attack_block_effect_source.gameObject.SetActive(false);

			attack_damage_effect_source.transform.parent = transform;
			attack_damage_effect_source.gameObject.SetActive(false);

			time_tr.gameObject.SetActive(false);

			blocks = new TK_Block[board_count_x * board_count_y];
			match_check_table = new bool[board_count_x * board_count_y];

			foreach(TK_AttackSlot a in attack_slots)
			{
				a.gameObject.SetActive(false);
			}

			for(int x = 0 ; x < board_count_x ; x++)
			{
				for(int y = 0 ; y < board_count_y ; y++)
				{
					TK_Block b = MakeNewBlock();
					b.Setup(x, y, TelteLor.Util.IntRandom(0, color_count - 1));
					// Each block starts one board height above its cell and is then moved to its
					// cell. NewGame waits until no block reports IsMoving.
					b.Move(x, y + (board_count_y + 1), true);
					b.Move(x, y, false);
					blocks[y * board_count_x + x] = b;
					// Kept inactive until Start turns every block back on.
					b.gameObject.SetActive(false);
				}
			}

			step = Step.NewGame;
			attack_color_count = 0;
			total_combo_count = 0;

			score = 0;
			score_label.SetValueNow(0);

			// The end button reports to OnBtnEnd by method name. It stays hidden until
			// UpdateProgress sees the downloads complete.
			btn_end.SetCallback(gameObject, "OnBtnEnd");
			btn_end.gameObject.SetActive(false);

			next_progress_update = 0f;
        }

        void OnDestroy()
        {
            instance = null;
        }

		TK_Block MakeNewBlock()
		{
			Transform t = Scene.Pool.Spawn(block_source.transform);
			t.gameObject.SetActive(true);
			t.parent = board_root;

			TelteLor.UI.Clipper.Setup_R(t.gameObject, clipper);

			return t.GetComponent<TK_Block>();
		}

		TK_AttackBlockEffect MakeNewAttackBlockEffect()
		{
			Transform t = Scene.Pool.Spawn(attack_block_effect_source.transform);
			t.gameObject.SetActive(true);
			t.parent = board_root;

			return t.GetComponent<TK_AttackBlockEffect>();
		}

		TK_AttackEffect MakeNewAttackEffect()
		{
			Transform t = Scene.Pool.Spawn(attack_effect_source.transform);
			t.gameObject.SetActive(true);
			return t.GetComponent<TK_AttackEffect>();
		}

		TK_AttackDamageEffect MakeNewAttackDamageEffect()
		{
			Transform t = Scene.Pool.Spawn(attack_damage_effect_source.transform);
			t.gameObject.SetActive(true);
			return t.GetComponent<TK_AttackDamageEffect>();
		}

		public void DeleteBlock(TK_Block b)
		{
			b.gameObject.SetActive(false);
			Scene.Pool.Despawn(b.transform);
		}

		/// <summary>
		/// Does a linear scan and returns the first block containing the point, or null when the
		/// touch misses every block, which Wait ignores.
		/// </summary>
		public TK_Block PickBlock(Vector3 pos)
		{
			foreach(TK_Block b in blocks)
			{
				if (b.ContainsPoint(pos))
				{
					return b;
				}
			}

			return null;
		}

		public void SetBlock(int x, int y, TK_Block b)
		{
			if (x < 0 || y < 0 || x > board_count_x - 1 || y > board_count_y - 1)
			{
				Debug.LogError("x : " + x + " y : " + y);
			}
			blocks[x + y * board_count_x] = b;
		}

		public TK_Block GetBlock(int x, int y)
		{
			return blocks[x + y * board_count_x];
		}

		public int GetColor(int x, int y)
		{
			return GetBlock(x, y).GetColor();
		}

		//for Find Match
		bool[]				match_check_table;

		public void SetCheckAll(bool b)
		{
			for(int i = 0 ; i < board_count_x * board_count_y ; i++)
			{
				match_check_table[i] = b;
			}
		}

		public void SetCheck(int x, int y, bool b)
		{
			match_check_table[x + y * board_count_x] = b;
		}

		public bool GetCheck(int x, int y)
		{
			return match_check_table[x + y * board_count_x];
		}

        /// <summary>
        /// Clamps to the board so GetBlock never gets an out-of-range cell: on a 6-column board, x
        /// = -1 becomes 0 and x = 7 becomes 5.
        /// </summary>
        public void PointToPos(Vector3 pt, out int x, out int y)
        {
            block_source.PointToPos(pt, out x, out y);
            if (x < 0) x = 0;
            if (x > board_count_x - 1) x = board_count_x - 1;
            if (y < 0) y = 0;
            if (y > board_count_y - 1) y = board_count_y - 1;
        }

        float depth;
        
        public Vector3 MakeTouchPos(TelteLor.TouchData touch)
        {
			// Projects the touch at the control's screen depth into board space, then shifts it by
			// half a block on each axis before PickBlock and PointToPos use it.
			Vector3 pos = board_root.InverseTransformPoint(touch.ToWorldPoint_InvY(depth));
            pos.x += block_source.width / 2f;
            pos.y += block_source.height / 2f;
            return pos;
        }

        TK_Block[]			blocks;
		Vector3				last_pos;
		TK_Block            picked_block;

		/// <summary>
		/// While shown, the shadow is parented under board_root to mark the picked block's grid
		/// cell. HideShadow puts it back under the control.
		/// </summary>
		public void ShowShadow(int x, int y, int color)
		{
			block_shadow.gameObject.SetActive(true);
			block_shadow.transform.parent = board_root;
			block_shadow.Setup(x, y, color);
		}

		public void HideShadow()
		{
			block_shadow.gameObject.SetActive(false);
			block_shadow.transform.parent = transform;
		}

        void Start()
        {
			foreach(TK_Block b in blocks)
			{
				b.gameObject.SetActive(true);
			}

            // Screen-space depth of the control, which MakeTouchPos uses to turn touches into
            // world points.
            depth = Camera.main.WorldToScreenPoint(this.transform.position).z;
        }

		//foundmatch
		int total_del_block_count;
		/// <summary>
		/// Number of attack slots in use this turn. Slots 0 up to this count minus 1 each hold a
		/// different color.
		/// </summary>
		int attack_color_count;
		/// <summary>
		/// Number of groups cleared this turn, counted across every refill. It sets how many combo
		/// doublings follow.
		/// </summary>
		int total_combo_count;

        void Update()
        {
			handles[(int)step]();

			UpdateProgress();
        }

		private void ProcessHandle_NewGame()
		{
			bool all_stopped = true;

			foreach(TK_Block block in blocks)
			{
				if (block.IsMoving())
				{
					all_stopped = false;
					break;
				}
			}

			if (all_stopped)
			{
				step = Step.Wait;
			}
		}

		/// <summary>
		/// A touch that lands on a block starts the drag with a full timer. A touch that misses
		/// leaves the step at Wait.
		/// </summary>
		private void ProcessHandle_Wait()
		{
			TouchData td = InputModule.SingleTouchDown();
			if (td != null)
			{
				Vector3 pos = this.MakeTouchPos(td);

				picked_block = PickBlock(pos);
				last_pos = pos;

				if (picked_block != null)
				{
					picked_block.OnPicked(pos, time_tr);
					ShowShadow(picked_block.GetPosX(), picked_block.GetPosY(), picked_block.GetColor());

					time_tr.gameObject.SetActive(true);
					time_gauge.SetGaugeNow(1f);
					remain_move_time = 1f;
					step = Step.Move;
				}
			}
		}

		private void ProcessHandle_Move()
		{
			TouchData td = InputModule.SingleTouchMove();
			if (td != null)
			{
				Vector3 pos = this.MakeTouchPos(td);

				Vector3 delta = pos - last_pos;
				last_pos = pos;

				if (delta.magnitude > 0f)
				{
					int curX = picked_block.GetPosX();
					int curY = picked_block.GetPosY();
					picked_block.OnPickMove(delta);

                    int nextX, nextY;
                    PointToPos(pos, out nextX, out nextY);
                    // When the finger enters another cell, the block there moves into the picked
                    // block's old cell and both grid entries swap. The picked block keeps
                    // following the touch through OnPickMove.
                    if (curX != nextX || curY != nextY)
                    {
						TK_Block cur = GetBlock(nextX, nextY);
						cur.Move(curX, curY, false);
						SetBlock(curX, curY, cur);
						SetBlock(nextX, nextY, picked_block);
						picked_block.SetPos(nextX, nextY);

						block_shadow.SnapToTarget();
						block_shadow.Move(nextX, nextY, false);
					}
				}
			}

			// The timer drains by one fifth per second, so a drag from 1 lasts at most 5 seconds.
			remain_move_time -= Time.deltaTime / 5f;
			time_gauge.SetGauge(remain_move_time);

			td = InputModule.SingleTouchUp();
			// Either a release or the timer running out ends the drag and starts the clean chain.
			if (td != null || remain_move_time <= 0f)
			{
                picked_block.OnReleased();

				HideShadow();

				StartClean();

				time_tr.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Flood fill over same-color neighbours in four directions. match_check_table marks each
		/// visited cell, so each cell is visited at most once per search, and the caller must clear
		/// the table first.
		/// </summary>
		private void FindMatch(int x, int y, int color, List<TK_Block> b_list)
		{
			if (x < 0 || y < 0 || x > board_count_x - 1 || y > board_count_y - 1)
			{
				return;
			}

			if (GetCheck(x, y))
			{
				return;
			}

			SetCheck(x, y, true);

			TK_Block b = GetBlock(x, y);
			if (b == null)
			{
				return;
			}

			if (b.GetColor() != color)
			{
				return;
			}

			b_list.Add(b);

			FindMatch(x, y - 1, color, b_list);
			FindMatch(x, y + 1, color, b_list);
			FindMatch(x - 1, y, color, b_list);
			FindMatch(x + 1, y, color, b_list);
		}

		/// <summary>
		/// Keeps only blocks that lie in a straight run of three inside the group. For the group
		/// (2,2),(3,2),(4,2),(2,3), block (2,3) has no full triple, so only the three-block row
		/// survives.
		/// </summary>
		private void RefineMatch(List<TK_Block> b_list)
		{
			Dictionary<int, TK_Block> map = new Dictionary<int, TK_Block>();

			foreach(TK_Block b in b_list)
			{
				map.Add(b.GetPosX() + b.GetPosY() * board_count_x, b);
				b.SetCheck(false);
			}

			foreach(TK_Block b in b_list)
			{
				for(int i = 0 ; i < patterns.Length / 3 ; i++)
				{
					bool cond = true;
					for(int j = 0 ; j < 3 ; j++)
					{
						if (!map.ContainsKey(b.GetPosX() + patterns[i * 3 + j].x + (b.GetPosY() + patterns[i * 3 + j].y) * board_count_x))
						{
							cond = false;
							break;
						}
					}

					if (cond)
					{
						b.SetCheck(true);
						break;
					}
				}
			}

			// The list is rebuilt from the map, so its order follows the dictionary, not the flood
			// fill.
			b_list.Clear();

			foreach(TK_Block b in map.Values)
			{
				if (b.GetCheck())
				{
					b_list.Add(b);
				}
			}
		}

		private void StartClean()
		{
			total_del_block_count = 0;
			CleanSingle();
		}

		/// <summary>
		/// Scans column by column and removes only the first group that still has 3 or more blocks
		/// after refining. Clean then calls this again after 0.2 s, until no group is left and the
		/// refill runs.
		/// </summary>
		private void CleanSingle()
		{		
			List<TK_Block> b_list = new List<TK_Block>();

			bool b_break = false;
			for(int i = 0 ; i < board_count_x ; i++)
			{
				for(int j = 0 ; j < board_count_y ; j++)
				{
					TK_Block b = GetBlock(i, j);
					if (b == null)
					{
						continue;
					}

					SetCheckAll(false);
					b_list.Clear();
					FindMatch(i, j, b.GetColor(), b_list);

					RefineMatch(b_list);

					if (b_list.Count >= 3)
					{
						b_break = true;
						break;
					}
				}

				if (b_break)
				{
					break;
				}
			}

			if (b_list.Count < 3)
			{
				RefillBlocks_n_StartWait();
			}
			else
			{
				foreach(TK_Block b in b_list)
				{
					SetBlock(b.GetPosX(), b.GetPosY(), null);
					b.StartDelete();
					total_del_block_count += b_list.Count;
				}

				TelteLor.Audio.SoundEffectModule.Play(a_match);

				SpawnAttackBlockEffect(b_list);

				// Each cleared group adds one, including groups found after a refill in the same
				// turn.
				total_combo_count++;
				step = Step.Clean;
				step_end_time = Time.time + 0.2f;
			}
		}

		/// <summary>
		/// Same-color groups add to one shared slot, and a new color takes the next unused slot.
		/// The effect starts at the average local position of the group and carries 10 per block,
		/// so 4 blocks carry 40.
		/// </summary>
		private void SpawnAttackBlockEffect(List<TK_Block> b_list)
		{
			int color = b_list[0].GetColor();

			TK_AttackSlot slot = null;

			for(int i = 0 ; i < attack_color_count ; i++)
			{
				if (attack_slots[i].GetColor() == color)
				{
					slot = attack_slots[i];
					break;
				}
			}

			if (slot == null)
			{
				slot = attack_slots[attack_color_count];
				attack_color_count++;
			}

			Vector3 pos = Vector3.zero;
			foreach(TK_Block b in b_list)
			{
				pos += b.transform.localPosition;
			}
			pos /= (float)b_list.Count;

			int attack = b_list.Count * 10;

			TK_AttackBlockEffect e = MakeNewAttackBlockEffect();
			e.SpawnEffect(pos, slot, attack, color);
		}

		/// <summary>
		/// A zero count means the pass found nothing after a refill, or nothing right after the
		/// drag, so the chain ends and the combo step begins. Only whether this count is zero is
		/// read here.
		/// </summary>
		private void RefillBlocks_n_StartWait()
		{
			if (total_del_block_count == 0)
			{
				StartCombo();
				return;
			}

			for(int x = 0 ; x < board_count_x ; x++)
			{
				int drop_count = 0;
				// Walks up from row 0 and counts the empty cells below each block, then moves the
				// block down by that many. In a 5-row column with holes at rows 1 and 3, row 2
				// drops to 1 and row 4 drops to 2.
				for(int y = 0 ; y < board_count_y ; y++)
				{
					TK_Block b = GetBlock(x, y);
					if (b == null)
					{
						drop_count++;
						continue;
					}

					if (drop_count == 0)
					{
						continue;
					}

					SetBlock(x, b.GetPosY() - drop_count, b);
					b.Move(x, b.GetPosY() - drop_count, false);
				}

				for(int i = 0 ; i < drop_count ; i++)
				{
					TK_Block b = MakeNewBlock();
					// New blocks fill the top drop_count cells, starting above the board. In the
					// example, two blocks start at rows 5 and 6 and fall to rows 3 and 4. Every
					// cell gets written again, so the old positions need no clearing.
					b.Setup(x, board_count_y - drop_count + i, TelteLor.Util.IntRandom(0, color_count - 1));
					b.Move(x, board_count_y + i, true);
					b.Move(x, board_count_y - drop_count + i, false);
					SetBlock(x, board_count_y - drop_count + i, b);
				}
			}

			step = Step.Refill;
		}
		
		private void ProcessHandle_Clean()
		{
			if (Time.time >= step_end_time)
			{
				CleanSingle();
			}
		}

		private void ProcessHandle_Refill()
		{
			bool all_stopped = true;

			foreach(TK_Block block in blocks)
			{
				if (block.IsMoving())
				{
					all_stopped = false;
					break;
				}
			}

			if (all_stopped)
			{
				StartClean();
			}
		}

		/// <summary>
		/// Without any used slot the turn simply returns to Wait. Otherwise the first combo tick
		/// comes after 0.25 s.
		/// </summary>
		private void StartCombo()
		{
			if (attack_color_count == 0)
			{
				step = Step.Wait;
			}
			else
			{
				step = Step.Combo;
				step_end_time = Time.time + 0.25f;

				remain_combo_count = total_combo_count;
			}
		}

		int remain_combo_count;

		/// <summary>
		/// Each tick lowers the counter, and every tick except the last doubles all used slots.
		/// With 3 groups cleared, the ticks double twice, so a slot holding 40 reaches 160 before
		/// the attack starts.
		/// </summary>
		private void ProcessHandle_Combo()
		{
			if (Time.time >= step_end_time)
			{
				remain_combo_count--;
				if (remain_combo_count <= 0)
				{
					StartAttack();
				}
				else
				{
					for(int i = 0 ; i < attack_color_count ; i++)
					{
						attack_slots[i].AddCombo();						
					}
					step = Step.Combo;
					step_end_time = Time.time + 0.3f;

					TelteLor.Audio.SoundEffectModule.Play(a_combo);
				}
			}
		}

		private void StartAttack()
		{
			if (attack_color_count == 0)
			{
				step = Step.Wait;
			}
			else
			{
				step = Step.Attack;
				step_end_time = Time.time + 0.1f;
				cur_attack_index = 0;
			}
		}

		int cur_attack_index;

		private void SpawnAttackEffect(TK_AttackSlot target_slot, bool is_last)
		{
			TK_AttackEffect e = MakeNewAttackEffect();
			e.transform.parent = target_slot.transform.parent;
			e.transform.localPosition = target_slot.transform.localPosition;
			e.Spawn(target_slot.GetAttack(), is_last);
		}

		/// <summary>
		/// Every 0.1 s one slot fades and fires its total, in slot order, and the last one is
		/// flagged. Once all have fired, the zero deadline stops this handler, and the step stays
		/// Attack until OnAttackEnd changes it.
		/// </summary>
		private void ProcessHandle_Attack()
		{
			if (step_end_time != 0f && Time.time >= step_end_time)
			{
				attack_slots[cur_attack_index].Hide();
				SpawnAttackEffect(attack_slots[cur_attack_index], cur_attack_index == attack_color_count - 1);

				cur_attack_index++;
				if (cur_attack_index >= attack_color_count)
				{
					attack_color_count = 0;
					total_combo_count = 0;
					step_end_time = 0f;
				}
				else
				{
					step_end_time = Time.time + 0.1f;
				}
			}
		}

		/// <summary>
		/// A dead monster is respawned, and the game waits 1 s in RespawnMonster before input
		/// resumes.
		/// </summary>
		public void OnAttackEnd()
		{
			if (monster.IsDead())
			{
				monster.Respawn();
				step = Step.RespawnMonster;
				step_end_time = Time.time + 1f;
			}
			else
			{
				step = Step.Wait;
			}
		}

		public void SpawnDamageEffect(int damage)
		{
			TK_AttackDamageEffect e = MakeNewAttackDamageEffect();
			e.transform.parent = monster.transform;

			float d = 0.4f;
			// Places the number at a random offset within 0.4 of the monster's origin on each
			// axis, and a random attack sound plays with it.
			e.transform.localPosition = new Vector3(Random.Range(-d, d), Random.Range(-d, d), 0f);
			e.Spawn(damage);

			TelteLor.Audio.SoundEffectModule.Play(TelteLor.Util.RandomSelect(attack_sounds));
		}

		private void ProcessHandle_RespawnMonster()
		{
			if (Time.time >= step_end_time)
			{
				step = Step.Wait;
			}
		}

		int score;
		public void AddScore(int s)
		{
			score += s;
			score_label.SetValue(score, 10);
		}

	    public void OnBtnEnd(TelteLor.UI.ButtonControl b)
		{
			Hide();
		}

		public void Show()
		{
			gameObject.SetActive(true);
			TelteLor.UI.AlphaFader af = GetComponent<TelteLor.UI.AlphaFader>();
			af.FadeIn();
		}

		public void Hide()
		{
			TelteLor.UI.AlphaFader af = GetComponent<TelteLor.UI.AlphaFader>();
			af.FadeOut();
		}

		/// <summary>
		/// After the fade-out, this notifies StartupControl and destroys the whole object, and
		/// OnDestroy then clears instance.
		/// </summary>
		public void OnFadeEnd(bool is_fade_out)
		{
			if (is_fade_out)
			{
				StartupControl.instance.OnTimeKillerEnd();
				GameObject.Destroy(this.gameObject);
			}
		}

		float remain_move_time;

		float next_progress_update;
		/// <summary>
		/// Runs at most once every 0.05 s. The first update after the downloads complete only
		/// reveals the end button, and later calls keep refreshing the text and gauge.
		/// </summary>
		void UpdateProgress()
		{
			if (Time.time < next_progress_update)
			{
				return;
			}
			next_progress_update = Time.time + 0.05f;

			TelteLor.Scene.AssetManager asset_manager = TelteLor.Scene.AssetManager.GetInstance();
			if (asset_manager == null)
			{
				return;
			}

			if (asset_manager.IsComplete() && !btn_end.gameObject.activeSelf)
			{
				btn_end.gameObject.SetActive(true);
				return;
			}

			progress_txt.SetText(asset_manager.GetCurrentDownloadDesc());

			float new_progress = asset_manager.GetCurrentProgress() / 100f;
			// A drop in progress is shown at once, and a rise goes through SetGauge instead.
			if (progress_gauge.cur_gauge > new_progress)
			{
				progress_gauge.SetGaugeNow(new_progress);
			}
			else
			{
				progress_gauge.SetGauge(new_progress);
			}
		}

		/// <summary>
		/// Needs a "ui_root" child under the main camera, and does nothing without one. It loads
		/// the prefab from Resources, attaches it there and fades it in.
		/// </summary>
		public static void Spawn()
		{
            Transform parent = Camera.main.transform.Find("ui_root");
            if (parent == null)
            {
                return;
            }

			GameObject prefab = (GameObject)GameObject.Instantiate(Resources.Load("ui/TimeKiller", typeof(GameObject)));
			if (prefab == null)
			{
				return;
			}

			Scene.ChildAttachData.AttachToParent(parent, prefab.transform);

			TK_Control control = prefab.GetComponent<TK_Control>();

			control.Show();
		}
    }
}
