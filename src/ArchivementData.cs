/*
 * Holds one achievement's table configuration (targets, rewards, colour, order) together with its
 * saved progress index, counter and state.
 */
using System.Collections.Generic;

public class ArchivementData
{
    public ArchivementIDEnum id;
    public List<int> targets;
    public bool showProgress;
    public GameRewards rewards;
    public string targetImg;
    public int currentProgress;
    public int getNum;
    public int order;
    public ArchivementType type;
    public TBlockColor Color;
    public ArchivementState state = ArchivementState.Collecting;
}
