namespace GarriNex.SandBox
{
    /// <summary>
    /// One player's challenge-mode standing; the fields are stored in TelteLor sec types and cast
    /// back to plain values on every read.
    /// </summary>
    public class ChallengeModeInfo : BoxedObject {

        #region accessor	

		/// <summary>
		/// 레퍼런스를 세팅/얻어온다.
		/// </summary>
		public int RefId
        {        	
			get { return (int)_ref_id; }
            set 
            {
				// The id is stored before the lookup, so when the lookup fails the id stays set
				// while map data, playable count and revision are not changed.
				_ref_id = (TelteLor.sec_int)value;

				if( ! ( RefChallengeModeV1.GetInstance()._table_data.TryGetValue((int) _ref_id, out _ref_challenge_mode_data_v1) ) )
				{
					UnityEngine.Debug.LogError("reference data is invalid! : ref_id - " + _ref_id);
					return;
				}
				
				// A fresh map record is built from the challenge row with no monster ref, rather
				// than loaded from the map table.
				_current_map_data = new RefMap.RefMap_Record();
				_current_map_data.map_type = (int)RefMap.Type.Challenge;
				_current_map_data.monster_ref_id = 0;
				_current_map_data.res_image = _ref_challenge_mode_data_v1.res_image;
				_current_map_data.res_image_floor = _ref_challenge_mode_data_v1.res_image_floor;
				_current_map_data.res_obj = _ref_challenge_mode_data_v1.res_map_obj;
				// Setting RefId resets the daily playable count to the table value.
				_playable_join_count = (TelteLor.sec_int)_ref_challenge_mode_data_v1.playable_count_a_day;
				
				revision ++;
            } 
        }

		/// <summary>
		/// 계정의 account_id
		/// </summary>
		public string AccountId
        {
			get { return (string)_account_id; }
        }

		/// <summary>
		/// 계정의 account_type
		/// </summary>
		public string AccountType
        {
			get { return (string)_account_type; }
        }

		/// <summary>
		/// 도전 과제 랭커의 PC uid.
		/// </summary>
		public int PcUid
        {
			get { return (int)_pc_uid; }
        }

		/// <summary>
		/// 도전 과제 랭커의 user uid.
		/// </summary>
		public int UserUid
        {
			get { return (int)_user_uid; }
        }

		/// <summary>
		/// 도전 과제 랭커의 class type.
		/// </summary>
		public int ClassType
        {
			get { return (int)_class_type; }
        }

		/// <summary>
		/// 랭커의 이름
		/// </summary>
		public string PcName
        {
			get { return (string)_pc_name; }
        }

		/// <summary>
		/// 도전 과제 마지막 참가 시각을 세팅/얻어온다.
		/// </summary>
		public string LastJoinTime
		{
			get { return (string)_last_join_time; }
			set { 
				_last_join_time = (TelteLor.sec_string)value;

				// Each setter raises revision, so the UI can notice the change.
				revision++;
			}
		}

		/// <summary>
		/// 도전 과제 횟수를 세팅/얻어온다.
		/// </summary>
		public int JoinCount
        {
			get { return (int)_current_join_count; }
            set 
			{
				_current_join_count = (TelteLor.sec_int)value;
				revision++;
			}
        }

		/// <summary>
		/// 도전 과제 총 플레이 횟수를 세팅/얻어온다.
		/// </summary>
		public int TotalJoinCount
        {
			get { return (int)_total_join_count; }
            set 
			{
				_total_join_count = (TelteLor.sec_int)value;
				revision++;
			}
        }

		/// <summary>
		/// 도전 과제 기여 점수
		/// </summary>
		public long AccumulatedScore
        {
			get { return (long)_accumulated_score; }
            set 
			{
				_accumulated_score = (TelteLor.sec_long)value;
				revision++;
			}
        }

		/// <summary>
		/// 도전 과제 랭킹을 세팅/얻어온다.
		/// </summary>
		public int Rank
        {
			get { return (int)_rank; }
            set 
			{
				_rank = (TelteLor.sec_int)value;
				revision++;
			}
        }

		/// <summary>
		/// 도전 과제 탑퍼센트를 세팅/얻어온다.
		/// </summary>
		public double TopRate
        {
			get { return (double)_top_rate; }
            set 
			{
				_top_rate = (TelteLor.sec_double)value;
				revision++;
			}
        }

		/// <summary>
		/// 지난 주 랭킹을 얻어온다.
		/// </summary>
		public int LastweekRank
        {
			get { return (int)_last_week_rank; }
        }

		/// <summary>
		/// 지난 주 기여 점수 합을 얻어온다.
		/// </summary>
		public long LastweekScore
        {
			get { return (long)_last_week_score; }
        }

		/// <summary>
		/// 지난 주 랭킹 % 단위 (상위 %)를 얻어온다.
		/// </summary>
		public double LastweekToprate
        {
			get { return (double)_last_week_top_rate; }
        }

		/// <summary>
		/// 지난 주 플레이 횟수를 얻어온다.
		/// </summary>
		public int LastweekJoinCount
        {
			get { return (int)_last_week_join_count; }
        }

        #endregion
        
        #region instance variable

        private TelteLor.sec_int _user_uid = (TelteLor.sec_int)0;							///< 랭커의 시스템 uid
        private TelteLor.sec_int _pc_uid = (TelteLor.sec_int)0;							///< 랭커의 pc uid
        private TelteLor.sec_int _class_type = (TelteLor.sec_int)0;						///< 랭커의 클래스 타입

		private TelteLor.sec_string _pc_name;							///< 도전 과제 랭커의 pc 이름
		private TelteLor.sec_string _account_id;							///< 도전 과제 랭커의 Social ID
        private TelteLor.sec_string _account_type;						///< 도전 과제 랭커의 Social 분류 콜 or password

		private TelteLor.sec_int _ref_id = (TelteLor.sec_int)0;							///< roung reference id. tb_challenge_mode table id
        private TelteLor.sec_long _accumulated_score = (TelteLor.sec_long)0L;                ///< 기여도
        private TelteLor.sec_int _total_join_count;                      ///< 총 플레이 횟수
        private TelteLor.sec_int _rank;                                  ///< 랭킹
        private TelteLor.sec_double _top_rate;                           ///< 탑퍼센트

		private RefChallengeMode.RefChallengeMode_Record _ref_challenge_mode_data;
		private RefChallengeModeV1.RefChallengeModeV1_Record _ref_challenge_mode_data_v1;
		private RefMap.RefMap_Record _current_map_data;
		private TelteLor.sec_int _playable_join_count;                   ///< 일일 플레이 가능 횟수
		private TelteLor.sec_int _current_join_count;                    ///< 금일 플레이 횟수
		private TelteLor.sec_string _last_join_time;                     ///< 최근 참여시간

		private TelteLor.sec_long _last_week_score;						///< 지난 주 스코어
		private TelteLor.sec_int _last_week_join_count;					///< 지난 주 참가횟수
		private TelteLor.sec_int _last_week_rank;						///< 지난 주 순위
		private TelteLor.sec_double _last_week_top_rate;					///< 지난 주 top rate
		
		#endregion

        public ChallengeModeInfo() 
		{
		}
		
		/// <summary>
		/// PC의 모든 레퍼런스 정보를 Clear 한다.
		/// </summary>
		public void Clear()
        {
			// Revision is not raised here, so a reader comparing revisions will not see the reset.
			_user_uid = (TelteLor.sec_int)0;
			_pc_uid = (TelteLor.sec_int)0;
			_class_type = (TelteLor.sec_int)0;

			_pc_name = (TelteLor.sec_string)string.Empty;
			_account_id = (TelteLor.sec_string)string.Empty;
			_account_type = (TelteLor.sec_string)string.Empty;

			_ref_id = (TelteLor.sec_int)0;
			_ref_challenge_mode_data = null;
			_current_map_data = null;
			_playable_join_count = (TelteLor.sec_int)0;
			_current_join_count = (TelteLor.sec_int)0;
			// The last join time becomes null rather than empty, unlike the other strings.
			_last_join_time = null;
            _accumulated_score = (TelteLor.sec_long)0L;
            _total_join_count = (TelteLor.sec_int)0;
            _rank = (TelteLor.sec_int)0;
            _top_rate = (TelteLor.sec_double)0d;
            _last_week_score = (TelteLor.sec_long)0L;
            _last_week_join_count = (TelteLor.sec_int)0;
            _last_week_rank = (TelteLor.sec_int)0;
            _last_week_top_rate = (TelteLor.sec_double)0d;
        }

		/// <summary>
		/// 유저 데이터를 파싱해준다.
		/// </summary>
		/// <param name="challenge_info_dic">Challenge info dic.</param>
        public void Parse(TelteLor.MiniJSON.JsonDic challenge_info_dic)
		{
			// 기본 정보 세팅
			_user_uid = (TelteLor.sec_int)challenge_info_dic.GetInt("user_uid");
			_pc_uid = (TelteLor.sec_int)challenge_info_dic.GetInt("pc_uid");
			_class_type = (TelteLor.sec_int)challenge_info_dic.GetInt("class_type");

			_pc_name = (TelteLor.sec_string)challenge_info_dic.GetString("name");

			_account_id = (TelteLor.sec_string)challenge_info_dic.GetString("account_id");
			_account_type = (TelteLor.sec_string)challenge_info_dic.GetString("account_type");

			// 도전 과제 정보 세팅
			RefId = challenge_info_dic.GetInt("challenge_mode_ref_id");
			_last_join_time = (TelteLor.sec_string)challenge_info_dic.GetString("last_join_time");

			_accumulated_score = (TelteLor.sec_long)challenge_info_dic.GetLong("accumulated_score");
			_current_join_count = (TelteLor.sec_int)challenge_info_dic.GetInt("join_count");
			_total_join_count = (TelteLor.sec_int)challenge_info_dic.GetInt("total_join_count");
			_rank = (TelteLor.sec_int)challenge_info_dic.GetInt("rank");
			_top_rate = (TelteLor.sec_double)challenge_info_dic.GetDouble("top_rate");

			_last_week_score = (TelteLor.sec_long)challenge_info_dic.GetLong("last_week_score");
			_last_week_join_count = (TelteLor.sec_int)challenge_info_dic.GetInt("last_week_join_count");
			_last_week_rank = (TelteLor.sec_int)challenge_info_dic.GetInt("last_week_rank");
			_last_week_top_rate = (TelteLor.sec_double)challenge_info_dic.GetDouble("last_week_top_rate");
			
			// Revision is raised once for the whole parse, on top of the rise from RefId when its
			// lookup succeeds.
			revision++;
		}
		
		/// <summary>
		/// 현재 보스에 대한 배경 데이터를 리턴.
		/// </summary>
		public RefMap.RefMap_Record GetCurrentChallengeModeMap()
		{
			return _current_map_data;
		}
		
		/// <summary>
		/// 현재 보스에 대한 몬스터 레퍼런스 리턴.
		/// </summary>
		public RefMonster.RefMonster_Record GetCurrentChallengeMonster()
		{
			// Throws if RefId was never set successfully or Clear has run, because the map data is
			// then null.
			return _current_map_data._GetRefMonster();
		}
		
		/// <summary>
		/// 현재까지의 참가 횟수 리턴.
		/// </summary>
		public int GetCurrentJoinCount()
		{
			return (int)_current_join_count;
		}
		
		/// <summary>
		/// 남아있고 사용 가능한 참가횟수 리턴.
		/// </summary>
		public int GetRemainJoinCount()
		{
			// This can go below zero when more plays have been recorded than the table allows; for
			// example, with 3 playable and 4 joined it returns -1.
			return (int)_playable_join_count - (int)_current_join_count;
		}
		
		/// <summary>
		/// 이 도전과제에서 일일 사용할 수 잇는 참가횟수 리턴
		/// </summary>
		public int GetPlayableJoinCount()
		{
			return (int)_playable_join_count;
		}
    }
}
