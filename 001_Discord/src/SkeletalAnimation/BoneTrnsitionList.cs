/*
 * A list of BoneTransition values that also carries two integer fields, NextBoneList and
 * PreviousBoneList.
 */
using System.Collections.Generic;

namespace Discord.SkeletalAnimation
{
    public class BoneTrnsitionList : List<BoneTransition>
    {
        public int NextBoneList;
        public int PreviousBoneList;

        public BoneTrnsitionList()
        {

        }
    }
}
