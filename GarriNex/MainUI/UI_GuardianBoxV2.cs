/*
 * Drives a popup that lists the player's guardians and items, shows the picked guardian or summon
 * stone as a 3D model, and routes button presses to the enchant, growth, sell, material, summon,
 * rune and combine flows of other panels. A lazily created singleton wraps the board component
 * `guardian`; SetTab, SetShowType and SetShowMenu keep its list_type and show_type in step with
 * the titles and tab highlights. Selecting a slot loads models onto stand transforms taken from
 * BgManager, and ClearSelectedGuardian destroys them. Summon, fusion and evolution coroutines
 * raise the input layer, lock board refresh and play timed effects. They then select the new
 * guardian, release the locks and slide the UI back.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TelteLor;
using TelteLor.UI;
using TelteLor.Audio;
using TelteLor.MiniJSON;
using TelteLor.Scene;

using GarriNex.SandBox;
using GarriNex.Effect;
using GarriNex.Popup;

namespace GarriNex.MainUI {
    using ShowType = UI_Guardian_BoardV2.ShowType;

    /// <summary>
    /// Built on PopupPanel and uses its inherited FadeIn, FadeOut, fading and is_fade_out members:
    /// Show fades in, Hide fades out, and OnFadeEnd deactivates the object only after a fade-out.
    /// </summary>
    public class UI_GuardianBoxV2 : PopupPanel {
        [System.Serializable]
        public class StateButton {
            public ButtonControl btn;
            public TextLabel txt;
            public FrameBoard board;

            public Collider col { get { return btn.col; } }

            public void SetCallback( GameObject obj, string method ) {
                btn.SetCallback( obj, method );
            }

            public string text {
                set {
                    txt.SetText( value );
                }
            }

            /// <summary>
            /// Reading returns the wrapped button's state. Writing also looks up the matching
            /// shader by name with Shader.Find on every assignment, so a true value restores the
            /// basic look and false greys the frame.
            /// </summary>
            public bool btn_enable {
                get { return btn.btn_enable; }
                set {
                    btn.btn_enable = value;
                    if( value ) board.SetShader( Shader.Find( "DSCommon/UI/Basic" ) );
                    else board.SetShader( Shader.Find( "DSCommon/UI/Grayscale" ) );
                }
            }

        }

        /// <summary>
        /// Stays null until the first read of `instance`. All static queries below test it, so they
        /// never create the panel themselves.
        /// </summary>
        static UI_GuardianBoxV2 _instance = null;
        public static bool IsValidateInterface() { return _instance != null; }
        /// <summary>
        /// Unlike `instance`, this never instantiates the prefab. It returns false when the panel
        /// has not been created yet, and otherwise reports whether the GameObject is active.
        /// </summary>
        public static bool IsVisible() {
            if( IsValidateInterface() == false ) return false;
            return _instance.gameObject.activeSelf;
        }

        /// <summary>
        /// Creates the panel on first access by loading the "ui/UI_GuardianBoxV2" prefab from
        /// Resources, attaching it to the UI camera and sending InitSingleton. If the prefab has no
        /// UI_GuardianBoxV2 component, the getter returns null and a later access loads the prefab
        /// again.
        /// </summary>
        public static UI_GuardianBoxV2 instance {
            get {
                if( _instance == null ) {
                    GameObject obj = MonoBehaviour.Instantiate( Resources.Load( "ui/UI_GuardianBoxV2", typeof( GameObject ) ) ) as GameObject;
                    obj.name = "UI_GuardianBoxV2";

                    _instance = obj.GetComponent<UI_GuardianBoxV2>();
                    if( _instance != null ) {
                        MainUI_AttachData.AttachToCamera( _instance );
                        // The object is activated here and then deactivated again inside
                        // InitSingleton, so after creation the panel stays hidden until Show is
                        // called.
                        obj.SetActive( true );
                        _instance.SendMessage( "InitSingleton" );
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Takes the deck returned by GetDeck(2) from the character's selected skill set and
        /// returns its entry at index 4. It returns 0 when GetDeck gives null. The sell and
        /// material handlers compare this value with a guardian's uid to refuse touching that
        /// guardian.
        /// </summary>
        public static long GetRepresentedGuardianUid() {
            PlayerCharacter user_data = MainControl.instance.GetCharModel().char_data;

            List<long> deck_list = user_data.GetSkillSelected().GetDeck( 2 );
            if( deck_list == null ) return 0;
            return deck_list[ 4 ];
        }

        /// <summary>
        /// Board that owns the slot list. Its list_type picks the list (0 guardians, 1 items) and
        /// its show_type holds the current mode. Nearly every method here reads or writes these two
        /// fields.
        /// </summary>
        public UI_Guardian_BoardV2 guardian;
        /// <summary>
        /// The stand transforms below are overwritten from BgManager.instance.ref_guardian_tr by
        /// SetRefGuardianTransform during InitSingleton, so values assigned in the inspector do not
        /// last.
        /// </summary>
        public Transform guardian_stand;
        public Transform guardian_pivot;
        public Transform guardian_stand_front;
        public Transform guardian_stand_back;
        public Transform bg_root;

        /// <summary>
        /// Local poses that _StartSummonGuardianByMix copies onto this panel and onto the
        /// condition, cash summon and money info panels instead of playing their slide animations.
        /// </summary>
        public Transform mix_pos_guardian_box;
        public Transform mix_pos_cash_summon;
        public Transform mix_pos_condition;
        public Transform mix_pos_money_info;

        public ButtonControl btn_close;
        public Texture tex_default_empty;

        public TextLabel txt_title;
        public TextLabel txt_sub_title;
        /// <summary>
        /// On the guardian tab this opens guardian slot expansion and on the item tab inventory
        /// expansion. RefreshSlotCount hides it while the item tab is active.
        /// </summary>
        public ButtonControl btn_add_slot;
        public Texture frame_btn_normal;
        public Texture frame_btn_max;
        public Texture frame_btn_red;
        public Texture frame_btn_yellow;

        /// <summary>
        /// Input layer saved by Show before it raises InputModule.layer by one; Hide writes it
        /// back.
        /// </summary>
        private int prev_layer;

        /// <summary>
        /// SetTab matches the array index against guardian.list_type, while OnTab uses each tab's
        /// own tab_index. The array order therefore has to match the tab indices 0 and 1.
        /// </summary>
        public UI_Stage_Tab[] tab_list_sel;
        /// <summary>
        /// Every write also calls guardian.OnSameSlotSelClicked, so a mode change always goes
        /// through the board's same-slot handling before any refresh.
        /// </summary>
        public UI_Guardian_BoardV2.ShowType cur_show_type {
            get { return guardian.show_type; }
            internal set {
                guardian.show_type = value;
                guardian.OnSameSlotSelClicked();
            }
        }

        protected Guardian target_guardian = null;
        protected GameItem target_item = null;

        public UI_Guardian_Equip equip_manager;

        public ButtonControl btn_guardian_enchant;
        public ButtonControl btn_guardian_growth;
        public ButtonControl btn_guardian_sell;
        public ButtonControl btn_guardian_growth2;
        public ButtonControl btn_guardian_sell2;
        public ButtonControl btn_select_guardian_material;

        public ButtonControl btn_summon;
        public ButtonControl btn_summon_all_same;
        public ButtonControl btn_select_ston_material;

        public ButtonControl btn_rune_enchant;
        public ButtonControl btn_rune_sell;
        public ButtonControl btn_rune_mat_enchant;
        public ButtonControl btn_rune_mat_equip;
        public ButtonControl btn_rune_mat_sell;
        public ButtonControl btn_select_rune_material;

        public ButtonControl btn_piece_combine;
        public ButtonControl btn_piece_sell;
        public ButtonControl btn_piece_mat_combine;

        /// <summary>
        /// Reads and writes the update lock of the equip manager.
        /// </summary>
        public bool EquipSelectLock
        {
			get { return equip_manager.update_lock; }
			set { equip_manager.update_lock = value; }
        }

        /// <summary>
        /// Set by SetShowType for every mode except Menu. OnTab uses it up only once: the first tab
        /// press while it is set clears it and restores the equip selection instead of switching
        /// lists.
        /// </summary>
        private bool tab_select_lock = false;
        int revision_guardian = -1;
        int revision_item = -1;
        /// <summary>
        /// Tutorial hook. When it is set, summons report OnSummonFinished(0) at the start and
        /// OnSummonFinished(1) at the end, and StartGuardianAppearEffect skips the paid follow-up
        /// panel.
        /// </summary>
        private TA_Guardian tutorial_callback;

        /// <summary>
        /// Turned off by StartSlideUIAnimation and _StartSummonGuardianByMix, and turned on again
        /// by RestoreSlideUIAnimation. OnDrawGizmos also compares raycast hits against it.
        /// </summary>
        public BoxCollider touch_collider;
        /// <summary>
        /// The primary displayed guardian. It sits at the stand origin, or at the front spot when a
        /// second model exists.
        /// </summary>
        GuardianModel selected_guardian_model;
        /// <summary>
        /// Second displayed guardian, always placed at the back spot. The fusion effect speaks from
        /// both models when both exist.
        /// </summary>
        GuardianModel selected_guardian_model_2;
        /// <summary>
        /// Summon stone model created by _Spawn_GuardianStone. The appear effects spawn their
        /// particles on it and call Start_Destroy on it.
        /// </summary>
        ItemModel selected_guardian_stone;
        /// <summary>
        /// Local rotation of guardian_stand captured by SetRefGuardianTransform. It is written back
        /// by ClearSelectedGuardian and by OnBtnSummon before a summon starts.
        /// </summary>
        Quaternion pivot_rot = Quaternion.identity;
        long pre_loaded_guardian_uid = 0;

        public float start_x = 0.0f;

        /// <summary>
        /// Runs once, through the SendMessage in the `instance` getter. Callbacks are bound by
        /// method-name strings, so renaming a handler below also requires changing its string here.
        /// Some buttons share a handler: growth2 and sell2 share the guardian handlers,
        /// rune_mat_sell uses OnBtnRuneSell, and piece_mat_combine uses OnBtnPieceCombine.
        /// </summary>
        void InitSingleton() {
            gameObject.SetActive( false );

            // Needs BgManager.instance and its ref_guardian_tr array to exist before the panel is
            // first created.
            SetRefGuardianTransform();

            btn_add_slot.SetCallback( gameObject, "OnBtnAddSlot" );

            btn_close.SetCallback( gameObject, "OnBtnClose" );

            foreach( UI_Stage_Tab t in tab_list_sel ) {
                t.SetCallback( gameObject, "OnTab" );
            }

            btn_guardian_enchant.SetCallback( gameObject, "OnBtnGuardianEnchant" );
            btn_guardian_growth.SetCallback( gameObject, "OnBtnGuardianGrowth" );
            btn_guardian_sell.SetCallback( gameObject, "OnBtnGuardianSell" );
            btn_guardian_growth2.SetCallback( gameObject, "OnBtnGuardianGrowth" );
            btn_guardian_sell2.SetCallback( gameObject, "OnBtnGuardianSell" );
            btn_select_guardian_material.SetCallback( gameObject, "OnBtnGuardianMaterial" );

            btn_summon.SetCallback( gameObject, "OnBtnSummon" );
            btn_summon_all_same.SetCallback( gameObject, "OnBtnSummonAllSame" );
            btn_select_ston_material.SetCallback( gameObject, "OnBtnStoneMaterial" );

            btn_rune_enchant.SetCallback( gameObject, "OnBtnRuneEnchant" );
            btn_rune_sell.SetCallback( gameObject, "OnBtnRuneSell" );
            btn_rune_mat_enchant.SetCallback( gameObject, "OnBtnRuneMatEnchant" );
            btn_rune_mat_equip.SetCallback( gameObject, "OnBtnRuneMatEquip" );
            btn_rune_mat_sell.SetCallback( gameObject, "OnBtnRuneSell" );
            btn_select_rune_material.SetCallback( gameObject, "OnBtnRuneMaterial" );

            btn_piece_combine.SetCallback( gameObject, "OnBtnPieceCombine" );
            btn_piece_sell.SetCallback( gameObject, "OnBtnPieceSell" );
            btn_piece_mat_combine.SetCallback( gameObject, "OnBtnPieceCombine" );
        }

        /// <summary>
        /// Assigns the mode and then, for any mode other than Menu, forces the matching tab.
        /// Enchant, Growth, Fusion, Transcendence, Exceed and Rune_Socket pick tab 0; Rune_Equip,
        /// Rune_Compair and Rune_Enchant pick tab 1. Any other type, such as Evolve, keeps the
        /// current tab. Every non-Menu type locks tab switching, Menu unlocks it, and the board is
        /// refreshed last.
        /// </summary>
        public void SetShowType( UI_Guardian_BoardV2.ShowType type ) {
            cur_show_type = type;

            if( type != ShowType.Menu ) {
                // The switch reads the mode back through cur_show_type, which returns
                // guardian.show_type, the value just written from `type`.
                switch( cur_show_type ) {
                    case ShowType.Enchant:
                    case ShowType.Growth:
                    case ShowType.Fusion:
                    case ShowType.Transcendence:
                    case ShowType.Exceed:
                    case ShowType.Rune_Socket:
                        SetTab( 0, true );
                        break;
                    case ShowType.Rune_Equip:
                    case ShowType.Rune_Compair:
                    case ShowType.Rune_Enchant:
                        SetTab( 1, true );
                        break;
                    default:
                        break;
                }
                TabSelectLock( true );
            }
            else TabSelectLock( false );

            guardian.Refresh( false );
        }

        /// <summary>
        /// Returns to Menu mode on the guardian tab. The board is refreshed only if the mode or the
        /// tab actually changed. When nothing changed, the guardian is selected again only if no
        /// slot is selected or a different guardian is. This matters because reselecting goes
        /// through OnSelectedGuardianSlot, which destroys and reloads the 3D model.
        /// </summary>
        public void SetShowMenu( Guardian poset_sel_g ) {
            TabSelectLock( false );

            bool bExecRefresh = false;
            if( cur_show_type != ShowType.Menu ) {
                cur_show_type = ShowType.Menu;

                bExecRefresh = true;
            }

            // list_type 1 is the item tab. Forcing tab 0 also resets the title and the slot
            // counter.
            if( guardian.list_type != 0 ) {
                SetTab( 0, true );

                bExecRefresh = true;
            }

            // After a refresh the old selection may no longer match, so the guardian is always
            // selected again by uid.
            if( bExecRefresh ) {
                guardian.Refresh( false );
                PostSelectGuardian( poset_sel_g );
            }
            else {
                UI_Guardian_Item slot = guardian.GetSelectedGuardianSlot();
                if( slot == null || ( slot != null && slot.GetGuardian() != poset_sel_g ) ) {
                    PostSelectGuardian( poset_sel_g );
                }
            }
        }

        /// <summary>
        /// Unlike the guardian overload, this always forces Menu mode, the item tab and a refresh
        /// before selecting the item by uid. On tab 1 the selection only updates the board, because
        /// OnSelectedGuardianSlot acts on tab 0 alone.
        /// </summary>
        public void SetShowMenu( GameItem gi ) {
            TabSelectLock( false );

            cur_show_type = ShowType.Menu;

            SetTab( 1, true );

            guardian.Refresh( false );
            PostSelectItem( gi );
        }

        /// <summary>
        /// Marks a guardian as used or not used as a material. If it is the current selection, the
        /// board's same-slot handler runs first. Its slot then becomes unusable while `use` is
        /// true. A guardian whose uid is not on the board changes nothing further.
        /// </summary>
        public void SetUseMatarialGuardian( Guardian g, bool use ) {
            UI_Guardian_Item s = guardian.GetSelectedGuardianSlot();
            if( s != null && s.GetGuardian() == g ) guardian.OnSameSlotSelClicked();

            UI_Guardian_Item g_slot = guardian.FindGuardianSlotUid( g.GuardianUid );
            if( g_slot != null ) g_slot.SetSlotUseable( !use );
        }

        /// <summary>
        /// Item version of the method above. The selection is matched by reference against the
        /// slot's GameItem, and the slot is found by ItemUid.
        /// </summary>
        public void SetUseMatarialItem( GameItem gi, bool use ) {
            UI_Guardian_Item s = guardian.GetSelectedGuardianSlot();
            if( s != null && s.GetGuardianStone() == gi ) guardian.OnSameSlotSelClicked();

            UI_Guardian_Item gs_slot = guardian.FindItemSlotUid( gi.ItemUid );
            if( gs_slot != null ) gs_slot.SetSlotUseable( !use );
        }

        /// <summary>
        /// Writes list_type directly instead of calling SetTab, so the title, the tab highlights
        /// and the slot counter are not updated. Only the board content and the mode change.
        /// </summary>
        void ForceChangeTab( int tab, UI_Guardian_BoardV2.ShowType showtype ) {
            guardian.list_type = tab;
            cur_show_type = showtype;

            guardian.Refresh( false );
        }

        /// <summary>
        /// Only sets the flag that OnTab checks. The tab buttons stay enabled; TabSelectEnable is
        /// the method that changes them.
        /// </summary>
        public void TabSelectLock( bool locked ) {
            tab_select_lock = locked;
        }

        public void TabSelectEnable( bool enable ) {
            foreach( UI_Stage_Tab t in tab_list_sel ) {
                t.btn_enable = enable;
            }
        }

        /// <summary>
        /// Does nothing when the tab is already active and force is false. Tab 0 and tab 1 each set
        /// their title, refresh the slot counter and log an analytics event. The highlight loop
        /// then marks the tab whose index equals list_type as selected and gives it the larger
        /// render queue offset, 12 against 10 for the others.
        /// </summary>
        void SetTab( int tab, bool force ) {
            if( guardian.list_type == tab && force == false ) return;

            guardian.list_type = tab;
            switch( tab ) {
                case 0:
                    txt_title.SetText( MultiLangTable.GetString( "GUARDIAN_LIST" ) );
                    RefreshSlotCount();
                    UserDataAnalyzer.GetInstance().LogEvent( GarriNexSandBox.instance.GetGameUserInfo(), EventDescBuilder_Common.TownGuardians() );
                    break;
                case 1:
                    txt_title.SetText( MultiLangTable.GetString( "RUNE_LIST" ) );
                    RefreshSlotCount();
                    UserDataAnalyzer.GetInstance().LogEvent( GarriNexSandBox.instance.GetGameUserInfo(), EventDescBuilder_Common.TownRunes() );
                    break;
            }

            for( int i = 0; i < tab_list_sel.Length; i++ ) {
                if( i == guardian.list_type ) {
                    tab_list_sel[ i ].SetSelect( true );
                    tab_list_sel[ i ].frame_board.render_queue_offset = 12;
                }
                else {
                    tab_list_sel[ i ].SetSelect( false );
                    tab_list_sel[ i ].frame_board.render_queue_offset = 10;
                }
            }
        }

        /// <summary>
        /// Ignores a null slot. Otherwise it updates the board selection, and it loads the model
        /// and equip panel only when the slot holds a guardian. The summon and evolution flows call
        /// it to land on the new guardian.
        /// </summary>
        public void PostSelect( UI_Guardian_Item slot ) {
            if( slot != null ) {
                guardian.OnSlotSelChanged( slot );
                if( slot.GetGuardian() != null ) OnSelectedGuardianSlot( slot );
            }
        }

        /// <summary>
        /// Searches the board's current list by uid and returns null when the guardian is not
        /// listed, for example while the item tab is showing. Some callers read the returned slot
        /// without a null check.
        /// </summary>
        public UI_Guardian_Item PostSelectGuardian( long uid ) {
            UI_Guardian_Item find_slot = guardian.FindGuardianSlotUid( uid );
            if( find_slot != null ) {
                guardian.OnSlotSelChanged( find_slot );
                OnSelectedGuardianSlot( find_slot );
            }

            return find_slot;
        }

        /// <summary>
        /// Same as the guardian lookup but by item uid. OnSelectedGuardianSlot only spawns a stone
        /// model in Menu mode on tab 0.
        /// </summary>
        public UI_Guardian_Item PostSelectItem( long uid ) {
            UI_Guardian_Item find_slot = guardian.FindItemSlotUid( uid );
            if( find_slot != null ) {
                guardian.OnSlotSelChanged( find_slot );
                OnSelectedGuardianSlot( find_slot );
            }

            return find_slot;
        }

        /// <summary>
        /// Dereferences g, so a null guardian throws NullReferenceException; the item overload
        /// below does the same with gi.
        /// </summary>
        public void PostSelectGuardian( Guardian g ) {
            PostSelectGuardian( g.GuardianUid );
        }

        public void PostSelectItem( GameItem gi ) {
            PostSelectItem( gi.ItemUid );
        }

        public void RuneMenuOpen( Guardian g ) {
        }

        public void EquipRuneAddApply( GameItem ga, short slot_id ) {
        }

        /// <summary>
        /// Opens on the guardian tab in Menu mode with no preselection and no summon.
        /// </summary>
        public void Show() {
            Show( 0, 0 );
        }

        /// <summary>
        /// Returns immediately when the panel is already active. A sel_item equal to the
        /// GuardianStone target type opens the item tab; any other value opens the guardian tab.
        /// The uid picks the follow-up: 0 does nothing, a negative value starts a cash summon once
        /// the fade-in ends, and a positive value selects an item when sel_item is above 0,
        /// otherwise a guardian. For example, Show(-1, 0) opens the guardian list and then starts a
        /// cash summon.
        /// </summary>
        public void Show( long uid, int sel_item ) {
            if( gameObject.activeSelf ) return;

            // Hides the guardian info, clears any selection left from the previous visit and sets
            // Menu mode before the first refresh.
            equip_manager.guardian_info.Hide();

            TabSelectLock( false );
            equip_manager.ClearSelection();

            if( sel_item == (int)GameItemData.ItemTargetType.GuardianStone )
            {
				SetTab(1, true);
				guardian.list_type = 1;
            }
            else
            {
				SetTab(0, true);
				guardian.list_type = 0;
            }
            guardian.show_type = UI_Guardian_BoardV2.ShowType.Menu;
            guardian.Refresh( false );

            equip_manager.Hide();

            // Raises the global input layer by one and assigns it to every control under this
            // panel. Hide restores prev_layer, so every Show must be paired with a Hide or the
            // layer stays raised.
            prev_layer = InputModule.layer;
            InputModule.layer = prev_layer + 1;
            BaseControl.SetInputLayer( transform, InputModule.layer );

            equip_manager.control_layer = InputModule.layer;
            AlphaFader.SceneChangeBackButtonLock = false;

            // The cash summon buttons are moved onto the same raised layer before that panel is
            // shown; Hide moves them back to the restored layer.
            UI_CashSummon.instance.btn_summon_guardian.SetInputLayer( InputModule.layer );
            UI_CashSummon.instance.btn_summon_friend_point.SetInputLayer( InputModule.layer );
            UI_CashSummon.instance.Show();

            BgManager.HideMainHud_Bottom();

            // The object is activated before FadeIn. _StartCashSummon polls `fading` until the
            // fade-in finishes.
            gameObject.SetActive( true );
            FadeIn();

            if( uid != 0 ) {
                if( uid < 0 ) {
                    StartCoroutine( _StartCashSummon() );
                }
                else {
                    if( sel_item > 0 ) {
                        PostSelectItem( uid );
                    }
                    else {
                        PostSelectGuardian( uid );
                    }
                }
            }

        }

        /// <summary>
        /// Restores the input layer first, so the cash summon buttons pick up the lower layer. It
        /// then destroys the displayed models and fades out, and OnFadeEnd deactivates the object.
        /// The bottom HUD is restored only by OnBtnClose, not here.
        /// </summary>
        public void Hide() {
            InputModule.layer = prev_layer;

            UI_CashSummon.instance.Hide();

            ClearSelectedGuardian();

            UI_CashSummon.instance.btn_summon_guardian.SetInputLayer( InputModule.layer );
            UI_CashSummon.instance.btn_summon_friend_point.SetInputLayer( InputModule.layer );

            FadeOut();
        }

        /// <summary>
        /// Deactivates the object only after a fade-out; a completed fade-in leaves the panel
        /// active.
        /// </summary>
        void OnFadeEnd() {
            if( is_fade_out ) gameObject.SetActive( false );
        }

        /// <summary>
        /// On the guardian tab, shows the "count/total" label, tinted red when the count is above
        /// the slot limit. For example, 52 guardians with 50 slots gives a red "52/50", while 50/50
        /// keeps the default grey tint. On the item tab both the label and the add-slot button are
        /// hidden.
        /// </summary>
        public void RefreshSlotCount() {
            int count = 0;            
            int total_slot_count = 0;            

            switch( guardian.list_type ) {
                case 0:
                    btn_add_slot.gameObject.SetActive( true );
                    txt_sub_title.gameObject.SetActive( true );

                    count = GarriNexSandBox.instance.GetGameUserInfo().GetUserGuardianSlot().GetGuardianCount();
                    total_slot_count = GarriNexSandBox.instance.GetGameUserInfo().GuardianSlotCount;
                    if( count > total_slot_count ) {
                        txt_sub_title.SetColor( Color.red );
                    }
                    else {
                        txt_sub_title.SetColor( new Color( 0.83f, 0.78f, 0.78f ) );
                    }

                    txt_sub_title.SetText( string.Format( "{0}/{1}", count, total_slot_count ) );

                    break;
                case 1:
                    btn_add_slot.gameObject.SetActive( false );
                    txt_sub_title.gameObject.SetActive( false );
                    break;
            }
        }

        void OnBtnAddSlot( ButtonControl b ) {
            switch( guardian.list_type ) {
                case 0:
                    UI_Popup_Buy.Spawn_ExpandGuardianSlot();
                    break;

                case 1:
                    UI_Popup_Buy.Spawn_ExpandInventory();
                    break;
            }
        }

        /// <summary>
        /// Ends the guardian background and restores the bottom HUD. It then hides the enchant and
        /// grow-step panels directly and the rune-enchant, evolution and evolve-enchant panels only
        /// when they report visible. Finally it asks MainControl to prepare the leader guardian
        /// model before hiding this panel.
        /// </summary>
        void OnBtnClose( ButtonControl b ) {
            BgManager.instance.End_Guardian();

            BgManager.ShowMainHud_Bottom();

            UI_GuardianEnchant.instance.Hide();
            UI_GuardianGrowStep.instance.Hide();
            if( UI_RuneEnchant.IsVisible() ) UI_RuneEnchant.instance.Hide();
            if( UI_GuardianEvolution.IsVisible() ) UI_GuardianEvolution.instance.Hide();
            if( UI_Guardian_Evolve_Enchant.IsVisible() ) UI_Guardian_Evolve_Enchant.instance.Hide();

            MainControl.instance.PrepareLeaderGuardianModel();

            Hide();
        }

        /// <summary>
        /// Pressing the active tab does nothing. While tabs are locked, the press only unlocks them
        /// and restores the equip selection. While the equip panel is active, the guardian tab
        /// restores the selection and the item tab auto-selects an equipable slot, and neither
        /// switches the list. Only when none of these apply does the tab change, unforced, followed
        /// by a refresh.
        /// </summary>
        void OnTab( UI_Stage_Tab t ) {
            if( guardian.list_type == t.tab_index ) return;

            if( tab_select_lock ) {
                tab_select_lock = false;
                // Reads the guardian in the equip panel's first slot, so `slots` must hold at
                // least one entry.
                equip_manager.RestoreSelection( equip_manager.slots[ 0 ].GetGuardian(), null );
                return;
            }

            if( t.tab_index == 0 ) {
                if( equip_manager.gameObject.activeSelf ) {
                    equip_manager.RestoreSelection( equip_manager.slots[ 0 ].GetGuardian(), null );
                    return;
                }
            }
            else if( t.tab_index == 1 ) {
                if( equip_manager.gameObject.activeSelf ) {
                    equip_manager.AutoSelectEquipableSlot();
                    return;
                }
            }

            SetTab( t.tab_index, false );
            guardian.Refresh( false );
        }

        /// <summary>
        /// In Menu mode on the guardian tab, clears the displayed models, resets the equip panel's
        /// first slot and hides the equip panel. In any other mode nothing changes.
        /// </summary>
        void OnSelectSameGuardianSlot() {
            if( guardian.list_type == 0 && cur_show_type == ShowType.Menu && guardian.list_type == 0 ) {
                ClearSelectedGuardian();

                equip_manager.slots[ 0 ].Init();
                equip_manager.Hide();
            }
        }

        /// <summary>
        /// Acts only in Menu mode on the guardian tab; in other modes the displayed models stay
        /// while the player picks targets or materials. A guardian slot opens the equip panel and
        /// loads the model. A stone slot hides the equip panel and spawns a stone model only for
        /// summon stones. In both cases the previous models are destroyed first.
        /// </summary>
        void OnSelectedGuardianSlot( UI_Guardian_Item new_slot ) {
            if( cur_show_type == ShowType.Menu && guardian.list_type == 0 ) {
                ClearSelectedGuardian();

                if( new_slot.GetGuardian() != null ) {
                    equip_manager.Show( new_slot.GetGuardian() );

                    // `instance` returns this same object once the singleton exists.
                    instance.SetDisplayFirstGuardian( new_slot.GetGuardian() );
                }
                else if( new_slot.GetGuardianStone() != null ) {
                    equip_manager.Hide();

                    GameItem gi = new_slot.GetGuardianStone();
                    if( gi.IsGuardianSummonStone() ) {
                        StartCoroutine( _Spawn_GuardianStone( gi.GetItemType() ) );
                    }
                }
            }
        }

        public void HideSummonAndEquip() {
            equip_manager.Hide();
            UI_CashSummon.instance.Hide();
        }

        /// <summary>
        /// The equip panel is reactivated only when its first slot still holds a guardian; the cash
        /// summon panel is always shown again.
        /// </summary>
        public void ShowSummonAndEquip() {
            if( equip_manager.slots[ 0 ].GetGuardian() != null ) {
                equip_manager.gameObject.SetActive( true );
                equip_manager.FadeIn();
            }
            UI_CashSummon.instance.Show();
        }

        /// <summary>
        /// May be null when nothing is selected. Most handlers below dereference it at once.
        /// </summary>
        UI_Guardian_Item SelectedSlot { get { return guardian.GetSelectedGuardianSlot(); } }

        /// <summary>
        /// Returns true when the action must be refused because too few Normal-usage guardians
        /// would be left; material-type guardians are not counted. For the enchant-like modes, it
        /// is true when fewer than 4 Normal guardians exist. For Growth and Evolve, guardians
        /// already registered in the evolution panel are subtracted first: 5 Normal with 2
        /// registered gives 5 - 2 = 3 &lt; 4, so the action is refused. In Menu, 4 Normal guardians
        /// give 4 &lt; 4 = false, so selling is allowed.
        /// </summary>
        bool CheckMiniumGuardain( UI_Guardian_BoardV2.ShowType show_type ) {
            List<Guardian> full_list = GarriNexSandBox.instance.GetGameUserInfo().GetUserGuardianSlot().GetDisplayList();
            List<Guardian> list = new List<Guardian>();
            foreach( Guardian g in full_list ) {
                if( g.UsageType == RefGuardian.UsageType.Normal ) list.Add( g );
            }

            int evolved_count = 0;
            switch( show_type ) {
                case ShowType.Enchant:
                case ShowType.Fusion:
                case ShowType.Transcendence:
                case ShowType.Exceed:
                case ShowType.Rune_Socket:
                return list.Count < 4;

                case ShowType.Growth:
                case ShowType.Evolve:
                foreach( Guardian g in list ) {
                    if( UI_GuardianEvolution.instance.IsRegisterGuardian( g ) ) { evolved_count += 1; }
                }
                break;
            }

            return ( list.Count - evolved_count ) < 4;
        }

        ///////////////////////////////////////////////////////////////////////////////////////////
        // Growth
        void OnBtnGuardianEnchant( ButtonControl b ) {
            Guardian g = SelectedSlot.GetGuardian();
            if( g == null ) return;

            if( Guardian.CanEnchant( g ) ) {
                if( VersionConfig.IsPatchApplied( "guardian_evolve" ) ) {
                    UI_Guardian_Evolve_Enchant.instance.Show();
                    UI_Guardian_Evolve_Enchant.instance.Setup( SelectedSlot.GetGuardian() );
                }
                else {
                    UI_GuardianEnchant.instance.Show();
                    UI_GuardianEnchant.instance.SetTargetGuardian( SelectedSlot.GetGuardian(), UI_GuardianEnchant.EnchantType.Normal );
                }
            }

            else if( Guardian.CanFusion( g ) ) {
                UI_GuardianGrowStep.instance.Setup( g );
            }

            else if( Guardian.CanTranscendence( g ) ) {
                UI_GuardianEnchant.instance.Show();
                UI_GuardianEnchant.instance.SetTargetGuardian( SelectedSlot.GetGuardian(), UI_GuardianEnchant.EnchantType.Beyond );
            }

            HideSummonAndEquip();
        }

        /// <summary>
        /// The checks run in the order garrinex, level exceed, then evolution, and only the first
        /// matching path opens.
        /// </summary>
        void OnBtnGuardianGrowth( ButtonControl b ) {
            Guardian g = SelectedSlot.GetGuardian();
            if( g == null ) return;

            if( Guardian.CanGarrinexBy( g ) ) {
                UI_GuardianEvolution.instance.Setup( g, UI_GuardianEvolution.GrowthType.Growth );
            }
            else if( Guardian.CanLevelExceed( g ) ) {
                UI_GuardianEnchant.instance.Show();
                UI_GuardianEnchant.instance.SetTargetGuardian( SelectedSlot.GetGuardian(), UI_GuardianEnchant.EnchantType.LevelExceed );
            }
            else if( Guardian.CanEvolution( g ) ) {
                UI_GuardianEvolution.instance.Setup( g, UI_GuardianEvolution.GrowthType.Evolve );
            }

            HideSummonAndEquip();
        }

        /// <summary>
        /// Refuses the guardian whose uid GetRepresentedGuardianUid returns, then refuses when
        /// CheckMiniumGuardain blocks the current mode, and only then opens the sell popup.
        /// </summary>
        void OnBtnGuardianSell( ButtonControl b ) {
            Guardian g = SelectedSlot.GetGuardian();
            if( g == null ) return;
			if( GetRepresentedGuardianUid() == g.GuardianUid ) {
                UI_Popup.Spawn_CommonAlert( MultiLangTable.GetString( "UI_POPUP_REPRESENT_GUARDIAN_CHECKED" ) );
                return;
            }
            if( CheckMiniumGuardain( cur_show_type ) ) {
                UI_Popup.Spawn_CommonAlert( MultiLangTable.GetString( "UI_POPUP_MINIMUM_GUARDIAN_CHECKED" ) );
                return;
            }

            UI_Popup_Buy.Spawn_SellGuardian(g);
        }

        /// <summary>
        /// After the represented-guardian check, the minimum-count check applies only to guardians
        /// whose usage type is not Material, because CheckMiniumGuardain counts only Normal
        /// guardians.
        /// </summary>
        void OnBtnGuardianMaterial( ButtonControl b ) {
            Guardian mat_g = SelectedSlot.GetGuardian();
            if( mat_g == null ) return;

            if( GetRepresentedGuardianUid() == mat_g.GuardianUid ) {
                UI_Popup.Spawn_CommonAlert( MultiLangTable.GetString( "UI_POPUP_REPRESENT_GUARDIAN_CHECKED" ) );
                return;
            }

            if( mat_g.UsageType != RefGuardian.UsageType.Material ) {
                if( CheckMiniumGuardain( cur_show_type ) ) {
                    UI_Popup.Spawn_CommonAlert( MultiLangTable.GetString( "UI_POPUP_MINIMUM_GUARDIAN_CHECKED" ) );
                    return;
                }
            }

            // In the enchant, transcendence, exceed and growth modes, a material must have grade 5
            // or lower and must not exceed the target's grade. With a target of grade 4, a grade 5
            // material is refused; with a target of grade 6, a grade 6 material is still refused
            // because 6 > 5. Fusion and Evolve add the material without a grade check, and
            // Rune_Socket hands it to the equip panel's locked popup.
            switch( guardian.show_type ) {
                case ShowType.Enchant:
                    if( VersionConfig.IsPatchApplied( "guardian_evolve" ) ) {
                        if( mat_g.GetGrade() > 5 || mat_g.GetGrade() > UI_Guardian_Evolve_Enchant.instance.guardian_info.target_guardian.GetGrade() ) {
                            UI_Popup.Spawn_WarningEvolveEnchantGuardianGrade( mat_g );
                            return;
                        }
                        UI_Guardian_Evolve_Enchant.instance.AddMaterial( mat_g );
                    }
                    else {
                        if( mat_g.GetGrade() > 5 || mat_g.GetGrade() > UI_GuardianEnchant.instance.GetTargetGuardian().GetGrade() ) {
                            UI_Popup.Spawn_WarningEnchantGuardianGrade( mat_g );
                            return;
                        }
                        UI_GuardianEnchant.instance.SetMatGuardian( mat_g );
                    }
                    break;

                case ShowType.Transcendence:
                case ShowType.Exceed:
                    if( mat_g.GetGrade() > 5 || mat_g.GetGrade() > UI_GuardianEnchant.instance.GetTargetGuardian().GetGrade() ) {
                        UI_Popup.Spawn_WarningEnchantGuardianGrade( mat_g );
                        return;
                    }
                    UI_GuardianEnchant.instance.SetMatGuardian( mat_g );
                    break;

                case ShowType.Fusion:
                    UI_GuardianGrowStep.instance.SetMatGuardian( mat_g );
                    break;

                case ShowType.Growth:
                    if( mat_g.GetGrade() > 5 || mat_g.GetGrade() > UI_GuardianEvolution.instance.info.slot.GetGuardian().GetGrade() ) {
                        UI_Popup.Spawn_WarningEnchantGuardianGrade( mat_g );
                        return;
                    }
                    UI_GuardianEvolution.instance.AddMaterial( mat_g );
                    break;

                case ShowType.Evolve:
                    UI_GuardianEvolution.instance.AddMaterial( mat_g );
                    break;

                case ShowType.Rune_Socket:
                    equip_manager.popup_menu_locked.SetMaterialGuardian( mat_g );
                    break;
            }

            // Runs only after a material was actually handed over, because every refusal above
            // returns before reaching this line.
            guardian.OnSameSlotSelClicked();
        }

        /// <summary>
        /// Passes the selected slot's stone to the evolution panel without a null check; this is
        /// wired to the stone-material button.
        /// </summary>
        void OnBtnStoneMaterial( ButtonControl b ) {
            UI_GuardianEvolution.instance.AddMaterial( SelectedSlot.GetGuardianStone() );
        }

        /// <summary>
        /// Summons every stone slot sharing the selected stone's RefId, one request each. It raises
        /// the input layer and locks touch and refresh for the whole run. The selected slot is
        /// captured before the selection is cleared, summoned first, and removed from the list so
        /// it is not summoned twice. After a final 1 s wait, forced revision updates make the
        /// unlocked board pick up the new guardians.
        /// </summary>
        IEnumerator OnBtnSummonAllSame( ButtonControl b ) {
            InputModule.LayerUp();

            guardian.SetLockTouch( true );
            guardian.SetRefreshLock( true );

            UI_Guardian_Item select_slot = guardian.GetSelectedGuardianSlot();
            guardian.OnSameSlotSelClicked();
            ClearSelectedGuardian();

            GameItem guardian_stone = select_slot.GetGuardianStone();
            if( guardian_stone != null ) {
                List<UI_Guardian_Item> list_stone = guardian.GetGuardianStoneList( guardian_stone.RefId );
                list_stone.Remove( select_slot );

                yield return StartCoroutine( _SummonGuardianStoneByInven( select_slot ) );

                UI_Guardian_RowV2 cur_row = null;
                foreach( UI_Guardian_Item stone_slot in list_stone ) {
                    // Slots whose stone stack holds more than one piece are skipped; each request
                    // uses one slot's ItemUid.
                    if( stone_slot.GetGuardianStone().Count > 1 ) continue;

                    // The board scrolls and rearranges only when the next stone sits in a
                    // different row than the previous one, and each summon is spaced 0.2 s apart.
                    if( cur_row != stone_slot.owner2 ) {
                        cur_row = stone_slot.owner2;
                        guardian.SetForceScrollToTop( cur_row );
                        guardian.MarkRearrange();
                    }

                    yield return new WaitForSeconds( 0.2f );

                    yield return StartCoroutine( _SummonGuardianStoneByInven( stone_slot ) );
                }
            }

            yield return new WaitForSeconds( 1.0f );

            guardian.ForceGuardianRevUpdate();
            guardian.ForceItemRevUpdate();
            guardian.SetRefreshLock( false );

            guardian.SetLockTouch( false );

            InputModule.LayerDown();
        }

        // summon guardian
        IEnumerator OnBtnSummon( ButtonControl b ) {
            UI_Chat.instance.gameObject.SetActive( false );

            if( tutorial_callback != null ) {
                tutorial_callback.OnSummonFinished( 0 );
            }

            GameItem guardian_stone = guardian.GetSelectedGuardianSlot().GetGuardianStone();
            if( guardian_stone != null ) {
                if( guardian_stone.GetItemType() == (int)GameItemData.ItemType.Guardian_select_17_Stone ||
                    guardian_stone.GetItemType() == (int)GameItemData.ItemType.Guardian_select_20_Stone ) {
                    UI_Chat.instance.gameObject.SetActive( true );
                    UI_SelectSummon.instance.Show( guardian_stone );
                    yield break;
                }

                guardian_stand.localRotation = this.pivot_rot;

                InputModule.LayerUp();

                UI_Achievement_Completed.instance.SetUpdateLock( true );
                JsonDic result = new JsonDic();

                guardian.SetRefreshLock( true );

                yield return GarriNexSandBox.instance.SummonGuardianReq( 1, guardian_stone.ItemUid, result );
                if( result.GetString( "result" ) == "ok" ) {
                    UserQuest.Check_n_Complete( (int)UserQuest.ID.Q460_First_Summon_Guardian, 0, 0 );
                    // Applies when the Guardian_CanEnchant event is not yet registered. If the
                    // first returned guardian has Normal usage and its evolution group now holds
                    // more than one of the player's guardians, the event is raised with the
                    // argument 5. The same check appears in the other summon paths.
                    if( UserGameFunction.instance.IsContain( UserGameFunction.EventID.Guardian_CanEnchant, 0 ) == false ) {
                        List<object> guardians = result.GetArray( "_guardians" );
                        JsonDic guardian_data = ( JsonDic )guardians[ 0 ];
                        int RefId = guardian_data.GetInt( "ref_id" );
                        RefGuardian.RefGuardian_Record ref_gdata = RefGuardian.GetGuardian( RefId );
                        if( ref_gdata.usage_type == (short)RefGuardian.UsageType.Normal ) {
                            List<Guardian> temp_guardian = GarriNexSandBox.instance.GetGameUserInfo().GetUserGuardianSlot().GetDisplayListByGroupId( ref_gdata.evolution_group_id ); ;
                            if( temp_guardian.Count > 1 ) {
                                UserGameFunction.instance.RizeEventGuardian( 5 );
                            }
                        }
                    }

                    // Marks the summon as paid for the cash event stone or the FREE_EVENT ref id.
                    // StartGuardianAppearEffect reads paid_summon to decide whether the cash
                    // follow-up panel opens.
                    if( guardian_stone.GetItemType() == (int)GameItemData.ItemType.SummonByCash_EventStone || guardian_stone.RefId == (int)RefGuardian.Selectable_Product.FREE_EVENT ) {
                        paid_summon = true;
                    }
                    else {
                        paid_summon = false;
                    }
                    yield return StartCoroutine( StartGuardianAppearEffect( result ) );

                    // By now the appear effect has called PostSelect on the new guardian, so the
                    // selected slot holds that guardian for the analytics event.
                    if( guardian.GetSelectedGuardianSlot() != null ) {
                        Guardian new_g = guardian.GetSelectedGuardianSlot().GetGuardian();
                        if( guardian_stone.GetItemType() == (int)GameItemData.ItemType.SummonByCash_EventStone ) {
                            GA_GarriNexEvent.WriteEvent_ObtainedGuardian( new_g.GetName_en(), new_g.GetGuardianType(), ObtainedWhere.Gacha_Cash );
                        }
                        else {
                            GA_GarriNexEvent.WriteEvent_ObtainedGuardian( new_g.GetName_en(), new_g.GetGuardianType(), ObtainedWhere.GuardianStone );
                        }
                    }
                }
                else {
                    guardian.SetRefreshLock( false );
                }

                UI_Achievement_Completed.instance.SetUpdateLock( false );

                InputModule.LayerDown();
            }

            UI_Chat.instance.gameObject.SetActive( true );

            if( tutorial_callback != null ) {
                tutorial_callback.OnSummonFinished( 1 );
            }
        }

        ///////////////////////////////////////////////////////////////////////////////////////////
        // Rune
        void OnBtnRuneEnchant( ButtonControl b ) {
            UI_RuneEnchant.instance.Show();
            UI_RuneEnchant.instance.SetTargetItem( SelectedSlot.GetGuardianStone() );

            HideSummonAndEquip();
        }

        void OnBtnRuneSell( ButtonControl b ) {
            GameItem gi = SelectedSlot.GetGuardianStone();
            if( gi == null ) return;

            UI_Popup_Buy.Spawn_SellRuneItem( gi );
        }

        void OnBtnRuneMatEnchant( ButtonControl b ) {
            UI_RuneEnchant.instance.Show();
            UI_RuneEnchant.instance.SetTargetItem( SelectedSlot.GetGuardianStone() );

            HideSummonAndEquip();
        }

        /// <summary>
        /// Equips the selected item through the equip panel with no null check on the selection.
        /// </summary>
        void OnBtnRuneMatEquip( ButtonControl b ) {
            GameItem gi_mat = SelectedSlot.GetGuardianStone();

            equip_manager.EquipRune( gi_mat );
        }

        /// <summary>
        /// In Rune_Equip mode the button does nothing. In Rune_Enchant mode the selected item is
        /// passed as a material with the flag true, and the summon and equip panels are hidden.
        /// </summary>
        void OnBtnRuneMaterial( ButtonControl b ) {
            switch( guardian.show_type ) {
                case ShowType.Rune_Equip:
                    break;
                case ShowType.Rune_Enchant:
                    UI_RuneEnchant.instance.SetMatGameItem( SelectedSlot.GetGuardianStone(), true );
                    HideSummonAndEquip();
                    break;
            }
        }

        /// <summary>
        /// Opens the forge with the selected item and then runs the board's same-slot handler;
        /// there is no null check on the item.
        /// </summary>
        void OnBtnPieceCombine( ButtonControl b ) {
            GameItem gi = SelectedSlot.GetGuardianStone();

            UI_GuardianForge.instance.Show();
            UI_GuardianForge.instance.Setup( gi );

            guardian.OnSameSlotSelClicked();
        }

        /// <summary>
        /// Non-stackable items go to the single-item sell popup; stackable ones open the count
        /// picker so the player can choose how many to sell.
        /// </summary>
        void OnBtnPieceSell( ButtonControl b ) {
            GameItem gi = SelectedSlot.GetGuardianStone();
            if( gi == null ) return;

            if( gi.IsStackable() == false ) {
                UI_Popup_Buy.Spawn_SellEquipItem( gi );
            }
            else {
                UI_Popup_StackCount.instance.Show( gi );
            }
        }

        // summon stone item
        IEnumerator _SummonGuardianStoneByInven( UI_Guardian_Item slot ) {
            GameItem guardian_stone = slot.GetGuardianStone();
            if( guardian_stone != null ) {
                JsonDic result = new JsonDic();
                yield return GarriNexSandBox.instance.SummonGuardianReq( 1, guardian_stone.ItemUid, result );

                if( result.GetString( "result" ) == "ok" ) {
                    List<object> guardians = result.GetArray( "_guardians" );
                    JsonDic dic = ( JsonDic )guardians[ 0 ];
                    long new_guardian_uid = dic.GetLong( "guardian_uid" );

                    if( UserGameFunction.instance.IsContain( UserGameFunction.EventID.Guardian_CanEnchant, 0 ) == false ) {
                        int RefId = dic.GetInt( "ref_id" );
                        RefGuardian.RefGuardian_Record ref_gdata = RefGuardian.GetGuardian( RefId );
                        if( ref_gdata.usage_type == (short)RefGuardian.UsageType.Normal ) {
                            List<Guardian> temp_guardian = GarriNexSandBox.instance.GetGameUserInfo().GetUserGuardianSlot().GetDisplayListByGroupId( ref_gdata.evolution_group_id ); ;
                            if( temp_guardian.Count > 1 ) {
                                UserGameFunction.instance.RizeEventGuardian( 5 );
                            }
                        }
                    }

                    Effect_BasicParam.AsyncSpawnResult ar = new Effect_BasicParam.AsyncSpawnResult();
                    yield return Effect_BasicParam.Spawn( "ui_skill_upgrade", AssetType.etc, slot.board.transform, slot.board.transform, ar );
                    if( ar.effect_result == null ) yield break;

                    slot.change_ebp = ar.effect_result;
                    slot.change_ebp_destroy_time = Time.time + slot.change_ebp.animation_length;

                    UserGuardianSlot guardian_slot = GarriNexSandBox.instance.GetGameUserInfo().GetUserGuardianSlot();
                    Guardian new_g = guardian_slot.FindByUid( new_guardian_uid );

                    slot.Init();
                    slot.Setup( new_g );
                }
            }
        }

        public void TryToCombine( GameItem gi ) {
            StartCoroutine( _tryToCombine( gi ) );
        }
        /// <summary>
        /// Checks capacity first. A soul-stone combine needs an inventory display count below
        /// InventorySize, and a material-guardian combine needs a guardian count below the slot
        /// limit; with 50 of 50 slots used, the expand popup opens instead. The request then runs
        /// with the input layer raised and board refresh locked. Item types outside these two make
        /// no request.
        /// </summary>
        IEnumerator _tryToCombine( GameItem gi ) {
            short cur_type = gi.GetItemType();
            switch( cur_type ) {
                case (int)GameItemData.ItemType.Rune_stone_Soul_stone:
                    PlayerCharacter pc_data = MainControl.instance.GetCharModel().char_data;
                    PcInventory cur_inven = pc_data.GetInventory();
                    if( cur_inven.GetDisplayList().Length >= pc_data.InventorySize ) {
                        UI_Popup_Buy.Spawn_ExpandInventory();
                        yield break;
                    }
                    break;

                case (int)GameItemData.ItemType.Guardian_GuardianUpgradeMaterial:
                    if( GarriNexSandBox.instance.GetGameUserInfo().GetUserGuardianSlot().GetGuardianCount() >= GarriNexSandBox.instance.GetGameUserInfo().GuardianSlotCount ) {
                        UI_Popup_Buy.Spawn_ExpandGuardianSlot();
                        yield break;
                    }
                    break;
            }

            InputModule.LayerUp();

            guardian.SetRefreshLock( true );
            JsonDic result = new JsonDic();
            switch( cur_type ) {
                case (int)GameItemData.ItemType.Rune_stone_Soul_stone:  // make Soul stone
                    yield return GarriNexSandBox.instance.MakeSoulStoneReq( ( int )gi.ItemUid, result );
                    break;

                case (int)GameItemData.ItemType.Guardian_GuardianUpgradeMaterial:  // make material guardian
                    yield return GarriNexSandBox.instance.MakeEvolvingMaterialGuardianReq( ( int )gi.ItemUid, result );
                    break;
            }

            UI_Guardian_Item result_slot = null;
            if( result.GetString( "result" ) == "ok" ) {
                // After 0.5 s the result is placed in the board's last slot. The error branch
                // below releases the locks and reports the server's result string instead.
                yield return new WaitForSeconds( 0.5f );

                switch( cur_type ) {
                    case (int)GameItemData.ItemType.Rune_stone_Soul_stone:  // make Soul stone
                        GameItem result_item = new GameItem();
                        // The parsed item is used only for its uid. The board receives the
                        // instance held in the player's inventory, looked up by that uid.
                        result_item.Parse( result.GetDic( "result_item" ) );
                        PlayerCharacter pc_data = MainControl.instance.GetCharModel().char_data;
                        GameItem real_item = pc_data.GetInventory().FindItemByUid( result_item.ItemUid );

                        guardian.InsertItemLastSlot( real_item );
                        break;

                    case (int)GameItemData.ItemType.Guardian_GuardianUpgradeMaterial:  // make material guardian
                        List<object> guardians = result.GetArray( "_guardians" );
                        JsonDic guardian_data = ( JsonDic )guardians[ 0 ];
                        long guardian_uid = guardian_data.GetLong( "guardian_uid" );

                        // Like the soul-stone branch, this looks up the live Guardian by the
                        // returned uid instead of building one from the response.
                        Guardian real_guardian = GarriNexSandBox.instance.GetGameUserInfo().GetUserGuardianSlot().FindByUid( guardian_uid );

                        guardian.InsertGuardianLastSlot( real_guardian );
                        break;
                }
            }
            else {
                // The refresh lock is released on the error path.
                guardian.SetRefreshLock( false );
                InputModule.LayerDown();
                UI_Popup.Spawn_CommonSendReqError( result.GetString( "result" ) );
                yield break;
            }

            // Forcing both revision updates before unlocking makes the next refresh rebuild the
            // board from the changed data.
            guardian.ForceGuardianRevUpdate();
            guardian.ForceItemRevUpdate();
            guardian.SetRefreshLock( false );

            InputModule.LayerDown();
        }

        public TA_Guardian GetGuardianTutorialCallback() {
            return this.tutorial_callback;
        }

        public void SetGuardianTutorialCallback( TA_Guardian callback ) {
            this.tutorial_callback = callback;
        }

        ///////////////////////////////////////////////////////////////////////////////////////////
        // Create Model

        IEnumerator _Spawn_GuardianStone( int type ) {
            string name = string.Empty;

            switch( type ) {
                case (int)GameItemData.ItemType.Rune_stone_Moonstone:
                    name = "mainui_summon_stone_star";
                    break;
                case (int)GameItemData.ItemType.SummonByCash_EventStone:
                    name = "mainui_summon_stone_moon";
                    break;

                case (int)GameItemData.ItemType.Rune_stone_Starstone:
                    name = "mainui_summon_stone_star";
                    break;
                case (int)GameItemData.ItemType.Guardian_select_17_Stone:
                case (int)GameItemData.ItemType.Guardian_select_20_Stone:
                    name = "mainui_summon_stone_moon";
                    break;
            }

            AssetLoadResult ar = new AssetLoadResult();
            yield return StartCoroutine( ItemModel.CreateModel( name, ar ) );

            GameObject new_o = ( GameObject )ar.obj_result;
            selected_guardian_stone = new_o.GetComponent<ItemModel>();

            ChildAttachData.AttachToParent( guardian_stand, selected_guardian_stone.gameObject );
            selected_guardian_stone.Start_Appear();
        }

        /// <summary>
        /// Loads the guardian model and parents it to the stand. It is placed at the origin when no
        /// second model exists, otherwise at the front spot, and scaled to 0.84 of its loaded scale
        /// (1 becomes 0.84). A pending show delay hides the stand for that long; without one the
        /// model is turned to face the camera. The select effect goes on the stand in Menu mode and
        /// on the model otherwise.
        /// </summary>
        public IEnumerator SetupGuardianModel( Guardian g ) {
            AssetLoadResult ar = new AssetLoadResult();
            yield return StartCoroutine( GuardianModel.CreateModel( g, ar ) );
            if( ar.obj_result == null ) yield break;

            GameObject new_o = ( GameObject )ar.obj_result;
            selected_guardian_model = new_o.GetComponent<GuardianModel>();

            selected_guardian_model.transform.parent = guardian_stand;

            if( selected_guardian_model_2 == null ) selected_guardian_model.transform.localPosition = Vector3.zero;
            else selected_guardian_model.transform.localPosition = guardian_stand_front.localPosition;

            selected_guardian_model.transform.localRotation = Quaternion.identity;
            selected_guardian_model.transform.localScale = selected_guardian_model.transform.localScale * 0.84f;

            if( this.show_delay_time > 0 ) {
                guardian_stand.gameObject.SetActive( false );
                yield return new WaitForSeconds( this.show_delay_time );
                guardian_stand.gameObject.SetActive( true );
            }
            else {
                selected_guardian_model.transform.rotation = Quaternion.LookRotation( -Camera.main.transform.forward );
            }

            if( cur_show_type == ShowType.Menu ) Effect_BasicParam.Spawn( "guardian_select", AssetType.etc, guardian_stand, guardian_stand, null );
            else Effect_BasicParam.Spawn( "guardian_select", AssetType.etc, selected_guardian_model.transform, selected_guardian_model.transform, null );

            StartGuardianCameraLook( true );

            // The delay is cleared here, so each SetShowDealyTime call affects only the next
            // successful load; a failed load returns before this and leaves it pending.
            show_delay_time = 0.0f;
        }

        /// <summary>
        /// Second-model version of the loader: always placed at the back spot, scaled to 0.84, with
        /// the select effect on the model itself.
        /// </summary>
        public IEnumerator SetupGuardianModel2( Guardian g ) {
            AssetLoadResult ar = new AssetLoadResult();
            yield return StartCoroutine( GuardianModel.CreateModel( g, ar ) );
            if( ar.obj_result == null ) yield break;

            GameObject new_o = ( GameObject )ar.obj_result;
            selected_guardian_model_2 = new_o.GetComponent<GuardianModel>();

            selected_guardian_model_2.transform.parent = guardian_stand;
            selected_guardian_model_2.transform.localPosition = guardian_stand_back.localPosition;
            selected_guardian_model_2.transform.localRotation = Quaternion.identity;
            selected_guardian_model_2.transform.localScale = selected_guardian_model_2.transform.localScale * 0.84f;

            Effect_BasicParam.Spawn( "guardian_select", AssetType.etc, selected_guardian_model_2.transform, selected_guardian_model_2.transform, null );

            StartGuardianCameraLook( true );
        }

        public float rotationspeed = 0.5f;
        public float move_obj_speed = 1.0f;

        /// <summary>
        /// Adds a new ObjMovePos component on each call and moves the chosen model at
        /// move_obj_speed. pos 1 moves the first model, pos 2 the second, and any other value or a
        /// missing model does nothing.
        /// </summary>
        public void MoveGuardian( int pos, Transform tr_start, Transform tr_target ) {
            ObjMovePos omp = null;
            if( pos == 1 ) {
                if( selected_guardian_model == null ) return;
                else omp = selected_guardian_model.gameObject.AddComponent<ObjMovePos>();
            }

            if( pos == 2 ) {
                if( selected_guardian_model_2 == null ) return;
                else omp = selected_guardian_model_2.gameObject.AddComponent<ObjMovePos>();
            }

            if( omp != null ) {
                omp.start_pos = tr_start;
                omp.target_pos = tr_target;
                omp.move_type = ObjMovePos.MoveType.Speed;
                omp.speed = this.move_obj_speed;
                omp.StartMoveObj();
            }
        }

        /// <summary>
        /// Destroys the current first model. For a null guardian it only clears
        /// pre_loaded_guardian_uid and returns. Otherwise it moves any second model to the back
        /// spot, matching the front spot the new first model takes when a second exists, and starts
        /// loading.
        /// </summary>
        public void SetDisplayFirstGuardian( Guardian g ) {

            if( selected_guardian_model != null || g == null ) {
                if( selected_guardian_model != null ) MonoBehaviour.Destroy( selected_guardian_model.gameObject );
                this.selected_guardian_model = null;
                if( g == null ) {
                    this.pre_loaded_guardian_uid = 0;
                    return;
                }
            }

            MoveGuardian( 2, guardian_stand, guardian_stand_back );

            StartCoroutine( SetupGuardianModel( g ) );
        }

        /// <summary>
        /// Mirror of the method above for the second model; the first model is moved to the front
        /// spot before the second one loads.
        /// </summary>
        public void SetDisplaySecondGuardian( Guardian g ) {
            if( selected_guardian_model_2 != null || g == null ) {
                if( selected_guardian_model_2 != null ) MonoBehaviour.Destroy( selected_guardian_model_2.gameObject );
                this.selected_guardian_model_2 = null;
                if( g == null ) {
                    this.pre_loaded_guardian_uid = 0;
                    return;
                }
            }

            MoveGuardian( 1, guardian_stand, guardian_stand_front );

            StartCoroutine( SetupGuardianModel2( g ) );
        }

        /// <summary>
        /// Destroys all three displayed objects but leaves the fields assigned. Unity's overloaded
        /// null check reports them as null only once the destroy takes effect at the end of the
        /// frame. It also clears pre_loaded_guardian_uid and resets the stand rotation.
        /// </summary>
        public void ClearSelectedGuardian() {
            if( selected_guardian_model != null ) MonoBehaviour.Destroy( selected_guardian_model.gameObject );
            if( selected_guardian_model_2 != null ) MonoBehaviour.Destroy( selected_guardian_model_2.gameObject );
            if( selected_guardian_stone != null ) MonoBehaviour.Destroy( selected_guardian_stone.gameObject );

            this.pre_loaded_guardian_uid = 0;

            guardian_stand.localRotation = pivot_rot;
        }

        /// <summary>
        /// Takes five transforms from BgManager by fixed index (0 background root, 1 stand, 2
        /// pivot, 3 front spot, 4 back spot), so the array needs at least five entries. It then
        /// captures the stand's rotation as pivot_rot.
        /// </summary>
        public void SetRefGuardianTransform() {
            this.bg_root = BgManager.instance.ref_guardian_tr[0];
            this.guardian_stand = BgManager.instance.ref_guardian_tr[1];
            this.guardian_pivot = BgManager.instance.ref_guardian_tr[2];
            this.guardian_stand_front = BgManager.instance.ref_guardian_tr[3];
            this.guardian_stand_back = BgManager.instance.ref_guardian_tr[4];

            this.pivot_rot = guardian_stand.localRotation;
        }

        /// <summary>
        /// One-shot delay consumed by the next SetupGuardianModel. The evolution effect sets 0.1 s
        /// and the fusion effect sets 0.8 s.
        /// </summary>
        float show_delay_time = 0.0f;
        public void SetShowDealyTime( float t ) {
            show_delay_time = t;
        }

        /// <summary>
        /// Polls every 0.2 s until the fade-in ends, waits another 0.2 s, then presses the cash
        /// summon panel's guardian summon button with a null sender.
        /// </summary>
        public IEnumerator _StartCashSummon() {
            while( fading ) {
                yield return new WaitForSeconds( 0.2f );
            }

            yield return new WaitForSeconds( 0.2f );

            UI_CashSummon.instance.OnBtnSummonGuardian( null );
        }

    	#region Animation
        /// <summary>
        /// Set by the paid summon paths and cleared by RestoreSlideUIAnimation and by the failed
        /// cash request. The friend and mix paths leave it unchanged.
        /// </summary>
        private bool paid_summon = false;

        /// <summary>
        /// Mutes music, hides the equip panel and starts the background animation chosen by
        /// slide_type: 1 summon, 2 fusion, 3 evolve; other values start none. It slides this panel
        /// and the condition, money info and cash summon panels out, and turns off the touch
        /// collider. RestoreSlideUIAnimation undoes it.
        /// </summary>
        public void StartSlideUIAnimation( byte slide_type ) {
            BGMModule.Mute( true );

            equip_manager.Hide();

            if( slide_type == 1 ) StartCoroutine( BgManager.instance.StartGuardianSummonAni() );
            else if( slide_type == 2 ) StartCoroutine( BgManager.instance.StartGuardianFusionAni() );
            else if( slide_type == 3 ) StartCoroutine( BgManager.instance.StartGuardianEvolveAni() );

            gameObject.GetComponent<Animation>().Play( "ui_guardian_box_slide" );
            UI_Condition.instance.GetComponent<Animation>().Play( "ui_condition_slide" );
            UI_MoneyInfo.instance.GetComponent<Animation>().Play( "ui_money_info_slide" );
            UI_CashSummon.instance.GetComponent<Animation>().Play( "ui_cash_summon_slide" );

            touch_collider.gameObject.SetActive( false );
        }

        /// <summary>
        /// Clears paid_summon and unmutes music only when the player's bgm option is on. It always
        /// runs the summon end animation, whichever slide type was started, then plays the
        /// slide-back animations, turns the touch collider back on and checks for a pending
        /// tutorial.
        /// </summary>
        public void RestoreSlideUIAnimation() {
            paid_summon = false;

            if( UI_Option.instance.op_data.bgm ) BGMModule.Mute( false );

            StartCoroutine( BgManager.instance.EndGuardianSummonAni() );

            gameObject.GetComponent<Animation>().Play( "ui_guardian_box_slide_back" );
            UI_Condition.instance.GetComponent<Animation>().Play( "ui_condition_slide_back" );
            UI_MoneyInfo.instance.GetComponent<Animation>().Play( "ui_money_info_slide_back" );
            UI_CashSummon.instance.GetComponent<Animation>().Play( "ui_cash_summon_slide_back" );

            touch_collider.gameObject.SetActive( true );

            UI_Popup_NewSpecialFuncion.instance.CheckAndPushTutorial();
        }

        /// <summary>
        /// Starts the camera look 0.5 s after the slide-back begins.
        /// </summary>
        IEnumerator _RestoreSlideUIAnimationAndRefresh() {
            RestoreSlideUIAnimation();
            yield return new WaitForSeconds( 0.5f );
            StartGuardianCameraLook( true );
        }

        public void RestoreSlideUIAnimationAndRefresh() {
            StartCoroutine( _RestoreSlideUIAnimationAndRefresh() );
        }

        /// <summary>
        /// Plays the evolution sequence with the back button locked. The models are cleared 4 s
        /// after the effect spawns, and the evolved guardian is selected with a 0.1 s show delay.
        /// Its name panel opens 2.3 s later, followed by an optional share, and then the board is
        /// refreshed and reselected before sliding back. The fixed waits add up to 4 + 2.3 + 1.2 +
        /// 0.8 + 0.5 + 1.0 = 9.8 s, plus the name-panel and share waits. If the effect fails to
        /// spawn, the coroutine ends at that point.
        /// </summary>
        public IEnumerator StartEvolutionEffect( long guardian_uid ) {
            UI_CashSummon.instance.Show();
            AlphaFader.SceneChangeBackButtonLock = true;

            StartSlideUIAnimation( 3 );
            EndGuardianCameraLook();

            SoundEffectModule.PlayFromResources( "audio_common/guardian@exchange" );

            Effect_BasicParam.AsyncSpawnResult ar = new Effect_BasicParam.AsyncSpawnResult();
            yield return Effect_BasicParam.Spawn( "guardian_evolution", AssetType.etc, bg_root, bg_root, ar );
            if( ar.effect_result == null ) yield break;

            yield return new WaitForSeconds( 4.0f );

            ClearSelectedGuardian();
            SetShowDealyTime( 0.1f );
            EndGuardianCameraLook();

            SetShowType( ShowType.Menu );
            UI_Guardian_Item guardian_slot = PostSelectGuardian( guardian_uid );

            yield return new WaitForSeconds( 2.3f );

            UI_GuardianName.instance.Show();
            UI_GuardianName.instance.SetGuardian( guardian_slot.GetGuardian() );
            UserGuardianBook.instance.Record( guardian_slot.GetGuardian().RefId );

            StartGuardianCameraLook( false );

            yield return new WaitForSeconds( 1.2f );

            // Sharing is offered in debug builds, or in the global version for grade LEGEND and
            // above; a review user never gets it.
            bool bCanShare = false;
            if( Debug.isDebugBuild ) {
                bCanShare = true;
            }
            else if( AppControl.instance.IsGlobalVersion() && guardian_slot.GetGuardian().GetGrade() >= StaticDataType.Guardian.GuardianGrade.LEGEND ) {
                bCanShare = true;
            }

            if( GarriNexSandBox.instance.GetGameUserInfo().ReviewUser ) bCanShare = false;

            if( bCanShare ) {
                yield return AppControl.instance.StartCoroutine( ProcessShare( guardian_slot.GetGuardian() ) );
            }

            // Checks CanHide once per frame before hiding the name panel.
            while( true ) {
                yield return 0;
                if( UI_GuardianName.instance.CanHide ) break;
            }
            UI_GuardianName.instance.Hide();

            yield return new WaitForSeconds( 0.8f );

            // The board is refreshed and the guardian selected again, because the slot list may
            // have changed during the sequence.
            instance.guardian.Refresh( false );
            instance.PostSelectGuardian( guardian_uid );

            RestoreSlideUIAnimation();
            UI_Achievement_Completed.instance.SetUpdateLock( false );

            yield return new WaitForSeconds( 0.5f );

            StartGuardianCameraLook( true );
            UI_Chat.instance.gameObject.SetActive( true );

            yield return new WaitForSeconds( 1.0f );

            AlphaFader.SceneChangeBackButtonLock = false;
        }

        /// <summary>
        /// Plays the fusion sequence with the back button locked. With both models present, the
        /// first speaks guardian_say_1 from its "Bip01 HeadNub" bone and the second speaks
        /// guardian_say_2 0.7 s later. With one model, only guardian_say_1 is shown. After 6 s the
        /// models are cleared and the result guardian from _guardians[0] is selected on the board
        /// with a 0.8 s show delay, followed by the name panel, its summoned line and an optional
        /// share.
        /// </summary>
        public IEnumerator StartFusionEffect( JsonDic result ) {
            AlphaFader.SceneChangeBackButtonLock = true;

            StartSlideUIAnimation( 2 );
            EndGuardianCameraLook();

            SoundEffectModule.PlayFromResources( "audio_common/guardian@exchange" );
            Effect_BasicParam.Spawn( "ui_guardian_pusion", AssetType.etc, bg_root, bg_root, null );

            yield return new WaitForSeconds( 1.0f );

            Transform tr_target = null;
            Transform[] children = null;
            if( selected_guardian_model != null && selected_guardian_model_2 != null ) {
                children = selected_guardian_model.gameObject.GetComponentsInChildren<Transform>();
                foreach( Transform c in children ) {
                    if( c.gameObject.name == "Bip01 HeadNub" ) {
                        tr_target = c;
                        break;
                    }
                }

                if( tr_target != null ) {
                    UI_SpeechList.instance.CreateSpeechTooltipL( tr_target, result.GetString( "guardian_say_1" ) );
                }

                yield return new WaitForSeconds( 0.7f );

                children = selected_guardian_model_2.gameObject.GetComponentsInChildren<Transform>();
                foreach( Transform c in children ) {
                    if( c.gameObject.name == "Bip01 HeadNub" ) {
                        tr_target = c;
                        break;
                    }
                }

                if( tr_target != null ) {
                    UI_SpeechList.instance.CreateSpeechTooltip( tr_target, result.GetString( "guardian_say_2" ) );
                }
            }
            else {
                GuardianModel gm = null;
                if( selected_guardian_model != null ) gm = selected_guardian_model;
                else if( selected_guardian_model_2 != null ) gm = selected_guardian_model_2;

                if( gm != null ) {
                    children = gm.gameObject.GetComponentsInChildren<Transform>();
                    foreach( Transform c in children ) {
                        if( c.gameObject.name == "Bip01 HeadNub" ) {
                            tr_target = c;
                            break;
                        }
                    }

                    if( tr_target != null ) {
                        UI_SpeechList.instance.CreateSpeechTooltipL( tr_target, result.GetString( "guardian_say_1" ) );
                    }
                }
            }

            yield return new WaitForSeconds( 6.0f );

            ClearSelectedGuardian();

            List<object> guardians = result.GetArray( "_guardians" );
            JsonDic guardian_data = ( JsonDic )guardians[ 0 ];
            long new_guardian_uid = guardian_data.GetLong( "guardian_uid" );
            UI_Guardian_Item guardian_slot = guardian.FindGuardianSlotUid( new_guardian_uid );

            SetShowDealyTime( 0.8f );
            guardian.OnSlotSelChanged( guardian_slot );
            EndGuardianCameraLook();

            yield return new WaitForSeconds( 1.3f );

            UserGuardianBook.instance.Record( guardian_slot.GetGuardian().RefId );
            UI_GuardianName.instance.Show();
            UI_GuardianName.instance.SetGuardian( guardian_slot.GetGuardian() );

            StartGuardianCameraLook( false );

            // Unlike the earlier bone searches, this loop has no break, so the last transform
            // named "Bip01 HeadNub" wins. Without a model, tr_target keeps the bone found earlier.
            children = selected_guardian_model != null ? selected_guardian_model.gameObject.GetComponentsInChildren<Transform>() : new Transform[ 0 ];
            foreach( Transform c in children ) {
                if( c.gameObject.name == "Bip01 HeadNub" ) {
                    tr_target = c;
                }
            }

            if( tr_target != null ) {
                UI_SpeechList.instance.CreateSpeechTooltip( tr_target, RefGameText.GetDesc( RefGuardian.GetInstance()._table_data[ guardian_slot.GetGuardian().RefId ].script_summoned ) );
            }

            yield return new WaitForSeconds( 1.2f );

            while( true ) {
                yield return 0;
                if( UI_GuardianName.instance.CanHide ) break;
            }
            UI_GuardianName.instance.Hide();

            bool bCanShare = false;
            // Besides the debug and global LEGEND rule, sharing is suppressed while raised events
            // are pending or the tutorial panel is active, and a review user never gets it.
            if( Debug.isDebugBuild || ( AppControl.instance.IsGlobalVersion() && guardian_slot.GetGuardian().GetGrade() >= StaticDataType.Guardian.GuardianGrade.LEGEND ) ) {
                if( UserGameFunction.instance.GetRizedEventList().Length > 0 || UI_Tutorial.instance.gameObject.activeSelf ) bCanShare = false;
                else bCanShare = true;
            }

            if( GarriNexSandBox.instance.GetGameUserInfo().ReviewUser ) bCanShare = false;

            if( bCanShare ) {
                yield return AppControl.instance.StartCoroutine( ProcessShare( guardian_slot.GetGuardian() ) );
            }

            yield return new WaitForSeconds( 0.8f );

            RestoreSlideUIAnimation();
            UI_Achievement_Completed.instance.SetUpdateLock( false );

            yield return new WaitForSeconds( 0.5f );

            StartGuardianCameraLook( true );
            UI_Chat.instance.gameObject.SetActive( true );

            yield return new WaitForSeconds( 1.0f );

            AlphaFader.SceneChangeBackButtonLock = false;
        }

        /// <summary>
        /// Shows the share panel and polls its end_ui flag every 0.1 s. Callers start it on
        /// AppControl, so it runs as part of that object's lifetime rather than this panel's.
        /// </summary>
        public IEnumerator ProcessShare( Guardian g ) {
            UI_GuardianFusion_Share.instance.Show( g );
            while( !UI_GuardianFusion_Share.instance.end_ui ) {
                yield return new WaitForSeconds( 0.1f );
            }
        }

        /// <summary>
        /// Reuses or adds an ObjRotateLook on each existing model, aims it at BgManager's main
        /// camera and passes auto_end through.
        /// </summary>
        public void StartGuardianCameraLook( bool auto_end ) {
            if( selected_guardian_model != null ) {
                ObjRotateLook look = selected_guardian_model.gameObject.GetComponent<ObjRotateLook>();
                if( look == null ) look = selected_guardian_model.gameObject.AddComponent<ObjRotateLook>();

                look.tr_target_obj = BgManager.instance.main_camera.transform;
                look.StartRotateObj( auto_end );
            }

            if( selected_guardian_model_2 != null ) {
                ObjRotateLook look_2 = selected_guardian_model_2.gameObject.GetComponent<ObjRotateLook>();
                if( look_2 == null ) look_2 = selected_guardian_model_2.gameObject.AddComponent<ObjRotateLook>();

                look_2.tr_target_obj = BgManager.instance.main_camera.transform;
                look_2.StartRotateObj( auto_end );
            }
        }

        /// <summary>
        /// Stops the look rotation on each model that has the component; models without one are
        /// left alone.
        /// </summary>
        public void EndGuardianCameraLook() {
            if( selected_guardian_model != null ) {
                ObjRotateLook look = selected_guardian_model.gameObject.GetComponent<ObjRotateLook>();
                if( look != null ) look.EndRotageObj();
            }

            if( selected_guardian_model_2 != null ) {
                ObjRotateLook look_2 = selected_guardian_model_2.gameObject.GetComponent<ObjRotateLook>();
                if( look_2 != null ) look_2.EndRotageObj();
            }
        }

        /// <summary>
        /// Editor gizmo for the first model. It raycasts from the "Bip01 HeadNub" bone toward the
        /// main camera against the "ui" layer, draws a line to any hit, logs the hit point when
        /// touch_collider is hit, and draws a yellow line from the bone to the camera.
        /// </summary>
        public void OnDrawGizmos() {
            if( selected_guardian_model != null ) {
                Transform top_pos = null;
                Transform[] full_list = selected_guardian_model.gameObject.GetComponentsInChildren<Transform>();
                foreach( Transform item in full_list ) {
                    if( item.gameObject.name == "Bip01 HeadNub" ) {
                        top_pos = item;
                        break;
                    }
                }
                if( top_pos == null ) return;

                RaycastHit hit = new RaycastHit();
                int layer_mask = ( 1 << LayerMask.NameToLayer( "ui" ) );

                if( Physics.Raycast( top_pos.position, Camera.main.transform.position - top_pos.position, out hit, Mathf.Infinity, layer_mask ) ) {
                    Debug.DrawLine( top_pos.position, hit.point );
                    if( hit.collider == touch_collider ) {
                        Debug.Log( hit.point );
                    }
                }

                Gizmos.color = Color.yellow;
                Gizmos.DrawLine( top_pos.position, Camera.main.transform.position );
            }
        }


        /// <summary>
        /// Cash summon presentation for a result fetched elsewhere: raises the input layer, marks
        /// the summon paid, spawns the moon stone, waits 1.5 s and runs the appear effect.
        /// </summary>
        public IEnumerator StartPaidSummonEffect_Cash( JsonDic result ) {
            InputModule.LayerUp();
            paid_summon = true;

            yield return StartCoroutine( _Spawn_GuardianStone( (int)GameItemData.ItemType.SummonByCash_EventStone ) );

            yield return new WaitForSeconds( 1.5f );

            yield return StartCoroutine( StartGuardianAppearEffect( result ) );

            InputModule.LayerDown();
        }

        /// <summary>
        /// Like the cash version but with the star stone model, and it leaves paid_summon as it
        /// was. The mix and selected-guardian paths use it.
        /// </summary>
        public IEnumerator StartPaidSummonEffect_Friend( JsonDic result ) {
            InputModule.LayerUp();

            yield return StartCoroutine( _Spawn_GuardianStone( (int)GameItemData.ItemType.Rune_stone_Moonstone ) );

            yield return new WaitForSeconds( 1.5f );

            yield return StartCoroutine( StartGuardianAppearEffect( result ) );

            InputModule.LayerDown();
        }

        /// <summary>
        /// Makes the single cash summon request itself. The "improve_summon" patch flag selects the
        /// request type. On success it plays the stone effect at 1.5x time scale and presents the
        /// result, and the time scale goes back to 1 before the follow-up panel. On failure the
        /// refresh lock set by the caller is released and paid_summon is cleared.
        /// </summary>
        IEnumerator _StartPaidSummonEffect_Cash2() {

            UI_Achievement_Completed.instance.SetUpdateLock( true );
            JsonDic result = new JsonDic();
            if( VersionConfig.IsPatchApplied( "improve_summon" ) ) {
                yield return GarriNexSandBox.instance.AdvancedSummonGuardianReq( result );
            }
            else {
                // Without the patch flag, the older request is sent with the arguments 5 and 1.
                yield return GarriNexSandBox.instance.SummonGuardianReq( 5, 1, result );
            }

            if( result.GetString( "result" ) == "ok" ) {

                if( UserGameFunction.instance.IsContain( UserGameFunction.EventID.Guardian_CanEnchant, 0 ) == false ) {
                    List<object> ret_guardians = result.GetArray( "_guardians" );
                    JsonDic ret_guardian_data = ( JsonDic )ret_guardians[ 0 ];
                    int ret_RefId = ret_guardian_data.GetInt( "ref_id" );
                    RefGuardian.RefGuardian_Record ret_ref_gdata = RefGuardian.GetGuardian( ret_RefId );
                    if( ret_ref_gdata.usage_type == (short)RefGuardian.UsageType.Normal ) {
                        List<Guardian> temp_guardian = GarriNexSandBox.instance.GetGameUserInfo().GetUserGuardianSlot().GetDisplayListByGroupId( ret_ref_gdata.evolution_group_id ); ;
                        if( temp_guardian.Count > 1 ) {
                            UserGameFunction.instance.RizeEventGuardian( 5 );
                        }
                    }

                }

                ClearSelectedGuardian();

                // WaitForSeconds uses scaled time, so at 1.5 the 1.5 s wait lasts 1 s of real time
                // and the 3.6 s wait lasts 2.4 s.
                Time.timeScale = 1.5f;

                yield return StartCoroutine( _Spawn_GuardianStone( (int)GameItemData.ItemType.SummonByCash_EventStone ) );

                yield return new WaitForSeconds( 1.5f );

                // The stone from _Spawn_GuardianStone is assumed to exist here; the particles are
                // spawned on it before it starts destroying itself.
                Effect_BasicParam.Spawn( "ui_guardian_stone", AssetType.etc, selected_guardian_stone.transform, selected_guardian_stone.transform, null );
                selected_guardian_stone.Start_Destroy();
                SoundEffectModule.PlayFromResources( "audio_common/guardian@stone_summon01" );

                yield return new WaitForSeconds( 3.6f );

                guardian.Refresh( false );
                guardian.SetRefreshLock( false );

                List<object> guardians = result.GetArray( "_guardians" );
                JsonDic dic = ( JsonDic )guardians[ 0 ];

                long new_guardian_uid = dic.GetLong( "guardian_uid" );
                UI_Guardian_Item guardian_slot = guardian.FindGuardianSlotUid( new_guardian_uid );
                PostSelect( guardian_slot );

                SoundEffectModule.PlayFromResources( "audio_common/guardian@stone_summon_done" );
                UserGuardianBook.instance.Record( guardian_slot.GetGuardian().RefId );

                UI_GuardianName.instance.Show();
                UI_GuardianName.instance.SetGuardian( guardian_slot.GetGuardian() );

                yield return new WaitForSeconds( 1.0f );

                Transform tr_target = null;
                Transform[] children = selected_guardian_model != null ? selected_guardian_model.gameObject.GetComponentsInChildren<Transform>() : new Transform[ 0 ];
                foreach( Transform c in children ) {
                    if( c.gameObject.name == "Bip01 HeadNub" ) {
                        tr_target = c;
                    }
                }

                if( tr_target != null ) {
                    UI_SpeechList.instance.CreateSpeechTooltip( tr_target, RefGameText.GetDesc( RefGuardian.GetInstance()._table_data[ guardian_slot.GetGuardian().RefId ].script_summoned ) );
                }

                yield return new WaitForSeconds( 1.2f );

                while( true ) {
                    yield return 0;
                    if( UI_GuardianName.instance.CanHide ) break;
                }
                UI_GuardianName.instance.Hide();

                Guardian new_g = guardian_slot.GetGuardian();
                GA_GarriNexEvent.WriteEvent_ObtainedGuardian( new_g.GetName_en(), new_g.GetGuardianType(), ObtainedWhere.Gacha_Cash );
                // The ruby cost logged for analytics comes from the
                // "summon_guardian_by_cash_1_repeat" config value.
                int summon_cost = RefConfig.GetInstance().GetInt( "summon_guardian_by_cash_1_repeat" );
                GA_GarriNexEvent.WriteEvent_Economy_UseRuby( ContentsType.CashSummon, string.Empty, summon_cost );

                Time.timeScale = 1.0f;

                // If the Guardian_CanEnchant event has been raised, the UI slides back; otherwise
                // the cash follow-up panel opens with the count 1 and the new guardian.
                if( UserGameFunction.instance.IsRized( UserGameFunction.EventID.Guardian_CanEnchant, 0 ) ) {
                    RestoreSlideUIAnimationAndRefresh();
                }
                else {
                    UI_CashSummonDC.instance.Show( 1, new_g );
                }

            }
            else {
                paid_summon = false;
                guardian.SetRefreshLock( false );
            }

            UI_Achievement_Completed.instance.SetUpdateLock( false );
        }

        /// <summary>
        /// Marks the summon paid and locks board refresh before the coroutine starts. The coroutine
        /// releases the lock on the failure path, or after the stone effect on success.
        /// </summary>
        public void StartPaidSummonEffect_Cash2() {
            paid_summon = true;
            guardian.SetRefreshLock( true );
            StartCoroutine( _StartPaidSummonEffect_Cash2() );
        }

        /// <summary>
        /// Same sequence as StartPaidSummonEffect_Cash: moon stone, 1.5 s wait, then the appear
        /// effect.
        /// </summary>
        public IEnumerator StartPaidSummonEffect_10_Stone( JsonDic result ) {
            InputModule.LayerUp();
            paid_summon = true;

            yield return StartCoroutine( _Spawn_GuardianStone( (int)GameItemData.ItemType.SummonByCash_EventStone ) );

            yield return new WaitForSeconds( 1.5f );

            yield return StartCoroutine( StartGuardianAppearEffect( result ) );

            InputModule.LayerDown();
        }

        /// <summary>
        /// Shared ending of the stone summons. It slides the UI out unless a mix summon is pending,
        /// plays the stone burst, then after 3.6 s refreshes the board and releases the refresh
        /// lock the callers set. The new uid is the pending mix uid, which is used up, or otherwise
        /// _guardians[0]. That guardian is then selected, recorded in the book and named.
        /// </summary>
        IEnumerator StartGuardianAppearEffect( JsonDic result ) {
            if( mix_guardian_uid == 0 ) StartSlideUIAnimation( 1 );

            if( tutorial_callback != null ) {
                tutorial_callback.OnSummonFinished( 0 );
            }

            yield return Effect_BasicParam.Spawn( "ui_guardian_stone", AssetType.etc, selected_guardian_stone.transform, selected_guardian_stone.transform, null );
            selected_guardian_stone.Start_Destroy();
            SoundEffectModule.PlayFromResources( "audio_common/guardian@stone_summon01" );

            yield return new WaitForSeconds( 3.6f );

            guardian.Refresh( false );
            guardian.SetRefreshLock( false );

            long new_guardian_uid = 0;
            // On the mix path `result` may be null; it is read only when no mix uid is pending.
            if( mix_guardian_uid != 0 ) {
                new_guardian_uid = mix_guardian_uid;
                mix_guardian_uid = 0;
            }
            else {
                List<object> guardians = result.GetArray( "_guardians" );
                JsonDic dic = ( JsonDic )guardians[ 0 ];

                new_guardian_uid = dic.GetLong( "guardian_uid" );
            }

            UI_Guardian_Item guardian_slot = guardian.FindGuardianSlotUid( new_guardian_uid );
            PostSelect( guardian_slot );

            SoundEffectModule.PlayFromResources( "audio_common/guardian@stone_summon_done" );
            UserGuardianBook.instance.Record( guardian_slot.GetGuardian().RefId );

            UI_GuardianName.instance.Show();
            UI_GuardianName.instance.SetGuardian( guardian_slot.GetGuardian() );

            // Waits up to 6 s for the guardian model to load. On timeout the speech is skipped.
            float time_out = Time.time + 6f;
            while( selected_guardian_model == null ) {
                yield return new WaitForSeconds( 0.1f );
                if( time_out < Time.time ) break;
            }

            yield return new WaitForSeconds( 1.0f );

            Transform tr_target = null;
            Transform[] children = selected_guardian_model != null ? selected_guardian_model.gameObject.GetComponentsInChildren<Transform>() : new Transform[ 0 ];
            foreach( Transform c in children ) {
                if( c.gameObject.name == "Bip01 HeadNub" ) {
                    tr_target = c;
                }
            }

            if( tr_target != null ) {
                UI_SpeechList.instance.CreateSpeechTooltip( tr_target, RefGameText.GetDesc( RefGuardian.GetInstance()._table_data[ guardian_slot.GetGuardian().RefId ].script_summoned ) );
            }

            yield return new WaitForSeconds( 1.2f );

            while( true ) {
                yield return 0;
                if( UI_GuardianName.instance.CanHide ) break;
            }
            UI_GuardianName.instance.Hide();

            yield return new WaitForSeconds( 0.8f );

            // The cash follow-up panel opens only when the summon is paid, no tutorial hook is set
            // and the Guardian_CanEnchant event has not been raised. For example, a cash summon
            // outside the tutorial before that event opens the panel. Every other case slides the
            // UI back here and reports OnSummonFinished(1) to the tutorial.
            if( paid_summon && tutorial_callback == null && !UserGameFunction.instance.IsRized( UserGameFunction.EventID.Guardian_CanEnchant, 0 ) ) {
                UI_CashSummonDC.instance.Show( 1, guardian_slot.GetGuardian() );
            }
            else {
                RestoreSlideUIAnimation();
                yield return new WaitForSeconds( 0.5f );
                StartGuardianCameraLook( true );
                if( tutorial_callback != null ) {
                    tutorial_callback.OnSummonFinished( 1 );
                }
            }
        }

        /// <summary>
        /// One-shot uid for a summon by mix. StartSummonGuardianByMix requires it to be nonzero,
        /// and StartGuardianAppearEffect resets it to 0 when it uses it.
        /// </summary>
        long mix_guardian_uid = 0;
        public void SetMixGuardianUid( long guardian_uid ) {
            this.mix_guardian_uid = guardian_uid;
        }

        /// <summary>
        /// Mutes music and snaps this panel and the condition, money info and cash summon panels
        /// straight to their mix poses, with no slide animation. It then turns off the touch
        /// collider and runs the friend summon effect with a null result, which the pending mix uid
        /// stands in for.
        /// </summary>
        IEnumerator _StartSummonGuardianByMix() {
            BGMModule.Mute( true );

            gameObject.transform.localPosition = mix_pos_guardian_box.localPosition;
            gameObject.transform.localRotation = mix_pos_guardian_box.localRotation;
            UI_Condition.instance.gameObject.transform.localPosition = mix_pos_condition.localPosition;
            UI_Condition.instance.gameObject.transform.localRotation = mix_pos_condition.localRotation;
            UI_MoneyInfo.instance.gameObject.transform.localPosition = mix_pos_money_info.localPosition;
            UI_MoneyInfo.instance.gameObject.transform.localRotation = mix_pos_money_info.localRotation;
            UI_CashSummon.instance.gameObject.transform.localPosition = mix_pos_cash_summon.localPosition;
            UI_CashSummon.instance.gameObject.transform.localRotation = mix_pos_cash_summon.localRotation;

            touch_collider.gameObject.SetActive( false );

            yield return StartCoroutine( StartPaidSummonEffect_Friend( null ) );

            UI_Achievement_Completed.instance.SetUpdateLock( false );
        }

        /// <summary>
        /// Does nothing unless SetMixGuardianUid set a uid first. Show returns early when the panel
        /// is already open, and the mix sequence starts either way.
        /// </summary>
        public void StartSummonGuardianByMix() {
            if( mix_guardian_uid != 0 ) {
                Show();
                StartCoroutine( _StartSummonGuardianByMix() );
            }
        }

        /// <summary>
        /// Returns the started Coroutine so the caller below can yield on it and wait for the whole
        /// friend summon effect.
        /// </summary>
        Coroutine __StartSummonSelectdGuardian( JsonDic result ) {
            return StartCoroutine( StartPaidSummonEffect_Friend( result ) );
        }
        IEnumerator _StartSummonSelectdGuardian( JsonDic result ) {
            UI_Chat.instance.gameObject.SetActive( false );

            yield return __StartSummonSelectdGuardian( result );

            UI_Chat.instance.gameObject.SetActive( true );
        }

        /// <summary>
        /// Clears the displayed models before starting; chat stays hidden until the friend summon
        /// effect finishes.
        /// </summary>
        public void StartSummonSelectedGuardian( JsonDic result ) {
            ClearSelectedGuardian();

            StartCoroutine( _StartSummonSelectdGuardian( result ) );
        }

    	#endregion
    }


}
