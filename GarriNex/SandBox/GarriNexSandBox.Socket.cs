/*
 * Client-side requests for item combination, reforging and socket (element stone) work, plus the
 * sound and mode setup for entering a battle map. Each request coroutine takes the current
 * character from _user, checks that the local items it needs exist, builds a JsonDic payload and
 * yields on SendReq. When the server answers "ok", it applies the returned items, gold, cash or
 * user data to the local character, inventory or equips. It then copies the whole response into
 * the caller's result dic. Public wrappers start these coroutines and return the Coroutine, so a
 * caller yields on it and reads result afterwards. An early exit leaves result untouched.
 */
using TelteLor;
using TelteLor.Audio;
using TelteLor.MiniJSON;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System;
using Ionic.Zip;
using static GarriNex.SandBox.RefMap;


using static GarriNex.SandBox.Guardian;

namespace GarriNex.SandBox
{
    public partial class GarriNexSandBox : MonoBehaviour {

        /// <summary>
        /// Asks the server to put an item into a combination slot. On "ok" it hands the server's
        /// "_items" and "_pc_combination" arrays to the character, which rebuilds its own state
        /// from them. Without a current character it stops before sending, and the caller's result
        /// stays as it was.
        /// </summary>
        private IEnumerator _SelectItemToCombineReq( int slot_id, long item_uid, JsonDic result ) {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            //send
            PlayerCharacter _pc = _user.GetCurCharacter();
            // This check runs before anything is added to dic, so no request is sent for a missing
            // character.
            if( _pc == null ) { Debug.Log("select_item_to_combine_req : cur character is null"); yield break; }
            dic.Add( "pc_uid", _pc.PcUid );
            dic.Add( "slot_id", slot_id );
            dic.Add( "item_uid", item_uid );

            // SendReq fills dic_result. Yielding here suspends this coroutine until that request
            // finishes, so the checks below see the server's reply.
            yield return SendReq( "select_item_to_combine_req", dic, dic_result );

            //Check
            if( "ok" == dic_result.GetString( "result" ) ) {
                // Both arrays come from the server's reply and are passed on as they arrive; no
                // local item is edited here.
                List<object> items = dic_result.GetArray( "_items" );
                List<object> combination_array = dic_result.GetArray( "_pc_combination" );
                _pc.OnSelectItemToCombine( combination_array, items, item_uid );
            }

            // The copy is made whether or not the result was "ok", so a caller can read a failure
            // code from result as well as a success.
            result.CopyFrom( dic_result );
        }

        /// <summary>
        /// The undo of _SelectItemToCombineReq. It sends the same three fields and lets the
        /// character rebuild its combination and item state from the reply.
        /// </summary>
        private IEnumerator _CancelItemToCombineReq( int slot_id, long item_uid, JsonDic result ) {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            //send
            PlayerCharacter _pc = _user.GetCurCharacter();
            if( _pc == null ) { Debug.Log("cancel_item_to_combine_req : cur character is null"); yield break; }
            dic.Add( "pc_uid", _pc.PcUid );
            dic.Add( "slot_id", slot_id );
            dic.Add( "item_uid", item_uid );

            yield return SendReq( "cancel_item_to_combine_req", dic, dic_result );

            //Check
            if( "ok" == dic_result.GetString( "result" ) ) {
                List<object> items = dic_result.GetArray( "_items" );
                List<object> combination_array = dic_result.GetArray( "_pc_combination" );
                _pc.OnCancelItemToCombine( combination_array, items, item_uid );
            }

            result.CopyFrom( dic_result );
        }

        /// <summary>
        /// Clears every combination slot at once. Only pc_uid is sent, and on "ok" the character
        /// resets itself without any item data from the reply.
        /// </summary>
        private IEnumerator _CancelWholeItemsToCombineReq( JsonDic result ) {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            //send
            PlayerCharacter _pc = _user.GetCurCharacter();
            if( _pc == null ) { Debug.Log("cancel_whole_items_to_combine_req : cur character is null"); yield break; }
            dic.Add( "pc_uid", _pc.PcUid );

            yield return SendReq( "cancel_whole_items_to_combine_req", dic, dic_result );

            //Check
            if( "ok" == dic_result.GetString( "result" ) ) {
                _pc.OnCancelWholeItemsToCombine();
            }

            result.CopyFrom( dic_result );
        }

        /// <summary>
        /// Starts the combination. On "ok" the server's arrays replace the character's combination
        /// and item state, and the gold total is taken from the reply.
        /// </summary>
        private IEnumerator _StartCombineReq( JsonDic result ) {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            //send
            PlayerCharacter _pc = _user.GetCurCharacter();
            if( _pc == null ) { Debug.Log("start_combine_req : cur character is null"); yield break; }
            dic.Add( "pc_uid", _pc.PcUid );

            yield return SendReq( "start_combine_req", dic, dic_result );

            //Check
            if( "ok" == dic_result.GetString( "result" ) ) {
                List<object> items = dic_result.GetArray( "_items" );
                List<object> combination_array = dic_result.GetArray( "_pc_combination" );
                // "result_gold" is written as the new absolute gold amount, not subtracted from
                // the old one.
                _user.Gold = dic_result.GetInt( "result_gold" );
                _pc.OnStartCombineReq( combination_array, items );
            }

            result.CopyFrom( dic_result );
        }

        /// <summary>
        /// Completes a running combination. On "ok" only the "_items" array is passed to the
        /// character.
        /// </summary>
        private IEnumerator _CompleteCombineReq( JsonDic result ) {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            //send
            PlayerCharacter _pc = _user.GetCurCharacter();
            if( _pc == null ) { Debug.Log("complete_combine_req : cur character is null"); yield break; }
            dic.Add( "pc_uid", _pc.PcUid );

            yield return SendReq( "complete_combine_req", dic, dic_result );

            //Check
            if( "ok" == dic_result.GetString( "result" ) ) {
                List<object> items = dic_result.GetArray( "_items" );
                _pc.OnCompleteCombineReq( items );
            }

            result.CopyFrom( dic_result );
        }

        /// <summary>
        /// Finishes a combination at once. The reply carries two nested dics: "result_finish_now"
        /// goes to the character and "result_cash" holds the new cash total.
        /// </summary>
        private IEnumerator _FinishNowCombineReq( JsonDic result ) {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            //send
            PlayerCharacter _pc = _user.GetCurCharacter();
            if( _pc == null ) { Debug.Log("finish_now_combine_req : cur character is null"); yield break; }
            dic.Add( "pc_uid", _pc.PcUid );

            yield return SendReq( "finish_now_combine_req", dic, dic_result );

            //Check
            if( "ok" == dic_result.GetString( "result" ) ) {
                JsonDic result_finish_now = dic_result.GetDic( "result_finish_now" );
                JsonDic result_cash = dic_result.GetDic( "result_cash" );

                // Cash is replaced by the value the server reports, not adjusted by a local cost.
                _user.Cash = result_cash.GetLong( "cash" );
                _pc.OnFinishNowCombineReq( result_finish_now );
            }

            result.CopyFrom( dic_result );
        }

        /// <summary>
        /// Reforges one item by uid. The request name is sent exactly as written,
        /// "reforing_item_req", and the log text uses the same spelling.
        /// </summary>
        private IEnumerator _ReforgingItemReq( long item_uid_to_reforge, JsonDic result ) {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            //send
            PlayerCharacter _pc = _user.GetCurCharacter();
            if( _pc == null ) { Debug.Log("reforing_item_req : cur character is null"); yield break; }
            dic.Add( "pc_uid", _pc.PcUid );
            dic.Add( "item_uid_to_reforge", item_uid_to_reforge );

            yield return SendReq( "reforing_item_req", dic, dic_result );

            //Check
            if( "ok" == dic_result.GetString( "result" ) ) {
                List<object> items = dic_result.GetArray( "_items" );

                // The character is updated from "_items" first; after that, cash is overwritten
                // with the server's "cash" value.
                _pc.OnReforgingItemReq( items );
                _user.Cash = dic_result.GetInt( "cash" );
            }

            result.CopyFrom( dic_result );
        }

        //아이템 소켓 슬롯 오픈
        public Coroutine OpenSocketSlotReq( bool at_equip_slot, long item_uid, JsonDic result ) {
            // Callers yield on the returned Coroutine and read result once it completes.
            return StartCoroutine( _OpenSocketSlotReq( at_equip_slot, item_uid, result ) );
        }
        /// <summary>
        /// Opens a socket slot on an item that sits either in the equip set or in the inventory, as
        /// chosen by at_equip_slot. The local item is looked up only to check that it exists; the
        /// request carries just the flag and the uid. On "ok" a freshly parsed copy from "_items"
        /// (a single dic here, not an array) is written back into the same container.
        /// </summary>
        private IEnumerator _OpenSocketSlotReq( bool at_equip_slot, long item_uid, JsonDic result ) {

            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            PlayerCharacter _pc = _user.GetCurCharacter();
            if( _pc == null ) {
                Debug.LogError( "_pc is null" );
                yield break;
            }

            PcInventory _inv = _pc.GetInventory();
            if( _inv == null ) {
                Debug.LogError( "_inv is null" );
                yield break;
            }

            GameItem gi = null;
            if( at_equip_slot ) {
                // With at_equip_slot true, only the equip set is searched; otherwise only the
                // inventory is.
                gi = _pc.GetEquips().FindItemByUid( item_uid );
            }
            else {
                gi = _inv.FindItemByUid( item_uid );
            }

            if( gi == null ) {
                Debug.LogError( "gi is null!!" );
                yield break;
            }

            dic.Add( "at_equip_slot", at_equip_slot );
            dic.Add( "item_uid_to_open_socket_slot", item_uid );

            yield return SendReq( "open_socket_slot_req", dic, dic_result );

            if( "ok" == dic_result.GetString( "result" ) ) {

                GameItem result_gi = new GameItem();
                result_gi.Parse( dic_result.GetDic( "_items" ) );

                if( at_equip_slot ) {
                    // Equips are keyed by item type, so the parsed item goes back into the slot
                    // for its own type.
                    _pc.GetEquips().SetItem( result_gi.GetItemType(), result_gi );
                }
                else {
                    _pc.GetInventory().AddItem( result_gi );
                }

                // The user's game data is reloaded from "_user_game", which brings the local
                // totals in line with the server after the cost of opening.
                _user.OnLoadUser( dic_result.GetDic( "_user_game" ) );
            }

            result.CopyFrom( dic_result );
        }

        //장비 분해
        public Coroutine DisassebleEquipItemReq( long item_uid, JsonDic result ) {
            // The wrapper starts the disassembly coroutine and returns it so the caller can wait
            // for result.
            return StartCoroutine( _DisassebleEquipItemReq( item_uid, result ) );
        }
        /// <summary>
        /// Breaks an inventory item down. The item is looked up in the inventory only, so an
        /// equipped item fails the check and nothing is sent. On "ok" the original is erased and
        /// each item in the reply is merged into the inventory and logged as an analytics event.
        /// </summary>
        private IEnumerator _DisassebleEquipItemReq( long item_uid, JsonDic result ) {

            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            GameItem gi = _user.GetCurCharacter().GetInventory().FindItemByUid( item_uid );
            if( gi == null ) {
                Debug.LogError( "gi is null!!" );
                yield break;
            }

            PlayerCharacter _pc = _user.GetCurCharacter();

            if( _pc == null ) {
                Debug.LogError( "_pc is null" );
                yield break;
            }

            dic.Add( "pc_uid", _pc.PcUid );
            dic.Add( "item_uid_to_disassemble", item_uid );

            yield return SendReq( "disassemble_equip_item_req", dic, dic_result );

            if( "ok" == dic_result.GetString( "result" ) ) {

                List<object> list_result = dic_result.GetArray( "_items" );


                // The source item is erased before the results are merged, so a result that shares
                // its uid is applied after the removal.
                _user.GetCurCharacter().GetInventory().EraseItem( gi );

                foreach( JsonDic element in list_result ) {
                    GameItem result_gi = new GameItem();
                    result_gi.Parse( element );
                    // UpdateItem is used for results rather than AddItem, because the reply can
                    // describe items the inventory already holds.
                    _pc.GetInventory().UpdateItem( result_gi );

                    EventDesc event_desc = EventDescBuilder_Item.DisassembleItemResult( result_gi );
                    UserDataAnalyzer.GetInstance().LogEvent( _user, event_desc );
                }

                // Quest 455 is checked only when the "guardian_evolve" patch is applied.
                if( VersionConfig.IsPatchApplied( "guardian_evolve" ) ) {
                    UserQuest.Check_n_Complete( 455, 0, 0 );
                }
            }

            result.CopyFrom( dic_result );
        }

        //장비에 소캣 장착
        public Coroutine EquipSocketItemReq( bool at_equip_slot, long equip_item_uid, long socket_item_uid, JsonDic result ) {
            // The wrapper starts the socket-equip coroutine and returns it.
            return StartCoroutine( _EquipSocketItemReq( at_equip_slot, equip_item_uid, socket_item_uid, result ) );
        }
        /// <summary>
        /// Puts a socket item from the inventory into an item held in the equips or the inventory.
        /// On "ok" the local socket object is attached at the slot the server chose, removed from
        /// the inventory, and the host item is written back into its container.
        /// </summary>
        private IEnumerator _EquipSocketItemReq( bool at_equip_slot, long equip_item_uid, long socket_item_uid, JsonDic result ) {

            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();


            PlayerCharacter _pc = _user.GetCurCharacter();
            if( _pc == null ) {
                Debug.LogError( "_pc is null" );
                yield break;
            }

            PcInventory _inv = _pc.GetInventory();
            if( _inv == null ) {
                Debug.LogError( "_inv is null" );
                yield break;
            }

            GameItem equip_gi = null;
            if( at_equip_slot ) {
                equip_gi = _pc.GetEquips().FindItemByUid( equip_item_uid );
            }
            else {
                equip_gi = _inv.FindItemByUid( equip_item_uid );
            }

            if( equip_gi == null ) {
                Debug.LogError( "equip_gi is null!!" );
                yield break;
            }

            // The socket item is always taken from the inventory, whatever at_equip_slot says
            // about the host item.
            GameItem socket_gi = _inv.FindItemByUid( socket_item_uid );
            if( socket_gi == null ) {
                Debug.LogError( "socket_gi is null!!" );
                yield break;
            }

            dic.Add( "pc_uid", _pc.PcUid );
            dic.Add( "at_equip_slot", at_equip_slot );
            // The request always asks for slot 1. The slot actually used is read back from the
            // reply below.
            dic.Add( "slot_id", 1 );
            dic.Add( "equip_item_uid", equip_item_uid );
            dic.Add( "socket_item_uid", socket_item_uid );

            yield return SendReq( "equip_socket_item_req", dic, dic_result );

            if( "ok" == dic_result.GetString( "result" ) ) {
                // The reply's int slot id is narrowed to short, because AddAttachmentItem takes a
                // short.
                short slot_id = (short)dic_result.GetInt( "slot_id" );
                // The same GameItem object that was found in the inventory is attached. It is then
                // erased from the inventory so it does not appear in both places.
                equip_gi.AddAttachmentItem( slot_id, socket_gi );

                _pc.GetInventory().EraseItem( socket_gi );

                if( at_equip_slot ) {
                    _pc.GetEquips().SetItem( equip_gi.GetItemType(), equip_gi );
                }
                else {
                    _inv.AddItem( equip_gi );
                }


                EventDesc event_desc = EventDescBuilder_Item.EquipSocket( equip_gi, socket_gi );
                UserDataAnalyzer.GetInstance().LogEvent( _user, event_desc );
            }

            result.CopyFrom( dic_result );
        }

        //원소석 제조
        public Coroutine MakeSocketItemReq( long item_uid, JsonDic result ) {
            // The wrapper starts the element-stone crafting coroutine and returns it.
            return StartCoroutine( _MakeSocketItemReq( item_uid, result ) );
        }
        /// <summary>
        /// Crafts a socket item from a material in the inventory. On "ok" the new item from
        /// "_items_result" is added, and each entry in "consumed_items" either removes an item
        /// (count 0) or sets its remaining count.
        /// </summary>
        private IEnumerator _MakeSocketItemReq( long item_uid, JsonDic result ) {

            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();


            GameItem material_gi = _user.GetCurCharacter().GetInventory().FindItemByUid( item_uid );
            if( material_gi == null ) {
                Debug.LogError( "material_gi is null!!" );
                yield break;
            }

            PlayerCharacter _pc = _user.GetCurCharacter();

            if( _pc == null ) {
                Debug.LogError( "_pc is null" );
                yield break;
            }

            PcInventory _inv = _pc.GetInventory();

            if( _inv == null ) {
                Debug.LogError( "_inv is null" );
                yield break;
            }

            dic.Add( "pc_uid", _pc.PcUid );
            dic.Add( "item_uid_to_make", item_uid );

            yield return SendReq( "make_socket_item_req", dic, dic_result );

            if( "ok" == dic_result.GetString( "result" ) ) {
                GameItem result_gi = new GameItem();
                result_gi.Parse( dic_result.GetDic( "_items_result" ) );
                _pc.GetInventory().AddItem( result_gi );

                List<object> json_array = dic_result.GetArray( "consumed_items" );
                foreach( object element in json_array ) {
                    JsonDic consumed_item = (JsonDic)element;

                    GameItem consumed_gi = new GameItem();
                    consumed_gi.Parse( consumed_item );

                    // A count of 0 means the stack is used up and is erased. Any other count is
                    // the new stack size; for example, a material stack of 3 that loses one comes
                    // back as 2, and the local item is set to 2.
                    if( consumed_gi.Count == 0 ) {
                        _inv.EraseItem( consumed_gi );
                    }
                    else {
                        GameItem prev_item = _inv.FindItemByUid( consumed_gi.ItemUid );
                        prev_item.Count = consumed_gi.Count;
                        // The count was changed in place rather than through AddItem or EraseItem,
                        // so the inventory's revision is bumped by hand.
                        _inv.revision++;
                    }

                    // This reload and the quest check sit inside the loop. They run once per
                    // consumed entry and not at all when "consumed_items" is empty.
                    _user.OnLoadUser( dic_result.GetDic( "_user_game" ) );

                    if( VersionConfig.IsPatchApplied( "guardian_evolve" ) ) {
                        UserQuest.Check_n_Complete( 456, 0, 0 );
                    }
                }
            }

            result.CopyFrom( dic_result );
        }

        //원소석 복제
        public Coroutine EnchantSocketItemReq( bool at_equip_slot, long attached_item_uid, long item_uid_to_enchant, long item_uid1, long item_uid2, long item_uid3, JsonDic result ) {
            // The wrapper starts the element-stone duplication coroutine with the target stone and
            // three stones to melt.
            return StartCoroutine( _EnchantSocketItemReq( at_equip_slot, attached_item_uid, item_uid_to_enchant, item_uid1, item_uid2, item_uid3, result ) );
        }
        /// <summary>
        /// Enchants a socket item using up to three other stones from the inventory as fuel. The
        /// target is found in one of three places: attached to an equipped item, attached to an
        /// inventory item (attached_item_uid not 0), or loose in the inventory (attached_item_uid
        /// 0). On "ok" the result goes back where the target was, the fuel is erased, and the gold
        /// spent and level gained are logged.
        /// </summary>
        private IEnumerator _EnchantSocketItemReq( bool at_equip_slot, long attached_item_uid, long item_uid_to_enchant, long item_uid1, long item_uid2, long item_uid3, JsonDic result ) {

            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();


            PlayerCharacter _pc = _user.GetCurCharacter();
            if( _pc == null ) {
                Debug.LogError( "_pc is null" );
                yield break;
            }

            PcInventory _inv = _pc.GetInventory();

            if( _inv == null ) {
                Debug.LogError( "_inv is null" );
                yield break;
            }

            GameItem attached_gi = null;
            GameItem socket_gi = null;
            // This slot id matters only when the stone is attached. It tells AddAttachmentItem
            // where to put the enchanted copy.
            short socket_slot_id = 0;
            if( at_equip_slot ) {
                attached_gi = _pc.GetEquips().FindItemByUid( attached_item_uid );
                if( attached_gi == null ) {
                    Debug.LogError( "attached_gi is null" );
                    yield break;
                }
                socket_gi = attached_gi.FindAttachedItemByUid( item_uid_to_enchant );
                socket_slot_id = attached_gi.FindAttachedSlotIDByItemUid( item_uid_to_enchant );
            }
            else if( attached_item_uid != 0 ) {
                attached_gi = _inv.FindItemByUid( attached_item_uid );
                if( attached_gi == null ) {
                    Debug.LogError( "attached_gi is null" );
                    yield break;
                }
                socket_gi = attached_gi.FindAttachedItemByUid( item_uid_to_enchant );
                socket_slot_id = attached_gi.FindAttachedSlotIDByItemUid( item_uid_to_enchant );
            }
            else {
                socket_gi = _inv.FindItemByUid( item_uid_to_enchant );
            }

            if( socket_gi == null ) {
                Debug.LogError( "socket_gi is null" );
                yield break;
            }

            // Gold is recorded before the request. After OnLoadUser below, the difference is the
            // gold spent; for example, 5000 before and 3800 after logs 1200.
            long prev_gold = _user.Gold;

            // The fuel stones are looked up before the request, while they are still in the
            // inventory. A uid that is not found gives null, and that stone is skipped when
            // erasing; its uid is still sent.
            GameItem melt_gi1 = _inv.FindItemByUid( item_uid1 );
            GameItem melt_gi2 = _inv.FindItemByUid( item_uid2 );
            GameItem melt_gi3 = _inv.FindItemByUid( item_uid3 );

            dic.Add( "pc_uid", _pc.PcUid );
            dic.Add( "at_equip_slot", at_equip_slot );
            dic.Add( "attached_item_uid", attached_item_uid );
            dic.Add( "item_uid_to_enchant", item_uid_to_enchant );
            dic.Add( "item_uid_to_be_melted1", item_uid1 );
            dic.Add( "item_uid_to_be_melted2", item_uid2 );
            dic.Add( "item_uid_to_be_melted3", item_uid3 );

            yield return SendReq( "enchant_socket_item_req", dic, dic_result );

            if( "ok" == dic_result.GetString( "result" ) ) {
                GameItem result_gi = new GameItem();
                result_gi.Parse( dic_result.GetDic( "_items" ) );


                if( attached_gi != null ) {
                    // The enchanted copy replaces the stone in the same attachment slot. The
                    // host's container revision is bumped because the host item changed in place.
                    attached_gi.AddAttachmentItem( socket_slot_id, result_gi );
                    if( at_equip_slot ) {
                        _pc.GetEquips().revision++;
                    }
                    else {
                        _inv.revision++;
                    }
                }
                else {
                    _inv.AddItem( result_gi );
                }


                if( melt_gi1 != null ) {
                    _inv.EraseItem( melt_gi1 );
                }
                if( melt_gi2 != null ) {
                    _inv.EraseItem( melt_gi2 );
                }
                if( melt_gi3 != null ) {
                    _inv.EraseItem( melt_gi3 );
                }

                // This reload must come before the event is built, because prev_gold - _user.Gold
                // depends on the updated gold.
                _user.OnLoadUser( dic_result.GetDic( "_user_game" ) );
                _user.OnUpdateUserAchievement( dic_result.GetArray( "_user_achievement" ) );

                // socket_gi is still the object from before the enchant, so the level difference
                // is the gain; for example, 2 before and 3 after logs 1.
                EventDesc event_desc = EventDescBuilder_Item.EnchantSocket( result_gi, prev_gold - _user.Gold, result_gi.EnchantedLevel - socket_gi.EnchantedLevel );
                UserDataAnalyzer.GetInstance().LogEvent( _user, event_desc );

                if( VersionConfig.IsPatchApplied( "guardian_evolve" ) ) {
                    UserQuest.Check_n_Complete( 457, 0, 0 );
                }
            }

            result.CopyFrom( dic_result );
        }

        //원소석 옵션 변경
        public Coroutine ChangeSocketItemOptionReq( bool at_equip_slot, long attached_item_uid, long socket_item_uid, short option_slot_id, JsonDic result ) {
            // The wrapper starts the option-change coroutine for one option slot of a socket item.
            return StartCoroutine( _ChangeSocketItemOptionReq( at_equip_slot, attached_item_uid, socket_item_uid, option_slot_id, result ) );
        }
        /// <summary>
        /// Rerolls one option of a socket item. It finds the stone in the same three places as the
        /// enchant request and puts the reply's "changed_option_items" back in the same place. It
        /// also applies the "consumed_items" counts in the same way as crafting: 0 erases, and any
        /// other count sets the stack size.
        /// </summary>
        private IEnumerator _ChangeSocketItemOptionReq( bool at_equip_slot, long attached_item_uid, long socket_item_uid, short option_slot_id, JsonDic result ) {

            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();


            PlayerCharacter _pc = _user.GetCurCharacter();
            if( _pc == null ) {
                Debug.LogError( "_pc is null" );
                yield break;
            }

            PcInventory _inv = _pc.GetInventory();

            if( _inv == null ) {
                Debug.LogError( "_inv is null" );
                yield break;
            }

            GameItem attached_gi = null;
            GameItem socket_gi = null;
            short socket_slot_id = 0;
            if( at_equip_slot ) {
                attached_gi = _pc.GetEquips().FindItemByUid( attached_item_uid );
                if( attached_gi == null ) {
                    Debug.LogError( "attached_gi is null" );
                    yield break;
                }
                socket_gi = attached_gi.FindAttachedItemByUid( socket_item_uid );
                socket_slot_id = attached_gi.FindAttachedSlotIDByItemUid( socket_item_uid );
            }
            else if( attached_item_uid != 0 ) {
                attached_gi = _inv.FindItemByUid( attached_item_uid );
                if( attached_gi == null ) {
                    Debug.LogError( "attached_gi is null" );
                    yield break;
                }
                socket_gi = attached_gi.FindAttachedItemByUid( socket_item_uid );
                socket_slot_id = attached_gi.FindAttachedSlotIDByItemUid( socket_item_uid );
            }
            else {
                socket_gi = _inv.FindItemByUid( socket_item_uid );
            }

            if( socket_gi == null ) {
                Debug.LogError( "socket_gi is null" );
                yield break;
            }

            dic.Add( "pc_uid", _pc.PcUid );
            dic.Add( "at_equip_slot", at_equip_slot );
            dic.Add( "attached_item_uid", attached_item_uid );
            dic.Add( "item_uid_to_change_option", socket_item_uid );
            dic.Add( "option_slot_id", option_slot_id );

            yield return SendReq( "change_socket_item_option_req", dic, dic_result );

            if( "ok" == dic_result.GetString( "result" ) ) {
                GameItem result_gi = new GameItem();
                result_gi.Parse( dic_result.GetDic( "changed_option_items" ) );

                if( attached_gi != null ) {
                    attached_gi.AddAttachmentItem( socket_slot_id, result_gi );
                    if( at_equip_slot ) {
                        _pc.GetEquips().revision++;
                    }
                    else {
                        _inv.revision++;
                    }
                }
                else {
                    _inv.AddItem( result_gi );
                }

                List<object> json_array = dic_result.GetArray( "consumed_items" );
                foreach( object element in json_array ) {
                    JsonDic consumed_item = (JsonDic)element;

                    GameItem consumed_gi = new GameItem();
                    consumed_gi.Parse( consumed_item );

                    // Erasures are logged at error level with the uid and count, so they stand out
                    // in the log.
                    if( consumed_gi.Count == 0 ) {
                        Debug.LogError( "erase - " + consumed_gi.ItemUid + ":" + consumed_gi.Count );
                        _inv.EraseItem( consumed_gi );
                    }
                    else {
                        GameItem prev_item = _inv.FindItemByUid( consumed_gi.ItemUid );
                        prev_item.Count = consumed_gi.Count;
                        _inv.revision++;
                    }

                    // As in crafting, the user reload runs once per consumed entry, inside the
                    // loop.
                    _user.OnLoadUser( dic_result.GetDic( "_user_game" ) );
                }
            }

            result.CopyFrom( dic_result );
        }

        //원소석 장착해제
        public Coroutine UnequipSocketItemReq( bool at_equip_slot, long equip_item_uid, short slot_id, long remove_item_uid, JsonDic result ) {
            // The wrapper starts the socket-removal coroutine and returns it.
            return StartCoroutine( _UnequipSocketItemReq( at_equip_slot, equip_item_uid, slot_id, remove_item_uid, result ) );
        }
        /// <summary>
        /// Takes the socket item out of slot slot_id of a host item, using up one remove_item from
        /// the inventory. All three items must be found locally before anything is sent. On "ok"
        /// one remove_item is used up, and the socket item returns to the inventory.
        /// </summary>
        private IEnumerator _UnequipSocketItemReq( bool at_equip_slot, long equip_item_uid, short slot_id, long remove_item_uid, JsonDic result ) {

            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();


            PlayerCharacter _pc = _user.GetCurCharacter();
            if( _pc == null ) {
                Debug.LogError( "_pc is null" );
                yield break;
            }

            PcInventory _inv = _pc.GetInventory();

            if( _inv == null ) {
                Debug.LogError( "_inv is null" );
                yield break;
            }

            GameItem equip_item = null;
            if( at_equip_slot ) {
                equip_item = _pc.GetEquips().FindItemByUid( equip_item_uid );
            }
            else {
                equip_item = _inv.FindItemByUid( equip_item_uid );
            }

            if( equip_item == null ) {
                Debug.LogError( "equip_item is null" );
                yield break;
            }

            GameItem remove_item = _inv.FindItemByUid( remove_item_uid );
            if( remove_item == null ) {
                Debug.LogError( "remove_item is null" );
                yield break;
            }

            // The attached item is fetched before the request so the same object can be added to
            // the inventory after it is detached.
            GameItem socket_item = equip_item.GetAttachmentItem( slot_id );
            if( socket_item == null ) {
                Debug.LogError( "socket_item is null" );
                yield break;
            }

            dic.Add( "pc_uid", _pc.PcUid );
            dic.Add( "at_equip_slot", at_equip_slot );
            dic.Add( "equip_item_uid", equip_item_uid );
            dic.Add( "slot_id", slot_id );
            dic.Add( "remove_item_uid", remove_item_uid );

            yield return SendReq( "unequip_socket_item_req", dic, dic_result );

            if( "ok" == dic_result.GetString( "result" ) ) {
                // Exactly one remove_item is used per request. A count of 1 drops to 0 and the
                // item is erased; a count of 4 drops to 3 and only the revision is bumped.
                remove_item.Count--;
                if( remove_item.Count == 0 ) {
                    _pc.GetInventory().EraseItem( remove_item );
                }
                else {
                    _pc.GetInventory().revision++;
                }

                // The item is added to the inventory before RemoveAttachmentItem runs, and
                // socket_item still refers to it after the slot is cleared.
                _pc.GetInventory().AddItem( socket_item );
                equip_item.RemoveAttachmentItem( slot_id );
            }

            result.CopyFrom( dic_result );
        }

        /// <summary>
        /// Plays one of two battle-entry voice clips for the current character's class, chosen at
        /// random by Util.RandomSelect. Paths are given for warrior, archer and sorceress only.
        /// </summary>
        public void PlayerEnterSound() {
            int player_class = _user.GetCurCharacter().Class;
            string[] list_sound_path_monster_spawn = null;
            if( player_class == (int)ClassType.WARRIOR ) {
                list_sound_path_monster_spawn = new string[] { "audio_common/warrior@go_battle01", "audio_common/warrior@go_battle02" };
            }
            else if( player_class == (int)ClassType.ARCHER ) {
                list_sound_path_monster_spawn = new string[] { "audio_common/archer@go_battle01", "audio_common/archer@go_battle02" };
            }
            else if( player_class == (int)ClassType.SORCERESS ) {
                list_sound_path_monster_spawn = new string[] { "audio_common/sorceress@go_battle01", "audio_common/sorceress@go_battle02" };
            }

            SoundEffectModule.PlayFromResources( Util.RandomSelect( list_sound_path_monster_spawn ) );
        }


        /// <summary>
        /// Plays the entry sounds, sets the battle mode from the map type, stores that mode in the
        /// field battle context and starts the matching entry coroutine. The map type overrides the
        /// mode the caller passed; for example, Raid passed with a Dungeon map becomes Normal. Map
        /// types not tested keep the caller's mode. A mode outside the switch returns null and
        /// starts nothing, though the sounds have already played.
        /// </summary>
        public Coroutine TryToEnterMap( FieldBattleMode battle_mode, RefMap_Record target_map, PlayerCharacter friend = null, Friends.FriendGuardian friend_guardian = null ) {
            //BGM, SE - 전투장 입장시 BGM과 사운드 텀에 해주는것, 끝나면 됨 이중, EnterMap으로 진행됨
            BGMModule.Stop( 0.1f );
            SoundEffectModule.PlayFromResources( "audio_common/effect_battle_area_enter" );
            PlayerEnterSound();

            //map type 에 따른 difficulty 
            if( target_map.map_type == (int)RefMap.Type.Dungeon || target_map.map_type == (int)RefMap.Type.Arena3Vs3 ) {
                battle_mode = FieldBattleMode.Normal;
            }
            else if( target_map.map_type == (int)RefMap.Type.Raid ) {
                battle_mode = FieldBattleMode.Raid;
            }
            else if( target_map.map_type == (int)RefMap.Type.Event || target_map.map_type == (int)RefMap.Type.EventDungeon ) {
                battle_mode = FieldBattleMode.Event;
            }
            else if( target_map.map_type == (int)RefMap.Type.Challenge ) {
                battle_mode = FieldBattleMode.Challenge;
            }
            // The mode is stored before any entry coroutine starts, so those coroutines and later
            // battle code read the mode that was finally chosen.
            instance.GetGameUserInfo().GetFieldBattleContext().battle_mode = battle_mode;
            Debug.LogWarning( "battle_mode : " + battle_mode );

            switch( battle_mode ) {
            case FieldBattleMode.Normal: {
                    return StartCoroutine( TryToEnterMap_Normal( battle_mode, target_map, friend, friend_guardian ) );
                }
            // Event maps use the same entry routine as Normal and differ only in the battle_mode
            // value passed in.
            case FieldBattleMode.Event: {
                    return StartCoroutine( TryToEnterMap_Normal( battle_mode, target_map, friend, friend_guardian ) );
                }
            case FieldBattleMode.Raid: {
                    return StartCoroutine( TryToEnterMap_Raid( battle_mode, target_map, friend, friend_guardian ) );
                }
            case FieldBattleMode.Challenge: {
                    return StartCoroutine( TryToEnterMap_Challenge( battle_mode, target_map, friend, friend_guardian ) );
                }
            }

            return null;
        }
    }
}
