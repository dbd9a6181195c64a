/*
 * Three reward lists, read from the box_reward config.
 */
using System.Collections.Generic;

public class BoxRewardConfig
{
    public List<BoxConfig> boxReward1;
    public List<BoxConfig> boxReward2;
    public List<BoxConfig> boxReward3;
}
