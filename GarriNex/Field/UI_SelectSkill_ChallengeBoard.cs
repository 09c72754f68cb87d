/*
 * Shows challenge-mode score text during a field battle, with one panel when the
 * "new_challenge_mode" patch is applied and another when it is not. Start picks the visible panel,
 * reads the current challenge RefId and the stored best score, and sorts the grade records. Update
 * redraws only when the battle context's revision differs from the one last drawn. On a redraw it
 * shows the current score, raises the best score text if that score is beaten, and shows the
 * minimum score of the next grade.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GarriNex.SandBox;

namespace GarriNex.Field
{
    public class UI_SelectSkill_ChallengeBoard : MonoBehaviour
    {
        /// <summary>
        /// Orders grade records by max_score, ascending; equal values compare as 0, and List.Sort
        /// is not stable, so records that share a max_score may end up in either order.
        /// </summary>
        public class CompareGradeInfo : IComparer<RefNewChallengeModeGrade.RefNewChallengeModeGrade_Record>
        {
            public int Compare( RefNewChallengeModeGrade.RefNewChallengeModeGrade_Record a, RefNewChallengeModeGrade.RefNewChallengeModeGrade_Record b )
            {
                if( a.max_score < b.max_score )
                    return -1;
                else if( a.max_score > b.max_score )
                    return 1;
                else
                    return 0;
            }
        }

        public Transform tr_old;
		public Transform tr_new;
        public TelteLor.UI.TextLabel txt_score;
        public TelteLor.UI.TextLabel txt_new_score;
        public TelteLor.UI.TextLabel txt_best_score;
        public TelteLor.UI.TextLabel txt_next_rank_score;
        public TelteLor.UI.ButtonControl btn_reward_info;

        FieldBattleContext field_battle_context;
        /// <summary>
        /// Starts at -1 so the first Update redraws, unless the context's revision is also -1.
        /// </summary>
        int revision_id = -1;

        int cur_challenge_ref_id;

        List<RefNewChallengeModeGrade.RefNewChallengeModeGrade_Record> grade_list;

        void Start()
        {
            field_battle_context = FieldControl.instance.GetBattleContext();

            btn_reward_info.SetCallback(gameObject, "OnBtnRewardInfo");

			// Both panels start at "0" until Update draws the first real score.
			if( VersionConfig.IsPatchApplied( "new_challenge_mode" ) )
			{
                txt_new_score.SetText("0");
				tr_old.gameObject.SetActive( false );
				tr_new.gameObject.SetActive( true );
			}
			else
			{
				txt_score.SetText("0");
				tr_old.gameObject.SetActive( true );
				tr_new.gameObject.SetActive( false );
			}

			if( VersionConfig.IsPatchApplied( "new_challenge_mode" ) )
            {
                // RefId selects which stored record GetScore returns, both here and in Update.
                cur_challenge_ref_id = GarriNexSandBox.instance.GetGameUserInfo().GetNewChallengeModeInfo().RefId;
			}
			else
            {
				cur_challenge_ref_id = GarriNexSandBox.instance.GetGameUserInfo().GetChallengeModeInfo().RefId;
			}

			if( VersionConfig.IsPatchApplied( "new_challenge_mode" ) )
			{
                // "N0" adds group separators and drops decimals, e.g. 12345 shows as 12,345 in a
                // culture that uses commas.
                txt_best_score.SetText(GarriNexSandBox.instance.GetGameUserInfo().GetNewChallengeModeInfo().GetScore(cur_challenge_ref_id).score.ToString("N0"));
			}

            grade_list = RefNewChallengeModeGrade.GetInstance().GetList();
            // After sorting, grade_list[i + 1] is the grade just above grade_list[i], which Update
            // relies on for the next-rank lookup.
            grade_list.Sort( new CompareGradeInfo() );
        }

        void Update()
        {
            if (revision_id != field_battle_context.revision)
            {
				if( VersionConfig.IsPatchApplied( "new_challenge_mode" ) )
				{
                    txt_new_score.SetText(field_battle_context.ChallengeModeScore.ToString("N0"));
                    // Only the displayed best score changes here; the stored score is left as it
                    // is.
                    if (field_battle_context.ChallengeModeScore > GarriNexSandBox.instance.GetGameUserInfo().GetNewChallengeModeInfo().GetScore(cur_challenge_ref_id).score)
                    {
                        txt_best_score.SetText(field_battle_context.ChallengeModeScore.ToString("N0"));
                    }

					// The current grade is found in the sorted list by matching min_score, and the
					// following entry's min_score is the score needed for the next rank.
					RefNewChallengeModeGrade.RefNewChallengeModeGrade_Record g = RefNewChallengeModeGrade.GetInstance().GetByScore( field_battle_context.ChallengeModeScore );
                    for( int i = 0; i < grade_list.Count; i++ )
                    {
                        if( g.min_score == grade_list[i].min_score )
                        {
                            if( i + 1 < grade_list.Count )
                            {
                                RefNewChallengeModeGrade.RefNewChallengeModeGrade_Record n = grade_list[i + 1];
                                txt_next_rank_score.SetText( n.min_score.ToString("N0") );
                            }
                            else
                            {
                                // The top grade has no next entry, so "-" is shown; if no entry
                                // matches, the label keeps its previous text.
                                txt_next_rank_score.SetText( "-" );
                            }

                            break;
                        }
                    }
				}
				else
				{
                    txt_score.SetText(field_battle_context.ChallengeModeScore.ToString("N0"));
				}
                // Recorded after drawing so the same revision is not drawn again on the next
                // frame.
                revision_id = field_battle_context.revision;
            }
        }

        void OnBtnRewardInfo()
        {
        }
    }
}
