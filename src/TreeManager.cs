/*
 * Holds tree-feature tables and state behind one Singleton instance. The constructor registers the
 * first instance and runs OnCreate. A second construction while Singleton is set throws, so ReLoad
 * clears it before building a replacement. TreeRewards and TreeFunctions return the live lists
 * themselves, and their setters discard any value.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TreeManager
{
	public const int STATE_MAX = 30;
    public enum TreeFunctionType 
    { 
        TimedItem,
        ReduceHeartTime,
        PlusHeartLimit,
        PlusScore,
        PlusChallengeScore,
        WateringChance,
        ReduceRewardTime,
        TreeStage,
        PlusChallengeStep,
        PlusStep,
        PlusColorScore,
		PlusChallengePetpointReward,
		GetItem,
		PlusAddStep,
        GenerateBombAfterBombItemUsed, 
        /// <summary>
        /// Max follows the last real entry, so its value equals the number of function types.
        /// </summary>
        Max,
    }
    /// <summary>
    /// One function entry: its type, its integer parameters and any rewards it grants.
    /// </summary>
    public struct TreeFunction
	{
		public TreeFunctionType type;
		public int[] param;
        public GameRewards rewards;
        
	}
	private struct WarteringItem
	{
		public int rate;
		public GameRewards reward;
	}
	int m_warteringItemRateTotal;
	List<TreeFunction> m_treeFunctions = new List<TreeFunction>();
	List<int[][]> m_treeRewards = new List<int[][]>();
	HashSet<int> m_rewardState = new HashSet<int> ();
	Dictionary<int, DateTime> m_rewardTime = new Dictionary<int, DateTime>();
    Dictionary<int, int> m_functionState = new Dictionary<int, int>();
	Dictionary<TreeFunctionType, int> m_functionEffect = new Dictionary<TreeFunctionType, int>();

	int[] m_plusColorScore = new int[6];
	List<WarteringItem> m_warteringItems = new List<WarteringItem>();
	
    public static TreeManager Singleton{get;private set;}


	/// <summary>
	/// Starts as the zero-valued struct, with stage 0 and step 0.
	/// </summary>
	public SPlushChallengeStep PlusChallengeStep = default(SPlushChallengeStep);
	

	public struct SPlushChallengeStep
	{
		public int stage;
		public int step;
	}

	public TreeManager() {
		if (Singleton == null) {
            Singleton = this;
            OnCreate();
		} else {
			throw new Exception();
		}
	}

    public static void ReLoad()
    {
        Singleton = null;
        new TreeManager();
    }
	/// <summary>
	/// Gets the tree rewards.
	/// </summary>
	/// <value>The tree rewards.</value>
	public List<int[][]> TreeRewards{get{ return m_treeRewards;}private set{}}
    public List<TreeFunction> TreeFunctions { get { return m_treeFunctions; } private set{} }

    public bool IsGenerateBombAfterBombItemUsed { get; private set; }

    public int FreeWateringCount { get; private set; }

	void OnCreate() {}
}
