using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Quest definition; id must be unique so saved QuestS entries can refer to it.
/// </summary>
public class Quest : SerializedMonoBehaviour
{
    public int id; //unique id
    public bool isStageQuest;

    public Info info;

    [Serializable]
    public class Info
    {
        public string casterName;
        public JLang.Data title;
        public JLang.LongData description;

        public JLang.Data resultTitle; //결과창에서 보여줄 제목
        public JLang.LongData resultDescription; //결과창에서 보여줄 설명

        public List<JLang.LongData> dials; //quest manager dial before finished
        public List<JLang.LongData> dials_onIng; //quest manager dial onIng

        public Requirement condition; //요구조건
        public Reward reward; //보상
    }

    public List<QuestStep> steps;

    /// <summary>
    /// Currently always returns null.
    /// </summary>
    public Reward GetRewardsTotal()
    {
        Reward rewardsTotal = null;
        return rewardsTotal;
    }
}
