/*
 * Holds one mini game tile: a colour index and a grid cell, drawn with textures from
 * TK_Control.instance. The cell maps to a local position by width and height, and Update slides
 * the block toward that target each frame unless a drag has picked it. While picked, the block
 * moves by touch deltas and drags a follow transform along; release sends it back to its stored
 * cell. Deleting fades it out, then asks TK_Control to despawn it.
 */
using UnityEngine;

namespace GarriNex.TimeKiller
{
	// A mini game block: a colour and a cell; it slides to its cell unless picked.
	public class TK_Block : MonoBehaviour
	{
		public float width = 1f;
		public float height = 1f;
		public float move_speed = 10f;

		public Renderer icon;
		public Renderer board;

		protected Transform tr;
		protected Vector3 cur_pos;
		protected Vector3 target_pos;
		protected int color;

		int pos_x;
		int pos_y;
		bool check;
		bool picked;
		Transform follow_tr;

		public void Setup(int x, int y, int c)
		{
			tr = transform;
			SetColor(c);
			check = false;
			picked = false;
			Move(x, y, true);

			TelteLor.UI.AlphaFader af = GetComponent<TelteLor.UI.AlphaFader>();
			if (af != null)
			{
				af.SetFadeIn();
			}
		}

		public void SetColor(int c)
		{
			color = c;
			if (TK_Control.instance == null)
			{
				return;
			}
			// A colour index past the end of either texture array leaves that renderer's texture
			// unchanged.
			if (icon != null && c < TK_Control.instance.tex_icons.Length)
			{
				icon.material.mainTexture = TK_Control.instance.tex_icons[c];
			}
			if (board != null && c < TK_Control.instance.tex_boards.Length)
			{
				board.material.mainTexture = TK_Control.instance.tex_boards[c];
			}
		}

		public int GetColor()
		{
			return color;
		}

		Vector3 CellToLocal(int x, int y)
		{
			// Cell (2, 3) with width and height 1 gives (2, 3, 0).
			return new Vector3(x * width, y * height, 0f);
		}

		// Sets the cell; at_once places the block there, otherwise it slides there.
		public void Move(int x, int y, bool at_once)
		{
			if (tr == null)
			{
				tr = transform;
			}
			SetPos(x, y);
			target_pos = CellToLocal(x, y);
			if (at_once)
			{
				SnapToTarget();
			}
		}

		public void SetPos(int x, int y)
		{
			pos_x = x;
			pos_y = y;
		}

		public int GetPosX()
		{
			return pos_x;
		}

		public int GetPosY()
		{
			return pos_y;
		}

		public void SnapToTarget()
		{
			cur_pos = target_pos;
			tr.localPosition = cur_pos;
		}

		public bool IsMoving()
		{
			return cur_pos != target_pos;
		}

		// pt is in board space shifted by half a cell, as TK_Control.MakeTouchPos gives it.
		public bool ContainsPoint(Vector3 pt)
		{
			// Half-open bounds, so a point on a shared edge falls in only one block.
			return pt.x >= cur_pos.x && pt.x < cur_pos.x + width && pt.y >= cur_pos.y && pt.y < cur_pos.y + height;
		}

		public void PointToPos(Vector3 pt, out int x, out int y)
		{
			// Floors rather than truncates, so points left of or below the board give negative
			// cells, which TK_Control.PointToPos clamps.
			x = Mathf.FloorToInt(pt.x / width);
			y = Mathf.FloorToInt(pt.y / height);
		}

		public void OnPicked(Vector3 pt, Transform follow)
		{
			picked = true;
			follow_tr = follow;
			UpdateFollow();
		}

		public void OnPickMove(Vector3 delta)
		{
			cur_pos += delta;
			tr.localPosition = cur_pos;
			UpdateFollow();
		}

		public void OnReleased()
		{
			picked = false;
			follow_tr = null;
			// Aims back at the stored cell, which a drag swap may have changed; Update then slides
			// it there.
			target_pos = CellToLocal(pos_x, pos_y);
		}

		void UpdateFollow()
		{
			if (follow_tr != null)
			{
				follow_tr.position = tr.position;
			}
		}

		public void SetCheck(bool b)
		{
			check = b;
		}

		public bool GetCheck()
		{
			return check;
		}

		public void StartDelete()
		{
			TelteLor.UI.AlphaFader af = GetComponent<TelteLor.UI.AlphaFader>();
			if (af == null)
			{
				// Without a fader the block is deleted at once.
				OnFadeEnd(true);
				return;
			}
			af.FadeOut();
		}

		public virtual void OnFadeEnd(bool is_fade_out)
		{
			if (is_fade_out && TK_Control.instance != null)
			{
				TK_Control.instance.DeleteBlock(this);
			}
		}

		public virtual void Update()
		{
			if (picked || cur_pos == target_pos)
			{
				return;
			}
			// MoveTowards never overshoots, so cur_pos ends exactly on target and IsMoving turns
			// false.
			cur_pos = Vector3.MoveTowards(cur_pos, target_pos, move_speed * Time.deltaTime);
			tr.localPosition = cur_pos;
		}
	}
}
