/// <summary>
/// Value type carrying one enchant result for an item: its uid, a reference id, a parameter value,
/// stat fields and guardian attack and shield.
/// </summary>
public struct sEnchantOp
{
	public long 	_item_uid;
	public int		_ref_id;
	public int		_param_value;
	public int		_min_attack3;
	public int		_max_attack3;
	public int		_defense3;
	public int		_hp3;
	public double	_dodge_rate3;
	public double	_critical_rate3;
	public double	_critical_damage_rate3;
	public double	_double_turn_rate3;
	public int		_guardian_attack;
	public int		_guardian_shield;
}
