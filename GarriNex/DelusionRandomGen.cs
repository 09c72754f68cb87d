/*
 * Maps a fixed integer table to deterministic values in a range by stepping an index through it.
 * The singleton draws from an assigned table and keeps its own position in it.
 */
using UnityEngine;
using System.Collections.Generic;

public class DelusionPrivateRandomGen
{
	DelusionRandomGen random_table;
	int seed;

	private static DelusionPrivateRandomGen instance = new DelusionPrivateRandomGen();
	public static DelusionPrivateRandomGen getInstance(){ return instance; }

	public DelusionRandomGen RandomTable { set { random_table = value; } }
	
	public int Seed { get { return seed; } set { seed = value % random_table.TableSize; } }

	public double get(int max)
	{
		return get (0, max);
	}
	
	public double get(int min, int max)
	{
		return random_table.GetDirect (Seed++, min, max);;
	}
}

public abstract class DelusionRandomGen
{
	protected List<int> _rand_base = new List<int>();
	protected int _rand_seed;

	protected DelusionRandomGen()
	{
	}

	public int Seed
	{
		get { return _rand_seed;}
		set {
			_rand_seed = value % TableSize;
		}
	}

	public int TableSize { get { return _rand_base.Count; } }
	public abstract int DeckSize { get; }

	public double Get(int max)
	{
		return Get (0, max);
	}

	public double Get(int min, int max)
	{
		// Because the increment comes first, the first draw after setting Seed to s reads entry
		// s+1, not entry s.
		++Seed;
		return GetDirect (Seed, min, max);
	}

	public double GetDirect(int random_index, int min, int max)
	{
		// An entry of k gives min + (k-1)/DeckSize*(max-min); for example k=5, DeckSize 10, min 0
		// and max 100 give 40.
		double temp = _rand_base[random_index % TableSize] - 1;
		return min + (temp / DeckSize) * (max - min);
	}
}
