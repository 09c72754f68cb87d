/*
 * Turns a string, or an array of colored text blocks, into a mesh with one textured quad per glyph
 * from a Unity font, with optional word wrapping, alignment, an offset outline copy and clipping.
 * Setters such as SetText, SetTextBlocks and SetColor only raise rebuild_letters. LateUpdate then
 * runs MakeLetters to lay out LetterMesh entries, ClipLetters when the transform has changed, and
 * UpdateMesh to write the vertex arrays, in that order. A static revision counter, bumped whenever
 * a font texture rebuilds, makes every label lay itself out again because cached glyph UVs go
 * stale. MakeTextBlocks turns '^' color codes into blocks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TelteLor.UI;
using QueueTag = ModifyRenderQueue.QueueTag;

namespace TelteLor.UI
{
	// 텍스트를 3D오브젝트로 생성
	[ RequireComponent( typeof( MeshFilter ) ) ]
	[ RequireComponent( typeof( MeshRenderer ) ) ]
    [ExecuteInEditMode]
    public class TextLabel : RenderBase
    {
        /// <summary>
        /// Used only while text_blocks is null. SetText rewrites it: empty becomes one space, and
        /// Dot mode inserts breaks. MakeLetters wraps a local copy, so wrap breaks never land in
        /// this field.
        /// </summary>
        public string text = "TextLabel";
        /// <summary>
        /// Vertex color for the plain string path only; in the text block path each glyph takes its
        /// block's color instead.
        /// </summary>
        public Color32 color = Color.white;
		/// <summary>
		/// Glyphs are queried from this font at font_size; in play mode MakeLetters may first
		/// replace it through RenewFont.
		/// </summary>
		public Font font;
		/// <summary>
		/// Both clippers are optional and are only evaluated when the transform reports a change;
		/// clipper is applied first and clipper_parent afterwards in ClipParentLetters.
		/// </summary>
		public Clipper clipper;
		public Clipper clipper_parent;
		/// <summary>
		/// Added to the integer value of render_queue whenever the material is renewed or looked
		/// up.
		/// </summary>
		public int render_queue_offset;
		public float additional_line_height;

		/// <summary>
		/// When set, RenewFont chooses the font through dont_renew_option for the current language
		/// instead of the general MultiLangTable mapping.
		/// </summary>
		public bool dont_renew_font;
		/// <summary>
		/// Maps one language index to a replacement font; a null renew_font means the general
		/// MultiLangTable mapping of org_font is used for that language.
		/// </summary>
		[System.Serializable]
		public class DontRewnewOption
		{
			public int language_index;
			public Font renew_font;
		};
		/// <summary>
		/// Per-language font choices used when dont_renew_font is set.
		/// </summary>
		[System.Serializable]
		public class DontRewnewOptionSet
		{
			public DontRewnewOption[] options;	
			/// <summary>
			/// Filled from font in Awake, so every lookup starts from the inspector font and
			/// repeated renewals do not chain one replacement onto another.
			/// </summary>
			[HideInInspector] public Font org_font;
			/// <summary>
			/// Scans options in order and the first entry whose language_index equals lang wins.
			/// With no match, or an empty array, org_font comes back unchanged.
			/// </summary>
			public Font RenewFont( int lang )
			{
				Font ret = org_font;
				foreach(DontRewnewOption opt in options)
				{
					if( opt.language_index == lang )
					{
						ret = ( opt.renew_font == null ) ? MultiLangTable.RenewFont( org_font ) : opt.renew_font;
						break;
					}
				}
				return ret;
			}
		};
		public DontRewnewOptionSet dont_renew_option;

		/// <summary>
		/// Starts at -1 while the static counter starts at 0, so the first LateUpdate sees a
		/// mismatch and lays the text out.
		/// </summary>
		protected int last_font_revision_id = -1;
		/// <summary>
		/// Pixel size requested from the font, clamped to 8..128 by MakeLetters. It is also the
		/// divisor that turns glyph pixel units into local units, so one line is one local unit
		/// tall at any size.
		/// </summary>
		public int font_size = 32;
		public HAlign halign = HAlign.Center;
		public VAlign valign = VAlign.Center;
		public QueueTag render_queue = QueueTag.Transparent;
		public bool outline = true;
		/// <summary>
		/// Added straight to the outline quads' local positions, where one unit is one line height;
		/// 0.02 shifts the outline 2% of a line right and down.
		/// </summary>
		public Vector2 outline_offset = new Vector2( 0.02f, -0.02f );
		public Color32 outline_color = Color.black;
		public enum HAlign {Left, Center, Right}
		public enum VAlign {Top, Center, Bottom}
		/// <summary>
		/// SetText reacts only to Dot; None and Length leave the text as given.
		/// </summary>
		public enum MultilineType { None, Dot, Length}
		public MultilineType auto_multi_line = MultilineType.None;
		/// <summary>
		/// Compared with summed glyph advances at font_size, so it is in glyph pixel units, not
		/// local units. A value of 0 or less turns wrapping off.
		/// </summary>
		public float max_line_width = 0.0f;
		public bool draw_gizmo = false;
		/// <summary>
		/// With -1 there is no limit. Otherwise the string path stops after this many glyphs; line
		/// breaks do not count, and the text block path does not read this field.
		/// </summary>
		public int max_length = -1;
		/// <summary>
		/// When set together with a clipper, LateUpdate defers layout while the label's position
		/// lies outside that clipper.
		/// </summary>
		protected bool check_clipper_at_build_letter = false;
		/// <summary>
		/// Layout of one emitted glyph. pos and uv hold the unclipped rectangle in local units; the
		/// clipped_ copies are what the clippers shrink and what UpdateMesh reads. index counts
		/// emitted glyphs from 0 and places this glyph's quad in the vertex arrays.
		/// </summary>
		public class LetterMesh
		{
			public int					char_value;
			public CharacterInfo		char_info;
			public int					index;
			public int					line_index;
			public Vector2				pos1;
			public Vector2				pos2;
			public Vector2				uv1;
			public Vector2				uv2;
			public Vector2				clipped_pos1;
			public Vector2				clipped_pos2;
			public Vector2				clipped_uv1;
			public Vector2				clipped_uv2;
			public Color32				color;
			public Color32				color_outline;
			public ClipState			clip_state;
		};
		protected Transform tr;
		protected MeshFilter mf;
		protected MeshRenderer mr;
		/// <summary>
		/// Bounding box of the laid-out text in local units after alignment: lower-left in
		/// total_begin, upper-right in total_end.
		/// </summary>
		protected Vector2 total_begin = Vector2.zero;
		protected Vector2 total_end = Vector2.zero;
		/// <summary>
		/// Two-stage dirty flags: rebuild_letters redoes layout, update_mesh only rewrites the mesh
		/// from the current letters.
		/// </summary>
		[HideInInspector] public bool rebuild_letters = false;
		[HideInInspector] public bool update_mesh = false;
		/// <summary>
		/// Stays null until MakeLetters completes once with a font and some text.
		/// </summary>
		protected LetterMesh[] letters;
		/// <summary>
		/// Whole-text clip results from the previous pass, which let ClipLetters and
		/// ClipParentLetters skip per-letter work when nothing changed.
		/// </summary>
		protected ClipState last_clip_state = ClipState.Invisible;
		protected ClipState last_clip_state_parent = ClipState.Invisible;
		/// <summary>
		/// Width of each laid-out line in glyph pixel units, indexed by line_index; it drives
		/// horizontal alignment and the gizmo.
		/// </summary>
		protected List<float> line_size_list = new List<float>();
		public void SetCheckClipperAtBuildLetter( bool b ){ check_clipper_at_build_letter = b; }

		/// <summary>
		/// One colored run of text. MakeLetters writes wrap breaks back into text, so blocks handed
		/// to SetTextBlocks are changed in place.
		/// </summary>
		public class TextBlock
		{
			public Color32 color;
			public string text;
			public TextBlock( Color c, string t ){ color = c; text = t; }
			public TextBlock(){ text = string.Empty; color = Color.white; }
		};
		/// <summary>
		/// When non-null, MakeLetters lays these blocks out and ignores text.
		/// </summary>
		protected TextBlock[] text_blocks = null;
		/// <summary>
		/// Snapshots of the inspector fields, compared in CheckEditModeUpdate to notice edits
		/// outside play mode.
		/// </summary>
		protected string last_string;
		protected Color last_color;
		protected int last_font_size;
		protected HAlign last_halign;
		protected VAlign last_valign;
		protected QueueTag last_render_queue;
		protected int last_render_queue_offset;
		protected bool last_outline;
		protected Vector2 last_outline_offset;
		protected Color last_outline_color;
		protected float last_addtional_line_height;

		/// <summary>
		/// Colors picked by MakeTextBlocks from the character that follows '^'.
		/// </summary>
		public static Color[] palettes = new Color[] {
			Color.white,
			new Color( 158.0f/255, 149.0f/255, 149.0f/255 ),
			new Color( 71.0f/255, 99.0f/255, 190.0f/255 ),

			Color.red,
			new Color( 0.3f, 0.0f, 0.0f ),
			new Color( 61.0f/255, 84.0f/255, 160.0f/255 ),
			Color.yellow, Color.green, Color.blue, Color.magenta,
			new Color( 54.0f/255, 251.0f/255, 254.0f/255 ),
			new Color( 252.0f/255, 252.0f/255, 73.0f/255 ),
			new Color( 99.0f/255, 108.0f/255, 149.0f/255 ),
			new Color( 85.0f/255, 60.0f/255, 63.0f/255 ),
			new Color( 0.6f, 0.13f, 0.79f ),
			Color.green,
			new Color( 0.11f, 0.92f, 0.97f ),
			Color.yellow,
			new Color( 0.54f, 0.44f, 0.27f ),
			new Color( 1.0f, 128.0f/255, 0.0f ),
			new Color( 191.0f/255, 148.0f/255, 101.0f/255 ),
			new Color( 56.0f/255, 63.0f/255, 59.0f/255 ),
			new Color( 76.0f/255, 161.0f/255, 0.0f ),
			new Color( 176.0f/255, 171.0f/255, 171.0f/255 ),
			new Color( 86.0f/255, 63.0f/255, 59.0f/255 ),
			new Color( 130.0f/255, 209.0f/255, 10.0f/255 ),
		};
		/// <summary>
		/// Shared by all labels; FontTextureRebuildCallback increments it and each label compares
		/// it with its own last_font_revision_id.
		/// </summary>
		protected static int font_revision_id = 0;
		protected static int font_revision_change_frame = 0;
		static int last_make_letter_frame = 0;
		public static int GetFontRevisinID(){ return font_revision_id; }
		/// <summary>
		/// Fully transparent; used for quads that clipping has hidden.
		/// </summary>
		protected static Color32 _invisibleColor = new UnityEngine.Color32( 0, 0, 0, 0 );

		// Text의 마지막 정점의 좌표
		public Vector3 GetTotalEnd(){ return total_end; }
		// Text의 처음 정점의 좌표
		public Vector3 GetTotalBegin(){ return total_begin; }
		// total_begin을 월드 좌표계로 변환해서 리턴
		public Vector3 GetTotalBegin_World()
		{ 
			// Returns the origin until CacheComponents has stored the transform.
			if( tr == null ) return Vector3.zero;
			return tr.TransformPoint( total_begin ); 
		}
		// total_end를 월드 좌표계로 변환해서 리턴
		public Vector3 GetTotalEnd_World()
		{ 
			if( tr == null ) return Vector3.zero;
			if( tr == null ) return Vector3.zero;
			return tr.TransformPoint( total_end ); 
		}

		// 텍시트가 Clipper에 의해 잘리는 형태 리턴
		public ClipState GetClipState(){ return last_clip_state; }

		int revision_id = -1; // 텍스트가 변경될때마다 1씩 증가시킴.
		public int GetRevisionID(){ return revision_id; } // 텍스트가 변경된 횟수를 리턴
        // Use this for initialization
        public virtual void Awake()
        {
            // GetShader returns this shader unless a subclass overrides it.
            if( default_font_shader == null )
            	default_font_shader = Shader.Find( "DraleZa/UI/Font" );
            // Forces the first layout even before any setter is called.
            rebuild_letters = true;
            // Captures the inspector font before any renewal replaces font.
            this.dont_renew_option.org_font = font;
        }

        public virtual void Start()
        {
        }

        // Update is called once per frame
        private void Update()
        {
        }
        /// <summary>
        /// Each inspector field that differs from its snapshot updates the snapshot and flags a
        /// rebuild. In both modes a newer font revision also hides the renderer so stale UVs are
        /// not drawn before the rebuild.
        /// </summary>
        void CheckEditModeUpdate()
        {
            if ( !Application.isPlaying )
            {
                if ( last_string != text )
                {
                    last_string = text;
                    rebuild_letters = true;
                }
                if ( last_color != color )
                {
                    last_color = color;
                    rebuild_letters = true;
                }
                if ( last_font_size != font_size )
                {
                    last_font_size = font_size;
                    rebuild_letters = true;
                }
                if ( last_halign != halign )
                {
                    last_halign = halign;
                    rebuild_letters = true;
                }
                if ( last_valign != valign )
                {
                    last_valign = valign;
                    rebuild_letters = true;
                }
                if ( last_render_queue != render_queue )
                {
                    last_render_queue = render_queue;
                    rebuild_letters = true;
                }
                if ( last_render_queue_offset != render_queue_offset )
                {
                    last_render_queue_offset = render_queue_offset;
                    rebuild_letters = true;
                }
                if ( last_outline != outline )
                {
                    last_outline = outline;
                    rebuild_letters = true;
                }
                if ( last_outline_offset != outline_offset )
                {
                    last_outline_offset = outline_offset;
                    rebuild_letters = true;
                }
                if ( last_outline_color != outline_color )
                {
                    last_outline_color = outline_color;
                    rebuild_letters = true;
                }
                if ( last_addtional_line_height != additional_line_height )
                {
                    // Negative spacing is clamped before it is stored, so the snapshot matches the
                    // clamped value.
                    if ( additional_line_height < 0.0f )
                        additional_line_height = 0.0f;
                    last_addtional_line_height = additional_line_height;
                    rebuild_letters = true;
                }
                if ( last_font_revision_id != font_revision_id )
                {
                    mr.enabled = false;
                    rebuild_letters = true;
                }
            }
            else
            {
                if ( last_font_revision_id != font_revision_id )
                {
                    mr.enabled = false;
                    rebuild_letters = true;
                }
            }
        }

        float check_clipper_time = 0.0f;
        /// <summary>
        /// Runs in edit mode too, because of ExecuteInEditMode. Each frame: lay out if needed, then
        /// clip if the transform changed, then rebuild the mesh if flagged.
        /// </summary>
        void LateUpdate()
        {
            // Components are cached lazily, since a setter or this method may run before anything
            // else has cached them.
            if ( tr == null )
                CacheComponents();

            // A font texture rebuild since the last layout invalidates every stored UV, so the
            // label is hidden and laid out again.
            if ( last_font_revision_id != font_revision_id )
            {
                rebuild_letters = true;
                mr.enabled = false;
            }
            if ( rebuild_letters )
            {
                // Deferred layout: while the label's position is outside the clipper, this retries
                // at most every 0.1 seconds and leaves rebuild_letters raised.
                if ( check_clipper_at_build_letter && clipper != null )
                {
                    // Zero means no check has run yet; using the current time makes the first
                    // check happen at once.
                    if ( check_clipper_time == 0.0f )
                        check_clipper_time = Time.time;
                    if ( Time.time >= check_clipper_time )
                    {
                        check_clipper_time = Time.time + 0.1f;
                        // Returning here also skips clipping and the mesh update for this frame.
                        if ( clipper.IsPositionInside( tr.position ) == false )
                            return;
                    }
                    else
                        return;
                }
                MakeLetters();
                // Truncation has to follow layout because it cuts at the '\n' that wrapping
                // inserted into the blocks. SetTextEllipsis raises rebuild_letters again, so the
                // shortened blocks are laid out on the next frame.
                if( reserve_set_text_ellipsis )
                {
                    reserve_set_text_ellipsis = false;
                    SetTextEllipsis();
                }
            }
            // MakeLetters sets hasChanged itself, so a fresh layout is clipped in the same frame
            // it is built.
            if ( tr.hasChanged )
            {
                if ( clipper != null || clipper_parent != null )
                {
                    ClipLetters();
                }
                // Cleared so frames without movement skip clipping.
                tr.hasChanged = false;
            }
            if( update_mesh )
            {
                UpdateMesh();
            }
        }
        /// <summary>
        /// In play mode MakeLetters calls this before layout to swap font for the current language.
        /// </summary>
        void RenewFont()
        {
            if ( dont_renew_font )
            {
                font = dont_renew_option.RenewFont(  (int)(MultiLangTable.instance.cur_language) );
            }
            else
            {
                font = MultiLangTable.RenewFont( font);
            }
        }
        /// <summary>
        /// Widest line in glyph pixel units seen by the text block path. It only grows until
        /// SetText or SetTextBlocks resets it, and the string path never updates it.
        /// </summary>
        protected float max_character_line_size = 0;
        // 텍스트문자 생성
        public virtual void MakeLetters()
        {
            // The flag is cleared before the early returns, so with no text or no font nothing is
            // retried until a setter or a font revision raises it again.
            rebuild_letters = false;
            last_font_revision_id = font_revision_id;
            if ( text == null && text_blocks == null )
                return;
            if ( font == null )
                return;
            if ( font_size < 8 )  // 폰트 사이즈 크기 8더 작으면 폰트 읽어들일때 오류 발생함.
                font_size = 8;
            if (font_size > 128) // 사이즈가 너무 커지면 텍스추어 오버 플로우 발생함.
                font_size = 128;
            // The string is a local copy, but the block array holds the same TextBlock objects as
            // text_blocks, so block wrapping edits them in place.
            string org_text = text;
            TextBlock[] org_text_blocks = text_blocks;
            if( Application.isPlaying )
                RenewFont();

            // Forcing hasChanged and resetting both clip states to Invisible makes the next
            // ClipLetters redo every letter instead of keeping the old per-letter results.
            tr.hasChanged = true;
            last_clip_state = ClipState.Invisible;
            last_clip_state_parent = ClipState.Invisible;

            List<LetterMesh> new_letters = new List<LetterMesh>();
            line_size_list.Clear();
            // cur.x keeps the widest line width seen; cur.y counts lines.
            Vector2 cur = new Vector2( 0.0f, 1.0f );
            int i = 0;
            i = 0;
            float cur_width = 0.0f;
            int line_index = 0;
            // AppendChars adds characters to the font's texture request; when it reports true,
            // BuildTexture refreshes the texture so GetCharacterInfo can find the glyph.
            FontManager.FontData font_data = FontManager.GetFontData( font );
            if ( font_data.AppendChars( font_size, "하" ) )
                font_data.BuildTexture( font_size );
            // This reference glyph's vertical extent pads the bounds later, so short or empty text
            // still gets a full line height.
            font.GetCharacterInfo( '하', out CharacterInfo hangle_char_info, font_size );

            // Text block path: a block can continue on the line where the previous block ended, so
            // wrapping must account for width carried over from earlier blocks.
            if ( org_text_blocks != null )
            {
                foreach ( TextBlock org_text_block in org_text_blocks )
                {
                    // last_line_width is the width earlier blocks left on the current line;
                    // best_line_width is that carried width for the current line and drops to 0
                    // after each '\n'.
                    bool do_repeat = false;
                    float last_line_width = cur_width;
                    float best_line_width = cur_width;
                    cur_width = 0.0f;
                    do
                    {
                        do_repeat = false;

                        // 0 means no break point seen; a space at index 0 never counts as one.
                        int pos_space = 0;
                        for ( int n = 0; n < org_text_block.text.Length; ++n )
                        {
                            char c = org_text_block.text[n];
                            if ( c == '\n' )
                            {
                                best_line_width = 0.0f;
                                cur_width = 0.0f;
                                pos_space = 0;
                                continue;
                            }
                            if ( c == ' ' )
                                pos_space = n;
                            // A character without glyph info is counted as font_size wide for
                            // wrapping.
                            if ( !font.GetCharacterInfo( c, out CharacterInfo char_info, font_size ) )
                            {
                                if ( max_line_width > 0.0f && best_line_width + cur_width + font_size > max_line_width )
                                {
                                    // Prefer breaking at the last space seen on this line of the
                                    // block; the space is replaced by '\n' so the line does not
                                    // end in a space.
                                    if ( pos_space > 0 )
                                    {
                                        org_text_block.text = org_text_block.text.Remove( pos_space, 1 );
                                        org_text_block.text = org_text_block.text.Insert( pos_space, "\n" );
                                        best_line_width = last_line_width;
                                        cur_width = 0.0f;
                                        do_repeat = true;
                                        break;
                                    }
                                    else
                                    {
                                        // With no usable space and the block starting mid-line,
                                        // the whole block moves to a new line, its leading space
                                        // becoming the break, and the scan of this block stops.
                                        // E.g. "Hello" fills 100 of max 150 and " world"
                                        // overflows: it becomes "\nworld".
                                        if ( last_line_width != 0.0f )
                                        {
                                            if ( org_text_block.text[0] == ' ' )
                                            {
                                                org_text_block.text = org_text_block.text.Remove( 0, 1 );
                                                org_text_block.text = org_text_block.text.Insert( 0, "\n" );

                                            }
                                            else
                                            {
                                                org_text_block.text = org_text_block.text.Insert( 0, "\n" );
                                            }
                                            best_line_width = last_line_width;
                                            cur_width = 0.0f;
                                            break;
                                        }
                                        // Otherwise the block started at line start or already
                                        // broke, so the break goes right before the overflowing
                                        // character and the block is scanned again.
                                        org_text_block.text = org_text_block.text.Insert( n, "\n" );
                                        best_line_width = last_line_width;
                                        cur_width = 0.0f;
                                        do_repeat = true;
                                    }
                                    break;
                                }
                                cur_width += font_size;
                            }
                            else
                            {
                                if ( max_line_width > 0.0f && best_line_width + cur_width + char_info.width > max_line_width )
                                {
                                    // Same decision as the missing-glyph branch, using the real
                                    // glyph advance instead of font_size.
                                    if ( pos_space > 0 )
                                    {
                                        org_text_block.text = org_text_block.text.Remove( pos_space, 1 );
                                        org_text_block.text = org_text_block.text.Insert( pos_space, "\n" );
                                        best_line_width = last_line_width;
                                        cur_width = 0.0f;
                                        do_repeat = true;
                                        break;
                                    }
                                    else
                                    {
                                        if ( last_line_width != 0.0f )
                                        {
                                            if ( org_text_block.text[0] == ' ' )
                                            {
                                                org_text_block.text = org_text_block.text.Remove( 0, 1 );
                                                org_text_block.text = org_text_block.text.Insert( 0, "\n" );

                                            }
                                            else
                                            {
                                                org_text_block.text = org_text_block.text.Insert( 0, "\n" );
                                            }
                                            best_line_width = last_line_width;
                                            cur_width = 0.0f;
                                            break;
                                        }
                                        org_text_block.text = org_text_block.text.Insert( n, "\n" );
                                        best_line_width = last_line_width;
                                        cur_width = 0.0f;
                                        do_repeat = true;
                                    }
                                    break;
                                }
                                cur_width += char_info.width;
                            }
                        }
                        // The '_' to ' ' swap happens only after a scan pass. Since only ' ' is
                        // recorded as a break point, underscores act as non-breaking spaces.
                        org_text_block.text = org_text_block.text.Replace( '_', ' ' );
                    } while ( do_repeat );
                    // Glyphs are requested after wrapping so every character of the final block is
                    // in the font texture before GetCharacterInfo reads it.
                    font_data.AppendChars( font_size, org_text_block.text );
                    font_data.BuildTexture( font_size );

                    // Layout resumes on the line where the previous block ended.
                    cur_width = last_line_width;
                    for ( int n = 0; n < org_text_block.text.Length; ++n )
                    {
                        char c = org_text_block.text[n];
                        if ( c == '\n' )
                        {
                            // Each '\n' closes a line, storing its width at index line_index of
                            // line_size_list.
                            line_size_list.Add( cur_width );
                            cur_width = 0.0f;
                            cur.y += 1;
                            cur.y += additional_line_height;
                            line_index++;
                            continue;
                        }
                        // Characters with no glyph info are dropped: they get no LetterMesh and no
                        // index.
                        if ( !font.GetCharacterInfo( c, out CharacterInfo char_info, font_size ) )
                            continue;
                        cur_width += char_info.width;
                        cur.x = Mathf.Max( cur.x, cur_width );
                        LetterMesh let = new LetterMesh();

                        let.char_value = c;
                        let.char_info = char_info;
                        // Consecutive indices from 0 let UpdateMesh place each quad without gaps.
                        let.index = i;
                        let.line_index = line_index;
                        let.color = org_text_block.color;
                        let.color_outline = outline_color;

                        ++i;

                        new_letters.Add( let );
                        if( max_character_line_size < cur_width )
                            max_character_line_size = cur_width;
                    }
                }
                // The last line is closed here, so line_size_list gets one entry more than the
                // number of '\n' characters.
                line_size_list.Add( cur_width );
            }
            else
            {
                // String path: here last_line_width is always 0, so each restart of the scan
                // begins at width 0.
                bool do_repeat = false;
                float last_line_width = cur_width;
                do
                {
                    do_repeat = false;

                    int pos_space = 0;
                    for ( int n = 0; n < org_text.Length; ++n )
                    {
                        char c = org_text[n];
                        if ( c == '\n' )
                        {
                            cur_width = 0.0f;
                            pos_space = 0;
                            continue;
                        }
                        if ( c == ' ' )
                            pos_space = n;
                        if ( !font.GetCharacterInfo( c, out CharacterInfo char_info, font_size ) )
                            continue;
                        // Breaking at pos_space uses the last space on the current line only. Once a
                        // space has been replaced, pos_space is found again on the rescan.
                        if ( max_line_width > 0.0f && cur_width + char_info.width > max_line_width )
                        {
                            // Example: max 100, glyphs 30 wide, space 10: "aa bb" reaches 100 at
                            // the first b and 130 at the second, so the space at index 2 becomes
                            // "\r\n" and the scan restarts.
                            if ( pos_space > 0 )
                            {
                                org_text = org_text.Remove( pos_space, 1 );
                                org_text = org_text.Insert( pos_space, "\r\n" );
                                cur_width = last_line_width;
                                do_repeat = true;
                                break;
                            }
                            // No space on this line, so the break goes right before the
                            // overflowing character.
                            org_text = org_text.Insert( n, "\r\n" );
                            cur_width = last_line_width;
                            do_repeat = true;
                            break;
                        }
                        cur_width += char_info.width;
                    }
                } while ( do_repeat );
                // Reset the running width for the layout pass.
                cur_width = last_line_width;
                font_data.AppendChars( font_size, org_text );
                font_data.BuildTexture( font_size );
                for ( int n = 0; n < org_text.Length; ++n )
                {
                    // max_length counts emitted glyphs (i), not characters of the string.
                    if ( max_length != -1 && i >= max_length )
                        break;
                    char c = org_text[n];
                    if ( c == '\n' )
                    {
                        line_size_list.Add( cur_width );
                        cur_width = 0.0f;
                        cur.y += 1;
                        line_index++;
                        continue;
                    }
                    if ( !font.GetCharacterInfo( c, out CharacterInfo char_info, font_size ) )
                        continue;
                    cur_width += char_info.width;
                    cur.x = Mathf.Max( cur.x, cur_width );
                    LetterMesh let = new LetterMesh();
                    let.char_value = c;
                    let.char_info = char_info;
                    let.index = i;
                    let.line_index = line_index;
                    let.color = color;
                    let.color_outline = outline_color;

                    ++i;
                    new_letters.Add( let );
                }
                // Closes the last line exactly as in the block path.
                line_size_list.Add( cur_width );
            }

            // Second pass: positions each glyph from the line widths and alignment, in pixel
            // units, then divides by font_size.
            Vector2 pos = new Vector2();
            pos = Vector2.zero;
            total_begin = new Vector2( pos.x / font_size, pos.y / font_size );
            total_end = new Vector2( pos.x / font_size, pos.y / font_size );
            int current_line_index = -1;
            foreach ( var a in new_letters )
            {
                // The start of a line is set once per line: Right puts its end at 0, Center its
                // middle at 0. E.g. width 64 at font_size 32 centered starts at -32 pixels, -1
                // local unit.
                if ( current_line_index != a.line_index )
                {
                    cur_width = line_size_list[a.line_index];
                    switch ( halign )
                    {
                        case HAlign.Right:
                            pos.x = -cur_width;
                            break;
                        case HAlign.Center:
                            pos.x = cur_width * -0.5f;
                            break;
                        case HAlign.Left:
                            pos.x = 0.0f;
                            break;
                    }

                    current_line_index = a.line_index;
                }
                // Glyph rectangle is the font's vert rectangle shifted by the pen position.
                a.pos1 = new Vector2( pos.x + a.char_info.vert.xMin, pos.y + a.char_info.vert.yMin );
                a.pos2 = new Vector2( pos.x + a.char_info.vert.xMax, pos.y + a.char_info.vert.yMax );
                a.uv1 = new Vector2( a.char_info.uv.xMin, a.char_info.uv.yMin );
                a.uv2 = new Vector2( a.char_info.uv.xMax, a.char_info.uv.yMax );
                pos.x += a.char_info.width;
                // Lines step down by font_size * (1 + additional_line_height) pixels, which the
                // division below turns into 1 + additional_line_height local units per line.
                a.pos1.y += (-a.line_index * font_size) * (1 + additional_line_height);
                a.pos2.y += (-a.line_index * font_size) * (1 + additional_line_height);
                a.pos1.x /= font_size;
                a.pos1.y /= font_size;
                a.pos2.x /= font_size;
                a.pos2.y /= font_size;
                // Bounds track the extremes over all glyphs; begin starts at 0, so the origin is
                // always inside.
                total_begin.x = Mathf.Min( total_begin.x, a.pos1.x );
                total_end.x = Mathf.Max( total_end.x, a.pos2.x );
                total_begin.y = Mathf.Min( total_begin.y, a.pos2.y );
                total_end.y = Mathf.Max( total_end.y, a.pos1.y );
                // 폰트 클리핑 계산
                a.clipped_pos1 = new Vector2( a.pos1.x, a.pos1.y );
                a.clipped_pos2 = new Vector2( a.pos2.x, a.pos2.y );
                a.clipped_uv1 = new Vector2( a.uv1.x, a.uv1.y );
                a.clipped_uv2 = new Vector2( a.uv2.x, a.uv2.y );
            }

            // Padding with the reference glyph's height means an empty layout still has bounds one
            // line tall.
            total_begin.y = Mathf.Min( total_begin.y, hangle_char_info.vert.yMin / font_size );
            total_end.y = Mathf.Max( total_end.y, hangle_char_info.vert.yMax / font_size );

            // Vertical shift so Top puts total_end.y at 0 and Bottom puts total_begin.y at 0.
            // Centered, begin.y -1.2 and end.y 0.8 give a shift of 0.2, so the box spans -1.0 to
            // 1.0.
            switch ( valign )
            {
                case VAlign.Top:
                    pos.y = -total_end.y;
                    break;
                case VAlign.Bottom:
                    pos.y = -total_begin.y;
                    break;
                case VAlign.Center:
                    pos.y = -(total_end.y + total_begin.y) / 2;
                    break;
            }
            // The shift is applied to the clip copies too, since they were filled before it was
            // known.
            if ( pos.y != 0 )
            {
                foreach ( var aa in new_letters )
                {
                    aa.pos1.y += pos.y;
                    aa.pos2.y += pos.y;
                    // clip용 좌표도 보정 
                    aa.clipped_pos1.y += pos.y;
                    aa.clipped_pos2.y += pos.y;
                }
                total_begin.y += pos.y;
                total_end.y += pos.y;
            }

            // Publishing letters and raising update_mesh lets the later steps of LateUpdate use
            // the new layout.
            this.letters = new_letters.ToArray();
            update_mesh = true;
            // Assigning replaces whatever callback the font had; the callback is static, so any
            // label's rebuild invalidates all labels.
            font.textureRebuildCallback = FontTextureRebuildCallback;

        }
        /// <summary>
        /// Set by Reserve_SetTextEllipsis and consumed in LateUpdate right after the next layout.
        /// </summary>
        bool reserve_set_text_ellipsis = false;
        public void Reserve_SetTextEllipsis( )
        {
            reserve_set_text_ellipsis = true;
        }
        /// <summary>
        /// Keeps the blocks up to the first block with a '\n' past index 0, cuts that block before
        /// the break, and appends a white "..." block. E.g. "abc\ndef" becomes "ab" plus "...", and
        /// later blocks are dropped.
        /// </summary>
        public void SetTextEllipsis( )
        {
            if ( text_blocks != null )
            {
                List<TextBlock> new_blocks = new List<TextBlock>();
                bool do_append_ellipsis = false;

                foreach ( TextBlock block in text_blocks )  
                {
                    if( do_append_ellipsis )
                        break;
                    // Starting at 1 means a '\n' at the start of a block is not treated as a cut
                    // point.
                    for ( int i = 1; i < block.text.Length; ++i )
                    {
                        char c = block.text[i];
                        if ( c == '\n' )
                        {
                            block.text = block.text.Substring( 0, i-1 );
                            do_append_ellipsis = true;
                            break;
                        }
                    }
                    new_blocks.Add( block );
                }
                if ( do_append_ellipsis )
                {
                    TextBlock ellipsis = new TextBlock();
                    ellipsis.text = "...";
                    ellipsis.color = Color.white;
                    new_blocks.Add( ellipsis );
                }
                // The same block objects are kept, now with shortened text.
                this.text_blocks = new_blocks.ToArray();
            }
            // Raised even without blocks, so the label is laid out again.
            rebuild_letters = true;
        }

        // 첫번째 라인의 길이를 리턴
        public float GetCurLineWidth()
        {
            // Glyph pixel units, not local units; 0 before any layout.
            if ( line_size_list.Count > 0 )
                return line_size_list[0];
            return 0.0f;
        }

        /// <summary>
        /// Builds four vertices and six indices per letter, doubled when outline is on, then renews
        /// the material. Invisible letters keep their slots so indices stay fixed.
        /// </summary>
        public virtual void UpdateMesh()
        {
            update_mesh = false;

            Vector3[] vertices, normals;
            Vector2[] uvs;
            Color32[] colors;
            int[] triangles;

            // Number of passes over the letters: the outline copy first, then the glyph itself.
            int outline_size = 1;
            if(outline)
            {
                vertices = new Vector3[letters.Length * 4 * 2];
                normals = new Vector3[letters.Length * 4 * 2];
                uvs = new Vector2[letters.Length * 4 * 2];
                colors = new Color32[letters.Length * 4 * 2];
                triangles = new int[letters.Length * 6 * 2];
                outline_size = 2;
            }
            else
            {
                vertices = new Vector3[letters.Length * 4];
                normals = new Vector3[letters.Length * 4];
                uvs = new Vector2[letters.Length * 4];
                colors = new Color32[letters.Length * 4];
                triangles = new int[letters.Length * 6];
                outline_size = 1;
            }


            // Pass 0 is the outline copy when outline is on; its quads come first in the triangle
            // list.
            for ( int x = 0; x < outline_size; ++x )
            {
                foreach ( var a in letters )
                {
                    // Example with 3 letters and outline: letter 1 in the main pass starts at
                    // vertex (1 + 3) * 4 = 16 and index (1 + 3) * 6 = 24.
                    int ind = (a.index + x * letters.Length) * 4;
                    int indTri = (a.index + x * letters.Length) * 6;

                    // Corner order 0 lower-left, 1 lower-right, 2 upper-left, 3 upper-right,
                    // matching the two triangles written at the end.
                    vertices[ind] = new Vector3( a.clipped_pos1.x, a.clipped_pos1.y );
                    vertices[ind + 1] = new Vector3( a.clipped_pos2.x, a.clipped_pos1.y );
                    vertices[ind + 2] = new Vector3( a.clipped_pos1.x, a.clipped_pos2.y );
                    vertices[ind + 3] = new Vector3( a.clipped_pos2.x, a.clipped_pos2.y );

                    normals[ind] = Vector3.forward;
                    normals[ind + 1] = Vector3.forward;
                    normals[ind + 2] = Vector3.forward;
                    normals[ind + 3] = Vector3.forward;

                    // Only the outline copy is shifted; the main glyph stays at its clipped
                    // position.
                    if ( outline && x == 0 )
                    {
                        vertices[ind].x += outline_offset.x;
                        vertices[ind].y += outline_offset.y;
                        vertices[ind + 1].x += outline_offset.x;
                        vertices[ind + 1].y += outline_offset.y;
                        vertices[ind + 2].x += outline_offset.x;
                        vertices[ind + 2].y += outline_offset.y;
                        vertices[ind + 3].x += outline_offset.x;
                        vertices[ind + 3].y += outline_offset.y;
                    }

                    // Hidden glyphs get zero UVs and a fully transparent color instead of being
                    // removed.
                    if ( a.clip_state == ClipState.Invisible )
                    {
                        uvs[ind] = Vector3.zero;
                        uvs[ind + 1] = Vector3.zero;
                        uvs[ind + 2] = Vector3.zero;
                        uvs[ind + 3] = Vector3.zero;

                        colors[ind] = _invisibleColor;
                        colors[ind + 1] = _invisibleColor;
                        colors[ind + 2] = _invisibleColor;
                        colors[ind + 3] = _invisibleColor;
                    }
                    else
                    {
                        // 폰트 반전
                        if ( a.char_info.flipped )
                        {
                            // Glyphs marked flipped lie rotated in the font texture, so the
                            // corner-to-UV mapping turns compared with the branch below.
                            uvs[ind] = new Vector2( a.clipped_uv2.x, a.clipped_uv1.y );
                            uvs[ind + 1] = new Vector2( a.clipped_uv2.x, a.clipped_uv2.y );
                            uvs[ind + 2] = new Vector2( a.clipped_uv1.x, a.clipped_uv1.y );
                            uvs[ind + 3] = new Vector2( a.clipped_uv1.x, a.clipped_uv2.y );
                        }
                        else
                        {
                            uvs[ind] = new Vector2( a.clipped_uv1.x, a.clipped_uv2.y );
                            uvs[ind + 1] = new Vector2( a.clipped_uv2.x, a.clipped_uv2.y );
                            uvs[ind + 2] = new Vector2( a.clipped_uv1.x, a.clipped_uv1.y );
                            uvs[ind + 3] = new Vector2( a.clipped_uv2.x, a.clipped_uv1.y );
                        }
                        if ( outline && x == 0 )
                        {
                            colors[ind] = a.color_outline;
                            colors[ind + 1] = a.color_outline;
                            colors[ind + 2] = a.color_outline;
                            colors[ind + 3] = a.color_outline;
                        }
                        else
                        {
                            colors[ind] = a.color;
                            colors[ind + 1] = a.color;
                            colors[ind + 2] = a.color;
                            colors[ind + 3] = a.color;
                        }
                    }

                    // Two triangles, 0-1-2 and 1-3-2, cover the quad.
                    triangles[indTri] = ind;
                    triangles[indTri + 1] = ind + 1;
                    triangles[indTri + 2] = ind + 2;
                    triangles[indTri + 3] = ind + 1;
                    triangles[indTri + 4] = ind + 3;
                    triangles[indTri + 5] = ind + 2;
                }
            }
            
            Mesh mesh;
            // In play mode the renderer's own mesh is reused once created.
            if ( Application.isPlaying )
            {
                if ( this.mf.mesh == null )
                {
                    mesh = new Mesh();
                    this.mf.mesh = mesh;
                }
                else
                    mesh = this.mf.mesh;
            }
            else
            {
                // Outside play mode a new mesh is made each time and the previous one is destroyed
                // if it carries the flag this component sets, so edit-mode rebuilds do not pile up
                // meshes.
                Mesh old_mesh = this.mf.sharedMesh;
                mesh = new Mesh();
                this.mf.mesh = mesh;
                if ( old_mesh != null && old_mesh.hideFlags == HideFlags.HideAndDontSave )
                    DestroyImmediate( old_mesh );
            }
            // No letters means no vertices.
            if ( vertices.Length > 0 )
            {
                mesh.Clear( true );
                mesh.vertices = vertices;
                mesh.normals = normals;
                mesh.uv = uvs;
                mesh.colors32 = colors;
                mesh.triangles = triangles;

                // This flag marks the mesh as made here; the edit mode path above and OnDestroy
                // check it before destroying a mesh.
                mesh.hideFlags = HideFlags.HideAndDontSave;
                // Material is picked by shader, font texture and queue, so a font texture change
                // or a queue offset change takes effect here.
                MatManager.RenewMaterial( mr, GetShader(), font.material.mainTexture, (int)render_queue+render_queue_offset );
                mr.enabled = true;
                // While fading, a fresh material copy is made from the renderer's current
                // material.
                if ( alpha_fading )
                    CreateAlphaFadingMaterial();
                MarkGarbageCollect();
            }
            else
            {
                // Text that exists but produced no glyphs is laid out again next frame; the
                // renderer stays hidden meanwhile.
                if ( text.Length > 0 || text_blocks != null )
                    rebuild_letters = true;
                mr.enabled = false;
            }
            // Counts every mesh update, including empty ones.
            ++revision_id;
        }

        Shader default_font_shader = null;
        /// <summary>
        /// Subclasses can override this to draw the text with a different shader.
        /// </summary>
        public virtual Shader GetShader()
        {
            return default_font_shader;
        }

        /// <summary>
        /// Red marks total_begin, yellow total_end, both in world space.
        /// </summary>
        public virtual void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.red;
            Gizmos.DrawSphere( this.transform.TransformPoint( new Vector3( total_begin.x, total_begin.y, 0.0f ) ), 0.005f );
            Gizmos.color = Color.yellow;
            Gizmos.DrawSphere( this.transform.TransformPoint( new Vector3( total_end.x, total_end.y, 0.0f ) ), 0.005f );
        }

        /// <summary>
        /// Draws the wrap width in yellow and the widest laid-out line in green below it, each
        /// aligned like the text.
        /// </summary>
        public void OnDrawGizmos()
        {
            if ( draw_gizmo == false )
                return;

            float line = 0.0f;
            float from = 0.0f;
            float to = 0.0f;
            switch ( halign )
            {
                case HAlign.Right:
                    from = this.transform.localPosition.x;
                    to = this.transform.localPosition.x - max_line_width * font_size;
                    break;
                case HAlign.Center:
                    from = this.transform.localPosition.x - max_line_width * font_size * 0.5f;
                    to = this.transform.localPosition.x + max_line_width * font_size * 0.5f;
                    break;
                case HAlign.Left:
                    from = this.transform.localPosition.x;
                    to = this.transform.localPosition.x + max_line_width * font_size;
                    break;
            }

            Vector3 pos_from = new Vector3( from, line, 0 );
            Vector3 pos_to = new Vector3( to, line, 0 );
            // Both ends are scaled by 0.001 on x before being transformed to world space.
            pos_from.x = pos_from.x * 0.001f;
            pos_to.x = pos_to.x * 0.001f;
            Gizmos.color = Color.yellow;
            Gizmos.DrawLine( this.transform.TransformPoint( pos_from ), this.transform.TransformPoint( pos_to ) );

            line = 0.0f;
            // Widest entry of line_size_list, in glyph pixel units.
            foreach ( float l in line_size_list )
            	if ( line < l )
                    line = l;
            switch ( halign )
            {
                case HAlign.Right:
                    from = this.transform.localPosition.x;
                    to = this.transform.localPosition.x - line * font_size;
                    break;
                case HAlign.Center:
                    from = this.transform.localPosition.x - line * font_size * 0.5f;
                    to = this.transform.localPosition.x + line * font_size * 0.5f;
                    break;
                case HAlign.Left:
                    from = this.transform.localPosition.x;
                    to = this.transform.localPosition.x + line * font_size;
                    break;
            }
            pos_from = new Vector3( from, -0.2f, 0 );
            pos_to = new Vector3( to, -0.2f, 0 );
            pos_from.x = pos_from.x * 0.001f;
            pos_to.x = pos_to.x * 0.001f;
            Gizmos.color = Color.green;
            Gizmos.DrawLine( this.transform.TransformPoint( pos_from ), this.transform.TransformPoint( pos_to ) );
        }

        /// <summary>
        /// Clips first the whole text box and then, unless that result is unchanged, each letter's
        /// rectangle against clipper, then applies clipper_parent.
        /// </summary>
        void ClipLetters()
        {
            if ( letters == null )
            {
                last_clip_state = ClipState.Invisible;
                return;
            }
            ClipState new_clip_state;
            Vector2 new_begin = new Vector2( total_begin.x, total_begin.y );
            Vector2 new_end = new Vector2( total_end.x, total_end.y );

            Vector2 uv_begin = new Vector2( 0.0f, 0.0f );
            Vector2 uv_end = new Vector2( 1.0f, 1.0f );

            // Enabled up front; the invisible branches below hide it again.
            mr.enabled = true;
            if ( clipper == null )
            {
                ClipParentLetters();
                return;
            }
            // Whole-box test on copies, so total_begin and total_end stay unclipped.
            new_clip_state = clipper.ClipRect( tr, ref new_begin, ref new_end, ref uv_begin, ref uv_end );
            // When the box was clipped on the previous pass and still is, the per-letter results
            // from that pass are kept and only the parent clipper is checked.
            if ( new_clip_state == ClipState.Clipped && last_clip_state == ClipState.Clipped )
            {
                ClipParentLetters();
                return;
            }
            // Invisible twice in a row: nothing to draw and no mesh rebuild.
            if ( new_clip_state == ClipState.Invisible && last_clip_state == ClipState.Invisible )
            {
                mr.enabled = false;
                update_mesh = false;
                return;
            }

            last_clip_state = new_clip_state;

            if ( new_clip_state == ClipState.Invisible )
            {
                mr.enabled = false;
                update_mesh = false;
                return;
            }

            // Each letter restarts from its unclipped rectangle, so clipping never shrinks an
            // already clipped one.
            foreach ( var c in letters )
            {
                c.clipped_pos1 = new Vector2( c.pos1.x, c.pos1.y );
                c.clipped_pos2 = new Vector2( c.pos2.x, c.pos2.y );
                c.clipped_uv1 = new Vector2( c.uv1.x, c.uv1.y );
                c.clipped_uv2 = new Vector2( c.uv2.x, c.uv2.y );
                if ( c.char_info.flipped )
                    c.clip_state = clipper.ClipRect_UVFlipped( tr, ref c.clipped_pos1, ref c.clipped_pos2, ref c.clipped_uv1, ref c.clipped_uv2 );
                else
                    c.clip_state = clipper.ClipRect( tr, ref c.clipped_pos1, ref c.clipped_pos2, ref c.clipped_uv1, ref c.clipped_uv2 );
            }
            ClipParentLetters();
            // A parent clipper that hides the text leaves update_mesh as ClipParentLetters set it.
            if ( clipper_parent != null && last_clip_state_parent == ClipState.Invisible )
                return;
            update_mesh = true;
        }

        /// <summary>
        /// Same whole-box test against clipper_parent, tracked in last_clip_state_parent; with no
        /// parent clipper nothing changes.
        /// </summary>
        public void ClipParentLetters()
        {
            if ( clipper_parent != null )
            {
                ClipState new_clip_state;
                Vector2 new_begin = new Vector2( total_begin.x, total_begin.y );
                Vector2 new_end = new Vector2( total_end.x, total_end.y );

                Vector2 uv_begin = new Vector2( 0.0f, 0.0f );
                Vector2 uv_end = new Vector2( 1.0f, 1.0f );

                new_clip_state = clipper_parent.ClipRect( tr, ref new_begin, ref new_end, ref uv_begin, ref uv_end );
                if ( new_clip_state == ClipState.Clipped && last_clip_state_parent == ClipState.Clipped )
                    return;
                if ( new_clip_state == ClipState.Invisible && last_clip_state_parent == ClipState.Invisible )
                {
                    mr.enabled = false;
                    update_mesh = false;
                    last_clip_state_parent = new_clip_state;
                    return;
                }

                last_clip_state_parent = new_clip_state;

                if ( new_clip_state == ClipState.Invisible )
                {
                    mr.enabled = false;
                    update_mesh = false;
                    return;
                }
                update_mesh = true;
                // When clipper lies within clipper_parent horizontally, per-letter parent clipping
                // is skipped. Both clippers need a BoxCollider for this test.
                if ( clipper != null && clipper.GetComponent<BoxCollider>().bounds.max.x <= clipper_parent.GetComponent<BoxCollider>().bounds.max.x &&
                     clipper.GetComponent<BoxCollider>().bounds.min.x >= clipper_parent.GetComponent<BoxCollider>().bounds.min.x )
                    return;

                // Each letter restarts from its unclipped rectangle before the parent clipper
                // shrinks it.
                foreach ( var c in letters )
                {
                    c.clipped_pos1 = new Vector2( c.pos1.x, c.pos1.y );
                    c.clipped_pos2 = new Vector2( c.pos2.x, c.pos2.y );
                    c.clipped_uv1 = new Vector2( c.uv1.x, c.uv1.y );
                    c.clipped_uv2 = new Vector2( c.uv2.x, c.uv2.y );
                    if ( c.char_info.flipped )
                        c.clip_state = clipper_parent.ClipRect_UVFlipped( tr, ref c.clipped_pos1, ref c.clipped_pos2, ref c.clipped_uv1, ref c.clipped_uv2 );
                    else
                        c.clip_state = clipper_parent.ClipRect( tr, ref c.clipped_pos1, ref c.clipped_pos2, ref c.clipped_uv1, ref c.clipped_uv2 );
                }


                update_mesh = true;
            }
        }

        /// <summary>
        /// Fills only the fields still null, so repeated calls are cheap.
        /// </summary>
        void CacheComponents()
        {
            if ( tr == null )
                tr = this.transform;
            if ( mf == null )
                mf = GetComponent<MeshFilter>();
            if ( mr == null )
                mr = GetComponent<MeshRenderer>();
        }

        /// <summary>
        /// Bumping the shared counter makes every label's next LateUpdate hide its renderer and lay
        /// out again.
        /// </summary>
        public static void FontTextureRebuildCallback()
        {
            font_revision_id++;
            font_revision_change_frame = Time.frameCount;
        }

        /// <summary>
        /// Nothing is rebuilt when the same string is set again while no blocks are active, but
        /// max_character_line_size is still reset.
        /// </summary>
        public void SetText( string t )
        {
            CacheComponents();
            max_character_line_size = 0;
            if ( this.text == t && this.text_blocks == null )
                return;
            rebuild_letters = true;
            this.text = t;
            mr.enabled = false;
            // A single space keeps the string path working with a non-empty string.
            if ( string.IsNullOrEmpty( text ) )
                this.text = " ";
            switch ( auto_multi_line )
            {
                // Splits at '.', trims each piece and joins with ".\n". "Hi. Bye." becomes
                // "Hi.\nBye.\n", since the piece after the last dot is empty.
                case MultilineType.Dot:
                {
                    string[] words = text.Split( '.' );
                    text = string.Empty;
                    for ( int i = 0; i < words.Length; ++i )
                    {
                        if ( i == words.Length - 1 )
                            text += words[i].Trim();
                        else
                        {
                            text += words[i].Trim();
                            text += ".\n";
                        }
                    }
                    break;
                }
            }
            // Clearing blocks makes MakeLetters use the string path.
            this.text_blocks = null;
        }

        /// <summary>
        /// The array is stored as given; wrapping later writes breaks into these block objects.
        /// </summary>
        public void SetTextBlocks( TextBlock[] blocks )
        {
            CacheComponents();
            max_character_line_size = 0;
            this.text_blocks = blocks;
            rebuild_letters = true;
            mr.enabled = false;
        }

        /// <summary>
        /// Affects only the string path, since blocks keep their own colors.
        /// </summary>
        public void SetColor( Color nc )
        {
            if ( color == nc )
                return;
            color = nc;
            rebuild_letters = true;
            if ( mr != null )
                mr.enabled = false;
        }

        /// <summary>
        /// Each '^' closes the current block and the next character picks a palette entry by its
        /// code minus '0'. "a^3b" gives "a" in white and "b" in palettes[3]; a leading code yields
        /// an empty white first block.
        /// </summary>
        public static TextBlock[] MakeTextBlocks( string text )
        {
            List<TextBlock> blocks = new List<TextBlock>();
            TextBlock block = new TextBlock();
            block.color = Color.white;
            bool bBeforeSpecialCode = false;
            int i = 0;
            while ( i < text.Length )
            {
                if ( !bBeforeSpecialCode && text[i] == '^' )
                {
                    ++i;
                    if ( i < text.Length )
                    {
                        blocks.Add( block );
                        // Out-of-range codes are logged and fall back to entry 0.
                        int color_index = (text[i] - '0');
                        if ( color_index < 0 || color_index >= palettes.Length )
                        {
                            Debug.Log( "color_index : " + color_index + "/" + (int)text[i] );
                            color_index = 0;
                        }
                        block = new TextBlock();
                        block.color = palettes[color_index];
                        ++i;
                    }
                    else
                    {
                        // A trailing '^' closes the current block and ends parsing.
                        blocks.Add( block );
                        block = null;
                    }
                }
                else
                {
                    block.text += text[i];
                    ++i;
                }
            }
            if ( block != null )
                blocks.Add( block );
            return blocks.ToArray();
        }

        /// <summary>
        /// Returns a new array with the same block objects plus one new block at the end.
        /// </summary>
        public static TextBlock[] AddTail( TextBlock[] blocks, string text, Color c )
        {
            List<TextBlock> bs = new List<TextBlock>();
            for ( int i = 0; i < blocks.Length; ++i )
            {
                bs.Add( blocks[i] );
            }
            TextBlock block = new TextBlock();
            block.color = c;
            block.text = text;
            bs.Add( block );
            return bs.ToArray();
        }

        /// <summary>
        /// Line count is 1 plus the number of '\n' across all blocks.
        /// </summary>
        public static int CalcTextBlockLineCounts( TextBlock[] ts )
        {
            int max = 1;
            foreach ( TextBlock t in ts )
            {
                foreach ( char c in t.text )
                    if ( c == '\n' )
                        ++max;
            }
            return max;
        }

        /// <summary>
        /// Blocks are joined first because one line can span several blocks.
        /// </summary>
        public static int CalcTextBlockMaxLength( TextBlock[] ts )
        {
            string str = string.Empty;
            foreach ( TextBlock t in ts )
            {
                str += t.text;
            }
            return CalcTextMaxLength( str );
        }

        public static int CalcTextLineCounts( string s )
        {
            int max = 1;
            foreach ( char c in s )
                if ( c == '\n' )
                    ++max;
            return max;
        }

        /// <summary>
        /// Longest '\n'-separated segment in characters, at least 1: "ab\ncde" gives 3, an empty
        /// string gives 1.
        /// </summary>
        public static int CalcTextMaxLength( string s )
        {
            int max = 1;
            string[] words = s.Split( '\n' );
            foreach ( string c in words )
                if ( max < c.Length )
                    max = c.Length;
            return max;
        }

        /// <summary>
        /// 1 when no blocks are set, otherwise 1 plus the '\n' count across blocks.
        /// </summary>
        public int GetTextBlockLineCounts()
        {
            int max = 1;
            if ( text_blocks != null )
            {
                foreach ( TextBlock block in text_blocks )
                {
                    foreach ( char c in block.text )
                        if ( c == '\n' )
                            ++max;
                }
            }
            return max;
        }

        /// <summary>
        /// Glyph pixel units from the text block path; 0 after SetText.
        /// </summary>
        public float GetMaxLineSize()
        {
            return max_character_line_size;
        }

        public override void SetClipper( Clipper c )
        {
            clipper = c;
        }

        public override void SetParentClipper( Clipper c )
        {
            clipper_parent = c;
        }

        /// <summary>
        /// Fade state: the color to apply, whether a fade is active, and the material copy this
        /// component owns.
        /// </summary>
        Color alpha_fading_color = Color.white;
        bool alpha_fading = false;
        Material alpha_fade_material = null;
        // 내부의 마테리얼의 색상을 변경한다.
        public override Material CreateAlphaFadingMaterial()
        {
            // Does nothing without a renderer and a material. Any earlier copy is destroyed first,
            // so only one fade copy exists at a time.
            if ( mr != null && mr.sharedMaterial != null)
            {
                if ( alpha_fade_material != null )
                {
                    Destroy( alpha_fade_material );
                    alpha_fade_material = null;
                }
                // 원본 마테리얼을 변경시키지 않기 위해서 카피본을 만들어서 사용한다.
                Material mat = new Material( mr.sharedMaterial );
                // The copy keeps the render queue of the material it replaces.
                mat.renderQueue = mr.sharedMaterial.renderQueue;
                mat.color = alpha_fading_color;
                mat.hideFlags = HideFlags.HideAndDontSave;
                mr.sharedMaterial = mat;
                alpha_fade_material = mat;
                return mat;
            }
            return null;
        }
        // 알파페이드를 시작 시킨다.
        public override void StartAlphaFading( Color start_color )
        {
            // Marks the fade active so UpdateMesh remakes the copy after each material renewal.
            alpha_fading = true;
            alpha_fading_color = start_color;
            CreateAlphaFadingMaterial();
        }
        // 알파 페이드를 종료 시킨다.
        public override void EndAlphaFading()
        {
            // Destroys the copy and puts back the material from MatManager for this shader,
            // texture and queue.
            alpha_fading = false;
            if ( alpha_fade_material != null )
            {
                Destroy( alpha_fade_material );
                alpha_fade_material = null;
            }
            if ( mr != null )
            {
                mr.sharedMaterial = MatManager.Find_n_Create( GetShader(), font.material.mainTexture, (int)render_queue+render_queue_offset );
            }
        }
        public override void SetAlphaFading( Color c )
        {
            // Starts a fade first if needed, so the color is set on this component's copy.
            if ( mr != null && mr.sharedMaterial != null )
            {
                if ( alpha_fading == false )
                    StartAlphaFading( c );

                mr.sharedMaterial.color = c;
                alpha_fading_color = c;
            }
        }

        public override void MoveRenderQueueOffset(int delta)
        {
            // Only the mesh is flagged, because UpdateMesh renews the material with the new queue.
            render_queue_offset += delta;
            update_mesh = true;
        }


        /// <summary>
        /// Destroys only a mesh carrying the flag UpdateMesh sets, after detaching it from the
        /// filter.
        /// </summary>
        public void OnDestroy()
        {
            // Fetched here rather than using the cached field, which may never have been filled.
            MeshFilter mf = GetComponent<MeshFilter>();
            if ( mf.sharedMesh != null && mf.sharedMesh.hideFlags == HideFlags.HideAndDontSave )
            {
                Mesh mesh = mf.sharedMesh;
                mf.sharedMesh = null;
                DestroyImmediate( mesh );
            }
        }
    }

}
